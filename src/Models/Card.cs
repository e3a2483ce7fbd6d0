/*
 * SQLite row for one card in the catalog, keyed by id, holding its rarity, level cap, cost in
 * elixir and icon.
 */
using SQLite;

namespace ClashRoyaleToolkit.Models
{
    [Table("card")]
    public class Card
    {
		[PrimaryKey]
		public int id { get; set; }
		public string name { get; set; }
		public int max_level { get; set; }
		public string icon { get; set; }
		public string type { get; set; }
		public string rarity { get; set; }
		public int elixir { get; set; }
    }
}
