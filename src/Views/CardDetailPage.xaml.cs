/*
 * Shows one player card's upgrade details in a popup page. The constructor only stores the card.
 * Each time the page appears, OnAppearing copies the card's precomputed display strings into the
 * named XAML controls and uses the card's request flags to show or hide rows. Any exception is
 * reported to App Center instead of being thrown.
 */
using ClashRoyaleToolkit.Models;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ClashRoyaleToolkit.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardDetailPage : PopupPage
    {
        PlayerCard card;
        /// <summary>
        /// The card is not read here. It must be non-null by the time the page appears, or the null
        /// access is caught and reported below.
        /// </summary>
        public CardDetailPage(PlayerCard _card)
        {
            InitializeComponent();
            card = _card;
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                lbltitle.Text = card.levelDisplayFull;
                image.Source = card.image;
                nextUpgradeCost.Text = card.nextUpgradeCost;
                nextLevelCardsNeeded.Text = card.nextLevelCardsNeeded;
                nextLevelCostNeeded.Text = card.nextLevelCostNeeded;
                // Both max-upgrade rows and the mustRequestCard label use the same flag with
                // opposite values, so exactly one of them is visible.
                maxUpgradeLevelVisible.IsVisible = !card.mustRequestCard;
                maxUpgradeLevel.Text = card.maxUpgradeLevel;
                maxUpgradeCostVisible.IsVisible = !card.mustRequestCard;
                maxUpgradeCost.Text = card.maxUpgradeCost;
                mustRequestCard.IsVisible = card.mustRequestCard;
                nextLevelRequestNeeded.Text = card.nextLevelRequestNeeded;
                maxLevelCardsNeeded.Text = card.maxLevelCardsNeeded;
                maxLevelCostNeeded.Text = card.maxLevelCostNeeded;
                canRequestCard.IsVisible = card.canRequestCard;
                maxLevelRequestNeeded.Text = card.maxLevelRequestNeeded;

            }
            catch (Exception ex)
            {
                // If an exception is thrown partway through, the controls assigned after it keep
                // their previous values. The error is logged under the key "AddAccount", using the
                // text from Constant.GetMessage.
                Dictionary<string, string> dic = new Dictionary<string, string>() { { "AddAccount", Constant.GetMessage(ex) } };
                Crashes.TrackError(ex, dic);
            }
        }
    }
}
