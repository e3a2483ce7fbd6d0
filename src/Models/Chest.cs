/*
 * Describes one chest of a player, with display values worked out from its lowercase name and slot
 * index; only id, tag, name, nameLower and index are stored in the database.
 */
using SQLite;

namespace ClashRoyaleToolkit.Models
{
    public class Chest
    {
		[PrimaryKey, AutoIncrement]
		public int id { get; set; }
		public string tag { get; set; }
		[Ignore]
		public Player player { get; set; }
		public string name { get; set; }
		public string nameLower { get; set; }
		public int? index { get; set; }
		[Ignore]
		public string duration
		{
			get
			{
				// Names that match no branch, including a null nameLower, fall through to an empty
				// string, so the view shows no duration.
				var duration = "";
				if (nameLower == "silver")
				{
					duration = "3h";
				}
				else if (nameLower == "golden")
				{
					duration = "8h";
				}
				else if (nameLower == "magical"
						|| nameLower == "giant"
						|| nameLower == "epic")
				{
					duration = "12h";
				}
				else if (nameLower == "supermagical"
					|| nameLower == "legendary"
					|| nameLower == "megalightning")
				{
					duration = "24h";

				}
				return duration;
			}
		}
		[Ignore]
		public string image
		{
			get
			{
				return "chest_" + nameLower + ".png";
			}
		}
		[Ignore]
		public string position
		{
			get
			{
				// A null index means the chest has no slot; 0 is the next chest, and index 3 shows
				// as "+3".
				if (index == null)
					return "Chest Slot";

				if (index == 0)
					return "Next";
				else
					return "+" + index;
			}
		}
	}
}
