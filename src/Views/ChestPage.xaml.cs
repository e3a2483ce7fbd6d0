/*
 * Looks up a player by tag. A button click runs getChest, which reads the tag from the view model
 * and requests that player from the RoyaleAPI service with an auth header. It stores the
 * deserialized result in Player. Any exception becomes an alert and an App Center error report.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using ClashRoyaleToolkit.Models;
using ClashRoyaleToolkit.ViewModels;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ClashRoyaleToolkit.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChestPage : ContentPage
    {
        ChestViewModel viewModel;

        Player player;

        public string AdUnitId => "ca-app-pub-0000000000000000/0000000000";

        /// <summary>
        /// The setter raises a property change so anything bound to Player refreshes after each
        /// successful lookup.
        /// </summary>
        public Player Player
        {
            set
            {
                this.player = value;
                OnPropertyChanged(nameof(Player));
            }
            get => player;
        }

        public ChestPage()
        {
            InitializeComponent();

            // The same ChestViewModel is the binding source and also where getChest reads the tag
            // and toggles IsBusy.
            BindingContext = viewModel = new ChestViewModel();
        }

        async Task getChest()
        {
            string tag = viewModel.player.tag;

            // A null or empty tag skips the request and leaves IsBusy untouched.
            if (String.IsNullOrEmpty(tag))
                return;

            // IsBusy is cleared after the request completes; if GetAsync throws, the click handler
            // clears it.
            viewModel.IsBusy = true;

            var client = new HttpClient();
            client.DefaultRequestHeaders.Add("auth", Constant.authToken);

            string url = $"https://api.royaleapi.com/player/{tag}";

            var result = await client.GetAsync(new Uri(url));
            // A non-success status leaves Player unchanged and tells the user nothing.
            if (result.IsSuccessStatusCode)
            {
                var json = await result.Content.ReadAsStringAsync();
                Player = JsonConvert.DeserializeObject<Player>(json);
            }

            viewModel.IsBusy = false;
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Exceptions from the lookup are caught here because an async void handler has no
                // caller that could observe them.
                await getChest();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", Constant.GetMessage(ex), "Ok");
                var properties = new Dictionary<string, string> { { "GetChest", Constant.GetMessage(ex) } };
                // The message is attached under the GetChest key so the report shows which
                // operation failed.
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                viewModel.IsBusy = false;
            }
        }

        void bp_Appearing(object sender, EventArgs e)
        {
        }
    }
}
