/*
 * Backs the clan page: it loads the current account with the most trophies and lists every stored
 * player sharing its clan_tag, and repeats this when "AccountPage" sends "ChangeAccount". Players
 * is filled in place through Constant.Load, so the bound list stays the same instance.
 */
using ClashRoyaleToolkit.Models;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace ClashRoyaleToolkit.ViewModels
{
    class ClanViewModel : BaseViewModel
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

		public ObservableCollection<Player> Players { get; set; }
		public string LastUpdate
		{
			get => Constant.LastUpdate;
			set
			{
				OnPropertyChanged(nameof(LastUpdate));
			}
		}

		public ClanViewModel()
		{
			// Created before the try, so the page has a collection to bind to even if loading
			// fails.
			Players = new ObservableCollection<Player>();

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
				var properties = new Dictionary<string, string> { { "ClanInit", ex.GetMessage() } };
				Crashes.TrackError(ex, properties);
			}
		}

		private async void LoadFirstAccount ()
		{
			try
			{
				var db = App.Database;

				var FirstPlayer = await db.Table<Player>().Where(p => p.is_current == true).OrderByDescending(p => p.trophies).FirstOrDefaultAsync();
				if (FirstPlayer != null)
				{
					player = FirstPlayer;
					// Members loaded here keep database order, while ChangeAccount sorts them by
					// trophies, highest first.
					var list = await db.Table<Player>().Where(p => p.clan_tag == FirstPlayer.clan_tag).ToListAsync();
					Constant.Load<Player>(Players, list);
					Title = player.name + "'s Clan";
				}
			}
			catch (Exception ex)
			{
				var properties = new Dictionary<string, string> { { "ClanLoadFirstAccount", "ClanLoadFirstAccount: "+ex.GetMessage() } };
				Crashes.TrackError(ex, properties);
			}
		}

		private async void ChangeAccount(Player ac)
		{
			try
			{
				var db = App.Database;
				// The member list is loaded before player changes, so the list, title and header
				// update together once the query returns.
				var list = await db.Table<Player>().Where(p=>p.clan_tag == ac.clan_tag).OrderByDescending(p=>p.trophies).ToListAsync();
				Constant.Load<Player>(Players, list);
				
				player = ac;
				Title = player.name + "'s Clan";
				// Assigning LastUpdate only raises a change, so the label rereads the stored time.
				LastUpdate = "";
			}
			catch (Exception ex)
			{
				var properties = new Dictionary<string, string> { { "ClanChangeAccount", ex.GetMessage() } };
				Crashes.TrackError(ex, properties);
			}
		}
	}
}
