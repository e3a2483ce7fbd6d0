/*
 * Holds the account whose chests the chest page shows. On creation it loads the account flagged
 * current with the most trophies, and afterwards it reloads whenever the account page sends
 * ChangeAccount. Both loads run as async void, so the constructor returns before any data arrives,
 * and their failures reach only crash tracking.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ClashRoyaleToolkit.Models;
using Microsoft.AppCenter.Crashes;

namespace ClashRoyaleToolkit.ViewModels
{
    class ChestViewModel : BaseViewModel
    {
		Player _player;
		public Player player
		{
			get => _player;
			set
			{
				_player = value;
				OnPropertyChanged(nameof(player));
			}
		}

		public string LastUpdate
		{
			get => Constant.LastUpdate;
			// The assigned value is ignored: setting anything only tells bindings to read
			// Constant.LastUpdate again.
			set
			{
				OnPropertyChanged(nameof(LastUpdate));
			}
		}

		public ChestViewModel()
		{
			try
			{
				LoadFirstAccount();

				MessagingCenter.Subscribe<string, Player>("AccountPage", "ChangeAccount", (sender, player) => {
					ChangeAccount(player);
				});
			}
			catch (Exception ex)
			{
				Application.Current.MainPage.DisplayAlert("Error", ex.GetMessage(), "Ok");
				var properties = new Dictionary<string, string> { { "ChestInit", ex.GetMessage() } };
				Crashes.TrackError(ex, properties);
			}
		}

		private async void LoadFirstAccount()
		{
			try
			{
				var db = App.Database;
				// When several accounts carry the current flag, the one with the highest trophies
				// wins; if none match, player stays null.
				var FirstPlayer = await db.Table<Player>().Where(p => p.is_current == true).OrderByDescending(p => p.trophies).FirstOrDefaultAsync();
				if (FirstPlayer != null)
					ChangeAccount(FirstPlayer);
			}
			catch (Exception ex)
			{
				var properties = new Dictionary<string, string> { { "ChestLoadFirstAccount", ex.GetMessage() } };
				Crashes.TrackError(ex, properties);
			}
		}

		private async void ChangeAccount(Player ac)
		{
			try
			{
				var db = App.Database;
				// Slots blanked with index -1 hold no chest.
				ac.chests = await db.Table<Chest>().Where(c => c.tag == ac.tag && c.index != -1).ToListAsync();
				player = ac;
				Title = player.name + "'s Chests";
				LastUpdate = "";
			}
			catch (Exception ex)
			{
				var properties = new Dictionary<string, string> { { "ChestChangeAccount", ex.GetMessage() } };
				Crashes.TrackError(ex, properties);
			}
		}
	}
}
