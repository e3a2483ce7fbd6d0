/*
 * Maps a player_card row, keyed by tag and name, to the display values for one player's card.
 * Apart from the settable properties, every property is computed on each read from name, level and
 * count, through per-card lookups in Constant: level text, upgrade card and gold requirements,
 * elixir, rarity and request rules. Next-level and maximum-level properties return "Maxed" once
 * level equals Constant.getCardLevelMax(name). The maximum-level ones add up per-level
 * requirements from the current level to that maximum.
 */
using SQLite;
using System;
using System.Linq;

namespace ClashRoyaleToolkit.Models
{
    [Table("player_card")]
    public class PlayerCard
    {
        [PrimaryKey]
        public string tag { get; set; }

        [Ignore]
        public Player player { get; set; }

        [PrimaryKey]
        public string name { get; set; }

        public int level { get; set; }
        public int count { get; set; }

        [Ignore]
        public string image { get { return name.Replace("-", "_").Replace(" ", "_").Replace(".", "").ToLower() + ".png"; } }

        public string levelDisplayFull { get { return levelDisplay + " " + name; } }
        /// <summary>
        /// The number shown comes from Constant.getLevelDisplay with the card name, not from level
        /// directly.
        /// </summary>
        public string levelDisplay { get { return "Level " + Constant.getLevelDisplay(name, level); } }
        public int levelDisplayInt { get { return Constant.getLevelDisplay(name, level); } }

        /// <summary>
        /// Owned count over the cards the current level needs, e.g. count 250 against 400 gives
        /// "250/400".
        /// </summary>
        public string nextUpgradeCost { get { return String.Format("{0}/{1}", count, Constant.getUpgradeInfo(name, level)); } }

        public int elixir
        {
            get
            {
                // Searches Constant.availableCard by exact name on every read, and an unknown name
                // yields 0.
                Card card = Constant.availableCard.Where(c => c.name == name).FirstOrDefault();
                return card == null ? 0 : card.elixir;
            }
        }

        public string rarity
        {
            get
            {
                // An unknown name gives an empty rarity, which the request checks treat as not
                // legendary.
                Card card = Constant.availableCard.Where(c => c.name == name).FirstOrDefault();
                return card == null ? "" : card.rarity;
            }
        }

        public string nextLevelCardsNeeded
        {
            get
            {
                if (level == Constant.getCardLevelMax(name))
                {
                    return "Maxed";
                }
                else
                {
                    // Cards needed for the current level, paired with the display number of the
                    // next level.
                    return String.Format("{0} (Lvl {1})", Constant.getUpgradeInfo(name, level).ToString("#,##0"), Constant.getLevelDisplay(name, level + 1));
                }
            }
        }
        public string nextLevelCostNeeded
        {
            get
            {
                if (level == Constant.getCardLevelMax(name))
                {
                    return "Maxed";
                }
                else
                {
                    return Constant.getUpgradeCost(name, level).ToString("#,##0") + " golds";
                }
            }
        }

        /// <summary>
        /// True only for a card that is not legendary, is below its maximum level and has fewer
        /// cards than its next upgrade needs.
        /// </summary>
        public bool mustRequestCard
        {
            get
            {
                bool show = false;
                if (rarity.ToLower() == "legendary")
                {
                    show = false; // 20190830 cannot request legendary any more
                }
                else
                {
                    if (level == Constant.getCardLevelMax(name))
                    {
                        // max level
                        show = false;
                    }
                    else
                    {
                        if (count < Constant.getUpgradeInfo(name, level))
                        {
                            show = true;
                        }
                    }
                }
                return show;
            }
        }

        public string nextLevelRequestNeeded
        {
            get
            {
                int maxLevel = Constant.getCardLevelMax(name);
                int needs = 0;
                // At the maximum level needs stays 0. Otherwise it is the shortfall for the next
                // upgrade, which is zero or negative once enough cards are owned.
                if (level != maxLevel)
                {
                    needs += Constant.getUpgradeInfo(name, level) - count;
                }
                return Constant.getCardRequest(name, needs, level);
            }
        }

        public string maxUpgradeLevel
        {
            get
            {
                if (level == Constant.getCardLevelMax(name))
                {
                    return "Maxed";
                }
                else
                {
                    // Passing false asks Constant.getUpgradeMax for a reachable level, while
                    // maxUpgradeCost passes true for a gold total.
                    return "Lvl " + Constant.getUpgradeMax(name, level, count, false); // count based
                }
            }
        }
        public string maxUpgradeCost
        {
            get
            {
                if (level == Constant.getCardLevelMax(name))
                {
                    return "Maxed";
                }
                else
                {
                    return String.Format("{0} golds", Constant.getUpgradeMax(name, level, count, true).ToString("#,##0")); // cost based
                }
            }
        }

        public string maxLevelCardsNeeded
        {
            get
            {
                int maxLevel = Constant.getCardLevelMax(name);
                int needs = 0;
                if (level == maxLevel)
                {
                    return "Maxed";
                }
                else
                {
                    // Sums the card requirements of each level still to go. If levels 11 and 12
                    // need 800 and 1000 and count is 300, the result is "1,500 cards".
                    for (var i = level; i < maxLevel; i++)
                    {
                        needs += Constant.getUpgradeInfo(name, i);
                    }
                    return (needs - count).ToString("#,##0") + " cards";
                }
            }
        }
        public string maxLevelCostNeeded
        {
            get
            {
                int maxLevel = Constant.getCardLevelMax(name);
                int needs = 0;
                if (level == maxLevel)
                {
                    return "Maxed";
                }
                else
                {
                    for (var i = level; i < maxLevel; i++)
                    {
                        // Owned cards are not subtracted here, because the gold sum depends only
                        // on the levels still to go.
                        needs += Constant.getUpgradeCost(name, i);
                    }
                    return needs.ToString("#,##0") + " golds";
                }
            }
        }

        public string maxLevelRequestNeeded
        {
            get
            {
                int maxLevel = Constant.getCardLevelMax(name);
                int needs = 0;
                if (level != maxLevel)
                {
                    for (var i = level; i < maxLevel; i++)
                    {
                        needs += Constant.getUpgradeInfo(name, i);
                    }
                    // Owned cards reduce the total once, after every level still to go has been
                    // summed.
                    needs -= count;
                }
                // Receives the current level, not the maximum, along with the total shortfall.
                return Constant.getCardRequest(name, needs, level);
            }
        }

        public bool canRequestCard
        {
            get
            {
                // Unlike mustRequestCard, this ignores level and count and checks rarity alone.
                return (rarity.ToLower() != "legendary");
            }
        }

    }
}
