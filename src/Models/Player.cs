/*
 * SQLite row for one player keyed by tag, plus unstored cards, chests and clan, and computed
 * strings the views bind to for the card count and donation colors.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClashRoyaleToolkit.Models
{
	[Table("player")]
	public class Player
	{
		public Player()
		{
			// The lists start empty so card_found can read cards.Count before any cards are
			// loaded.
			cards = new List<PlayerCard>();
			chests = new List<Chest>();
		}

		[PrimaryKey]
		public string tag { get; set; }
		public string name { get; set; }
		public int? trophies { get; set; }
		public bool is_current { get; set; }
		public int? donations { get; set; }
		public int? donations_received { get; set; }
		public string role { get; set; }
		public int? clan_rank { get; set; }
		public string clan_tag { get; set; }

		[Ignore]
		public Clan clan { get; set; }
		[Ignore]
		public List<PlayerCard> cards { get; set; }
		[Ignore]
		public List<Chest> chests { get; set; }
		[Ignore]
		public int donationsReceived { get; set; }
		[Ignore]
		public string card_found
		{
			get
			{
				return string.Format("Found {0}/{1}", cards.Count, Constant.availableCard.Count);
			}
		}

		[Ignore]
		public string donation_color
		{
			get
			{
				string color = "Green";

				// Null or 0 donations gives Red, 1 to 99 gives Yellow, 100 to 499 gives Green, and
				// 500 or more gives Blue.
				if (donations.GetValueOrDefault() == 0)
				{
					color = "Red";
				}
				else if (donations < 100)
				{
					color = "Yellow";
				}
				else if (donations >= 500)
				{
					color = "Blue";
				}

				return color;
			}
		}

		[Ignore]
		public string donation_give_color
		{
			get
			{
				string color = "RosyBrown";
				// If either count is null, the lifted comparison is false and the default color
				// stays.
				if (donations < donations_received)
				{
					color = "MediumVioletRed";
				}
				return color;
			}
		}

		[Ignore]
		public string donation_received_color
		{
			get
			{
				string color = "RosyBrown";
				if (donations > donations_received)
				{
					color = "MediumVioletRed";
				}
				return color;
			}
		}
	}
}
