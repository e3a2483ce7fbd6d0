/*
 * Backs the card upgrade page. On creation it loads the current account with the most trophies,
 * together with that account's cards, from the local database. It reloads when an "AccountPage"
 * sender sends "ChangeAccount". Cards are sorted by displayed level, highest first, and a tapped
 * card becomes the selected one. Database errors go to crash tracking instead of an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using ClashRoyaleToolkit.Models;
using ClashRoyaleToolkit.Views;
using Microsoft.AppCenter.Crashes;

namespace ClashRoyaleToolkit.ViewModels
{
    class CardViewModel : BaseViewModel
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

		PlayerCard _card;

		public PlayerCard card
		{
			get => _card;
			set
			{
				_card = value;
				OnPropertyChanged(nameof(card));
			}
		}

		string _cardTitle;
		public string CardTitle
		{
			get => _cardTitle;
			set
			{
				_cardTitle = value;
				OnPropertyChanged(nameof(CardTitle));
			}
		}

		public string LastUpdate
		{
			get => Constant.LastUpdate;
			// The setter ignores its value and only raises a change, so assigning anything makes
			// bindings reread Constant.LastUpdate.
			set
			{
				OnPropertyChanged(nameof(LastUpdate));
			}
		}
		public string card_found
		{
			get
			{
				var total = Constant.availableCard.Count;
				var card = 0;
				if (player != null && player.cards != null)
				{
					card = player.cards.Count;
				}
				return string.Format("Found {0}/{1}", card, total);
			}

			// Assigning any value only raises a change, so the count is recomputed from the
			// current player.
			set
			{
				OnPropertyChanged(nameof(card_found));
			}
		}

		public Command ShowCardCommand { get; set; }

		public CardViewModel()
		{
			try
			{
				// LoadFirstAccount is async void, so this try only sees errors raised before its
				// first await; later errors are handled inside it.
				LoadFirstAccount();

				ShowCardCommand = new Command<ItemTappedEventArgs>(ShowCardCommandExecute);

				MessagingCenter.Subscribe<string, Player>("AccountPage", "ChangeAccount", (sender, player) => {
					ChangeAccount(player);
				});
			}
			catch (Exception ex)
			{
				Application.Current.MainPage.DisplayAlert("Error", ex.GetMessage(), "Ok");
				var properties = new Dictionary<string, string> { { "CardInit", ex.GetMessage() } };
				Crashes.TrackError(ex, properties);
			}
		}

        private async void LoadFirstAccount()
		{
			try
			{
				var db = App.Database;
				// Among is_current players ordered by trophies, highest first, the first one is
				// shown.
				var FirstPlayer = await db.Table<Player>().Where(p => p.is_current == true).OrderByDescending(p => p.trophies).FirstOrDefaultAsync();
				if(FirstPlayer != null)
				{
					var list = await db.Table<PlayerCard>().Where(p => p.tag == FirstPlayer.tag).ToListAsync();
					FirstPlayer.cards = list.OrderByDescending(p => p.levelDisplayInt).ToList();
					player = FirstPlayer;
					card_found = "";
					Title = player.name + "'s Card Upgrade Calculator";
				}
			}
			catch(Exception ex)
			{
				var properties = new Dictionary<string, string> { { "CardLoadFirstAccount", ex.GetMessage() } };
				Crashes.TrackError(ex, properties);
			}
		}

		void ShowCardCommandExecute(ItemTappedEventArgs arg)
		{
			try
			{
				// Items that are not a PlayerCard set card to null.
				card = arg.Item as PlayerCard;
			}
			catch (Exception ex)
			{
				Application.Current.MainPage.DisplayAlert("Error", ex.GetMessage(), "Ok");
				var properties = new Dictionary<string, string> { { "ShowCard", ex.GetMessage() } };
				Crashes.TrackError(ex, properties);
			}
		}

		private async void ChangeAccount(Player ac)
		{
			try
			{
				var db = App.Database;

				// Cards are read again from the database for the chosen account's tag rather than
				// taken from the message.
				var list = await db.Table<PlayerCard>().Where(c => c.tag == ac.tag).ToListAsync();
				ac.cards = list.OrderByDescending(p => p.levelDisplayInt).ToList();
				player = ac;
				Title = player.name + "'s Card Upgrade Calculator";
				LastUpdate = "";
				card_found = "";
			}
			catch (Exception ex)
			{
				var properties = new Dictionary<string, string> { { "CardChangeAccount", ex.GetMessage() } };
				Crashes.TrackError(ex, properties);
			}
		}
	}
}
