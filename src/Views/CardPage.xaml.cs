/*
 * Binds the page to a CardViewModel, cycles the player's card list through five sort orders on
 * each press of the sort button, and opens a popup detail page for a tapped card. Sorting replaces
 * the cards list on the existing player, hands the player back to the view model, clears
 * card_found and relabels the button. Exceptions in either handler are reported to App Center
 * Crashes under a handler-specific attribute key and are not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ClashRoyaleToolkit.ViewModels;
using ClashRoyaleToolkit.Models;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;

namespace ClashRoyaleToolkit.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardPage : ContentPage
    {
        public string AdUnitId { get { return "ADMOB_AD_UNIT_ID"; } }
        CardViewModel viewModel;

        public CardPage()
        {
            InitializeComponent();
            // The field and the BindingContext are the same instance, so changes made through
            // viewModel reach the XAML bindings.
            BindingContext = viewModel = new CardViewModel();
        }

        private void BtnSort_Clicked(object sender, EventArgs e)
        {
            try
            {
                // With no player loaded yet, the list and the button label are left untouched.
                if (viewModel.player == null)
                    return;

                var p = viewModel.player;
                // The label names the order currently shown; each case applies the next order and
                // writes its name. For example, "By Level" sorts by name ascending and becomes "By
                // Name". The cycle runs rarity descending, level descending, name, elixir, rarity
                // ascending. Text matching no case does nothing.
                switch (btnSort.Text)
                {
                    case "By Rarity":
                        p.cards = p.cards.OrderByDescending(card => card.rarity).ToList();
                        viewModel.player = p;
                        viewModel.card_found = ""; //no search
                        btnSort.Text = "By Rarity Descending";
                        break;
                    case "By Rarity Descending":
                        p.cards = p.cards.OrderByDescending(card => card.levelDisplayInt).ToList();
                        viewModel.player = p;
                        viewModel.card_found = ""; //no search
                        btnSort.Text = "By Level";
                        break;
                    case "By Level":
                        p.cards = p.cards.OrderBy(card => card.name).ToList();
                        viewModel.player = p;
                        viewModel.card_found = ""; //no search
                        btnSort.Text = "By Name";
                        break;
                    case "By Name":
                        p.cards = p.cards.OrderBy(card => card.elixir).ToList();
                        viewModel.player = p;
                        viewModel.card_found = ""; //no search
                        btnSort.Text = "By Elixir";
                        break;
                    case "By Elixir":
                        p.cards = p.cards.OrderBy(card => card.rarity).ToList();
                        viewModel.player = p;
                        viewModel.card_found = ""; //no search
                        btnSort.Text = "By Rarity";
                        break;
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>
                {
                    { "SortCard", Constant.GetMessage(ex) }
                };
                Crashes.TrackError(ex, attributes);
            }
        }

        async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Clearing the selection at the end of this handler raises the event again with an
                // empty selection, which this check ignores.
                if (e.CurrentSelection.Count > 0)
                {
                    // The as cast yields null if the selected item is not a PlayerCard.
                    CardDetailPage cardDetailPage = new CardDetailPage(e.CurrentSelection[0] as PlayerCard);
                    await PopupNavigation.Instance.PushAsync(cardDetailPage);
                    // Resetting the selection lets the same card be tapped again to reopen its
                    // popup.
                    listCard.SelectedItem = null;
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>
                {
                    { "ShowCard", Constant.GetMessage(ex) }
                };
                Crashes.TrackError(ex, attributes);
            }
        }
    }
}
