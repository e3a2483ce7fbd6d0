/*
 * Sets up the app on launch. On the first run it asks the platform code to reset its database
 * copy. It then opens an async SQLite connection to crt.db in the documents folder, loads the Card
 * table into Constant.availableCard, adds three cards if their ids are missing, and shows
 * MainPage. The static Database connection is shared with the card loader and is closed when the
 * app sleeps. A converter at the end inverts booleans for bindings.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using ClashRoyaleToolkit.Views;
using System.IO;
using ClashRoyaleToolkit.Models;
using FFImageLoading.Forms;
using Xamarin.Essentials;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace ClashRoyaleToolkit
{
    public partial class App : Application
    {
		/// <summary>
		/// Static so other code can reach the connection without the App instance; it is assigned
		/// only in the constructor.
		/// </summary>
		public static SQLiteAsyncConnection Database;
		string DbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "crt.db");
		public App()
		{
			InitializeComponent();

            // A missing key reads as 0, so only a launch with no stored value requests a reset;
            // storing 41 makes later launches pass false.
            var prefVer = Preferences.Get("crt_versi", 0);
            var resetDb = false;
            if (prefVer == 0)
            {
                resetDb = true;
                Preferences.Set("crt_versi", 41);
            }
            // Resolved through DependencyService, so a platform implementation must be registered,
            // or Get returns null and this call throws.
            DependencyService.Get<IDBInterface>().CopyDatabase(resetDb);

            Database = new SQLiteAsyncConnection(DbPath);

            // Not awaited: the constructor goes on and builds MainPage while the card list may
            // still be loading.
            LoadAvailableCard();

            MainPage = new MainPage();
        }

        private async void LoadAvailableCard()
        {
            try {

                var db = Database;
                Constant.availableCard = await db.Table<Card>().ToListAsync();

                // Each id is looked up in the loaded list, so a row is inserted only when absent
                // and a later launch finds it and skips the insert.
                var cardContent = Constant.availableCard.Where(c => c.id == 26000067).FirstOrDefault();
                if(cardContent == null)
                {
                    cardContent = new Card
                    {
                        id = 26000067,
                        name = "Elixir Golem",
                        elixir = 3,
                        max_level = 11,
                        rarity = "Rare",
                        type = "Troop",
                        icon = "elixir_golem"
                    };
                    // The card is written to the table and added to the in-memory list, keeping
                    // both in step.
                    await db.InsertAsync(cardContent);
                    Constant.availableCard.Add(cardContent);
                }
                cardContent = Constant.availableCard.Where(c => c.id == 26000068).FirstOrDefault();
                if(cardContent == null)
                {
                    cardContent = new Card
                    {
                        id = 26000068,
                        name = "Battle Healer",
                        elixir = 4,
                        max_level = 11,
                        rarity = "Rare",
                        type = "Troop",
                        icon = "battle_healer"
                    };
                    await db.InsertAsync(cardContent);
                    Constant.availableCard.Add(cardContent);
                }

                cardContent = Constant.availableCard.Where(c => c.id == 26000064).FirstOrDefault();
                if(cardContent == null)
                {
                    cardContent = new Card
                    {
                        id = 26000064,
                        name = "Firecracker",
                        elixir = 3,
                        max_level = 13,
                        rarity = "Common",
                        type = "Troop",
                        icon = "firecracker"
                    };
                    await db.InsertAsync(cardContent);
                    Constant.availableCard.Add(cardContent);
                }

            }
            catch (Exception ex)
            {
                // Any failure in the load or the inserts ends the method here, and cards inserted
                // before it stay in the database.
                var properties = new Dictionary<string, string>
                {
                    { "Android", "CopyDatabase" }
                };
                Crashes.TrackError(ex, properties);
            }
		}

		protected override void OnStart()
		{
			AppCenter.Start("android=APP_CENTER_APP_SECRET;", typeof(Analytics), typeof(Crashes));
			// Handle when your app starts
		}

		protected override void OnSleep()
		{
			// Handle when your app sleeps
			Database.CloseAsync();

		}

		protected override void OnResume()
		{
			// Handle when your app resumes
		}
	}

	/// <summary>
	/// The value is unboxed as bool, so null or a non-bool input throws. Both directions invert, so
	/// a two-way binding round-trips.
	/// </summary>
	public class NegateBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(bool)value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(bool)value;
		}
	}
}
