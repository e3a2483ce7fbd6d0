/*
 * SQLite row for a clan keyed by tag, with its role and donation counts; memberList is not stored
 * and must be filled separately.
 */
using System.Collections.Generic;
using SQLite;

namespace ClashRoyaleToolkit.Models
{
    [Table("clan")]
    public class Clan
    {
		[PrimaryKey]
		public string tag { get; set; }
		public string name { get; set; }
		public string role { get; set; }
		public int donations { get; set; }
		public int donationsReceived { get; set; }
		public int donationsDelta { get; set; }

		[Ignore]
		public List<Player> memberList { get; set; }
	}
}
