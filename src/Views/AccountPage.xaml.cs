/*
 * Code-behind for an account list page that binds to a new AccountViewModel and opens a modal add
 * page. Tapping an account broadcasts it through MessagingCenter and switches the app's tabbed
 * root page to its third tab.
 */
using ClashRoyaleToolkit.Models;
using ClashRoyaleToolkit.ViewModels;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ClashRoyaleToolkit.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountPage : ContentPage
    {
        public List<Player> Players { get; set; }

        AccountViewModel viewModel;

        public AccountPage()
        {
            InitializeComponent();

            // One assignment stores the view model in the field and also makes it the page's
            // binding source.
            BindingContext = viewModel = new AccountViewModel();
        }

        async void AddAccount_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new NavigationPage(new AccountAddPage()));
        }

        private void accountList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // If the tapped item is not a Player, the cast yields null and null is sent.
                MessagingCenter.Send<string, Player>("AccountPage", "ChangeAccount", e.Item as Player);
                var mainPage = Application.Current.MainPage as TabbedPage;
                // If MainPage is not a TabbedPage, mainPage is null and the resulting exception
                // reaches the catch block.
                mainPage.CurrentPage = mainPage.Children[2];
            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>
                                    {
                                        {"ChangeAccount", Constant.GetMessage(ex) }
                                    };
                // The error is reported to App Center with its message and is not rethrown.
                Crashes.TrackError(ex, attributes);
            }
        }
    }
}
