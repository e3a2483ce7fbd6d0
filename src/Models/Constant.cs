/*
 * Holds app-wide shared state and works out card progress figures from it. The shared state is the
 * current player, the card catalog and the table of cards needed per upgrade. Every card helper
 * looks the card up by name in availableCard, so the catalog must be filled before they give real
 * results; an unknown name yields 0, "" or the unchanged level. getUpgradeMax chains
 * getCardLevelMax, getUpgradeInfo and getUpgradeCost, then getLevelDisplay. The class also carries
 * two extension methods used by the view models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;

namespace ClashRoyaleToolkit.Models
{
	public static class Constant
	{
		public static string authToken;
		public static string serverUri;
		public static List<int> upgradeQtyList;
		public static List<Card> availableCard;
		public static Player player;

		static Constant()
		{
			authToken = "YOUR_AUTH_TOKEN";
			serverUri = "https://cr.toolkit-server.example";

			// Cards needed to go up from each level, indexed by the stored level: a card at level
			// 3 needs upgradeQtyList[3], which is 10.
			upgradeQtyList = new List<int>()
			{
				1, 2, 4, 10, 20, 50, 100, 200, 400, 800
				, 1000, 2000, 5000
			};

			availableCard = new List<Card>();
			player = new Player();
		}

		public static string LastUpdate
		{
			get
			{
				// The default date marks that no update was ever saved, and in that case the label
				// shows an empty time.
				string lastUpdateDefault = new DateTime(2000, 1, 1).ToString();
				var date = Preferences.Get("LastUpdate", lastUpdateDefault, "CRT");
				var lastUpdate = date == lastUpdateDefault ? "" : date;
				return $"Last Update: {lastUpdate}";
			}

			set
			{
				Preferences.Set("LastUpdate", value, "CRT");
			}
		}

		public static int getLevelDisplay(string name, int level)
		{
			var card = availableCard.Where(c => c.name == name).FirstOrDefault();
			var addition = 0;

			if (card == null)
			{
				return level;
			}

			// Turns the stored level into the displayed one with a rarity offset: a rare at level
			// 5 shows as 7, and a legendary at 2 shows as 10; other rarities add nothing.
			var rarity = card.rarity.ToLower();
			if (rarity == "common")
			{
				addition = 0;
			}
			else if (rarity == "rare")
			{
				addition = 2;
			}
			else if (rarity == "epic")
			{
				addition = 5;
			}
			else if (rarity == "legendary")
			{
				addition = 8;
			}

			return level + addition;
		}

		public static int getUpgradeInfo(string name, int level)
		{
			var card = availableCard.Where(c => c.name == name).FirstOrDefault();

			if (card == null)
				return 0;

			var rarity = card.rarity.ToLower();
			// At a rarity's top level no more cards are needed, so 0 is returned without reading
			// the table.
			if ((rarity == "common" && level == 13)
				|| (rarity == "rare" && level == 11)
				|| (rarity == "epic" && level == 8)
				|| (rarity == "legendary" && level == 5)
				)
				return 0;

			return upgradeQtyList[level];
		}

		public static int getUpgradeCost(string name, int level)
		{
			var card = availableCard.Where(c => c.name == name).FirstOrDefault();

			// Gold per upgrade, indexed by the current level, with index 0 holding 0. A rare at
			// level 2 costs prices_rare[2], which is 150.
			List<int> prices_common = new List<int>()
			{
				0,
				5,
				20,
				50,
				150,
				400,
				1000,
				2000,
				4000,
				8000,
				20000,
				50000,
				100000
			};
			List<int> prices_rare = new List<int>()
			{
				0,
				50,
				150,
				400,
				1000,
				2000,
				4000,
				8000,
				20000,
				50000,
				100000
			};
			List<int> prices_epic = new List<int>()
			{
				0,
				400,
				1000,
				2000,
				4000,
				8000,
				20000,
				50000,
				100000
			};
			List<int> prices_legendary = new List<int>()
			{
				0,
				5000,
				20000,
				50000,
				100000
			};

			if (card == null)
				return 0;

			var rarity = card.rarity.ToLower();
			int cost = 0;
			// The level guards keep the index inside each table and leave the cost at 0 for a
			// maxed card.
			if (rarity == "common" && level < 13)
			{
				cost = prices_common[level];
			}
			else if (rarity == "rare" && level < 11)
			{
				cost = prices_rare[level];

			}
			else if (rarity == "epic" && level < 8)
			{
				cost = prices_epic[level];
			}
			else if (rarity == "legendary" && level < 5)
			{
				cost = prices_legendary[level];
			}

			return cost;
		}

		public static int getUpgradeMax(string name, int level, int qty, bool is_cost = false)
		{
			var temp_level = level;
			var accummulated_price = 0;
			var flag = true;

			//add level to max Level (to know the max level of the card)
			var max_level = getCardLevelMax(name);
			// Greedy walk that spends qty on each next upgrade while it lasts. A common at level 1
			// with 6 cards pays 2, then 4, and reaches level 3 for 5 + 20 = 25 gold; the 10 cards
			// needed next stop the loop.
			while (flag && temp_level < max_level)
			{
				var required = getUpgradeInfo(name, temp_level);
				if (qty - required >= 0)
				{
					qty -= required;
					temp_level++;
					// temp_level has already been raised, so temp_level - 1 is the level being
					// upgraded from.
					accummulated_price += getUpgradeCost(name, temp_level - 1);
				}
				else
				{
					flag = false;
				}
			}

			if (is_cost)
			{
				return accummulated_price;
			}
			else
			{
				return getLevelDisplay(name, temp_level);
			}
		}

		public static int getCardLevelMax(string name)
		{
			var card = availableCard.Where(c => c.name == name).FirstOrDefault();
			if (card == null)
				return 0;

			var rarity = card.rarity.ToLower();
			int max_level = 0;
			if (rarity == "common")
			{
				max_level = 13;
			}
			else if (rarity == "rare")
			{
				max_level = 11;
			}
			else if (rarity == "epic")
			{
				max_level = 8;
			}
			else if (rarity == "legendary")
			{
				max_level = 5;
			}

			return max_level;
		}

		public static string getCardRequest(string name, int qtyNeeded, int level)
		{
			var max_level = getCardLevelMax(name);
			if (qtyNeeded == 0 && level == max_level)
			{
				return "Maxed";
			}

			var card = availableCard.Where(c => c.name == name).FirstOrDefault();
			if (card == null || card.rarity.ToLower() == "legendary")
				return "";

			var rarity = card.rarity.ToLower();

			string result = "";
			var request = 0;
			var cards_per_request = 0;
			if (rarity == "common")
			{
				cards_per_request = 40;
			}
			else if (rarity == "rare")
			{
				cards_per_request = 4;
			}
			else if (rarity == "epic")
			{
				cards_per_request = 4;
			}

			//find request
			int qty = qtyNeeded;
			// Counts requests as qtyNeeded divided by cards_per_request, rounded up: 100 commons
			// take 3 requests (40, 40, 20).
			while (qty > 0)
			{
				request++;
				qty -= cards_per_request;
			}

			if (rarity == "common" || rarity == "rare")
			{
				double day = 0;
				if (request > 0)
				{
					// Three requests fit in a day, so 3 requests take 1 day and 4 requests take 2.
					day = Math.Ceiling((double)request / 3);
				}
				result = $"{qtyNeeded.ToString("#,##0")} card(s) / {request}x req(s) / {day} day(s)";
			}
			else if (rarity == "epic")
			{
				result = $"{qtyNeeded.ToString("#,##0")} card(s) / {request}x req(s) / {request} week(s)";
			}

			return result;
		}

		public static string GetMessage(this Exception e)
		{
			// Walks down to the innermost exception so the message shown is the root cause.
			Exception currentException = e;
			while (currentException.InnerException != null)
			{
				currentException = currentException.InnerException;
			}

			return currentException.Message;
		}

		public static ObservableCollection<T> Load<T>(this ObservableCollection<T> Collection, List<T> Source)
		{
			// Refills the same instance instead of replacing it, so the Clear and Add
			// notifications reach views already bound to it.
			Collection.Clear();
			Source.ForEach(x => Collection.Add(x));
			return Collection;
		}
	}
}
