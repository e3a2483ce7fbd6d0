/*
 * Checks the card, chest and donation rules of Constant and the models against fixed numbers, with
 * no app running. The constructor replaces Constant.availableCard with one card of each rarity, so
 * every lookup by name resolves to a known rarity. A name that is not in the list, such as
 * Unknown, gets zeros.
 */
using System.Collections.Generic;
using System.Linq;
using ClashRoyaleToolkit.Models;
using Xunit;

namespace Tests
{
    public class RuleTests
    {
        public RuleTests()
        {
            // xUnit builds a new instance for each test, so this list is set afresh before every
            // test.
            Constant.availableCard = new List<Card>
            {
                new Card { name = "Knight", rarity = "Common" },
                new Card { name = "Giant", rarity = "Rare" },
                new Card { name = "Balloon", rarity = "Epic" },
                new Card { name = "Princess", rarity = "Legendary" },
            };
        }

        [Fact]
        public void LevelsAndCostsFollowTheRarity()
        {
            // display level, level cap, cards and gold for the next level, at level 1 and at the cap
            Assert.Equal((1, 13, 2, 5, 0, 0), Row("Knight", 1, 13));
            // In each rarity the display start plus the cap, minus one, is 13: 3 + 11 − 1 for
            // Rare, 6 + 8 − 1 for Epic and 9 + 5 − 1 for Legendary.
            Assert.Equal((3, 11, 2, 50, 0, 0), Row("Giant", 1, 11));
            Assert.Equal((6, 8, 2, 400, 0, 0), Row("Balloon", 1, 8));
            Assert.Equal((9, 5, 2, 5000, 0, 0), Row("Princess", 1, 5));
            // An unknown name keeps its raw level for display and gets zero for its cap, cards and
            // gold.
            Assert.Equal((4, 0, 0, 0, 0, 0), Row("Unknown", 4, 13));
            // These are the last steps below each cap: Common at 12 costs 100,000 gold and Rare at
            // 9 costs 50,000.
            Assert.Equal((100000, 50000), (Constant.getUpgradeCost("Knight", 12), Constant.getUpgradeCost("Giant", 9)));
        }

        static (int, int, int, int, int, int) Row(string name, int level, int cap) => (Constant.getLevelDisplay(name, level),
            Constant.getCardLevelMax(name), Constant.getUpgradeInfo(name, level), Constant.getUpgradeCost(name, level),
            Constant.getUpgradeInfo(name, cap), Constant.getUpgradeCost(name, cap));

        [Fact]
        public void UpgradableLevelClimbsWhileTheCardsLastAndStopsAtTheCap()
        {
            // level 1 with 7 cards: 2 and 4 are spent, 1 is short of the 10 for level 4
            Assert.Equal((3, 25), (Constant.getUpgradeMax("Knight", 1, 7), Constant.getUpgradeMax("Knight", 1, 7, true)));
            // The climb stops at raw 5, the Legendary cap, shown as 13, and the single step from 4
            // costs 100,000 gold; cards left over are not spent.
            Assert.Equal((13, 100000), (Constant.getUpgradeMax("Princess", 4, 500), Constant.getUpgradeMax("Princess", 4, 500, true)));
        }

        [Fact]
        public void RequestsCountByRarityInDaysOrWeeks()
        {
            // 25 requests take 9 days at 3 a day, rounded up; Rare's 3 requests fit in one day,
            // while Epic counts one request a week.
            Assert.Equal("1,000 card(s) / 25x req(s) / 9 day(s)", Constant.getCardRequest("Knight", 1000, 5));
            Assert.Equal("9 card(s) / 3x req(s) / 1 day(s)", Constant.getCardRequest("Giant", 9, 5));
            Assert.Equal("9 card(s) / 3x req(s) / 3 week(s)", Constant.getCardRequest("Balloon", 9, 5));
            Assert.Equal("", Constant.getCardRequest("Princess", 9, 2));
            // A count of 0 reads Maxed for this Legendary, but the Common below gives zeros
            // instead.
            Assert.Equal("Maxed", Constant.getCardRequest("Princess", 0, 5));
            Assert.Equal("0 card(s) / 0x req(s) / 0 day(s)", Constant.getCardRequest("Knight", 0, 5));
        }

        [Fact]
        public void ACardAtItsCapShowsMaxedEverywhere()
        {
            // Raw 8 is the Epic cap, so every next and max field reads Maxed, and the 30 held
            // cards show over 0 needed.
            var card = new PlayerCard { name = "Balloon", level = 8, count = 30 };
            Assert.Equal(new[] { "Maxed", "Maxed", "Maxed", "Maxed", "Maxed", "Maxed", "Maxed", "Maxed" }, new[] { card.nextLevelCardsNeeded,
                card.nextLevelCostNeeded, card.maxUpgradeLevel, card.maxUpgradeCost, card.maxLevelCardsNeeded, card.maxLevelCostNeeded,
                card.nextLevelRequestNeeded, card.maxLevelRequestNeeded });
            Assert.Equal(("Level 13 Balloon", "30/0", false, true), (card.levelDisplayFull, card.nextUpgradeCost, card.mustRequestCard, card.canRequestCard));
        }

        [Fact]
        public void ACardBelowItsCapShowsWhatTheClimbNeeds()
        {
            // Rare raw 8 shows as level 10, so one step of 400 cards and 20,000 gold reaches 11;
            // the 500 cards held stop there, and reaching the cap needs 1,700 cards and 170,000
            // gold in all.
            var card = new PlayerCard { name = "Giant", level = 8, count = 500 };
            Assert.Equal(new[] { "400 (Lvl 11)", "20,000 golds", "Lvl 11", "20,000 golds", "1,700 cards", "170,000 golds" }, new[] {
                card.nextLevelCardsNeeded, card.nextLevelCostNeeded, card.maxUpgradeLevel, card.maxUpgradeCost, card.maxLevelCardsNeeded,
                card.maxLevelCostNeeded });
            // 425 requests at 3 a day come to 141.7 days, rounded up to 142.
            Assert.Equal((false, "1,700 card(s) / 425x req(s) / 142 day(s)"), (card.mustRequestCard, card.maxLevelRequestNeeded));
            var legendary = new PlayerCard { name = "Princess", level = 1, count = 0 };
            Assert.Equal((false, false, ""), (legendary.mustRequestCard, legendary.canRequestCard, legendary.maxLevelRequestNeeded));
            Assert.True(new PlayerCard { name = "Knight", level = 3, count = 9 }.mustRequestCard);
        }

        [Fact]
        public void ChestsShowTheirDurationAndPosition()
        {
            Assert.Equal(new[] { "3h", "8h", "12h", "12h", "12h", "24h", "24h", "24h", "" }, new[] { "silver", "golden", "magical", "giant",
                "epic", "supermagical", "legendary", "megalightning", "" }.Select(n => new Chest { nameLower = n }.duration));
            // A null index labels the slot itself, 0 shows Next, and any other n shows +n.
            Assert.Equal(new[] { "Chest Slot", "Next", "+5" }, new int?[] { null, 0, 5 }.Select(i => new Chest { index = i }.position));
        }

        [Fact]
        public void DonationColoursFollowTheAmounts()
        {
            // A null count is read as 0, so both are Red; 99 is still Yellow, and Green starts by
            // 100.
            Assert.Equal(new[] { "Red", "Red", "Yellow", "Green", "Blue" }, new int?[] { null, 0, 99, 100, 500 }
                .Select(d => new Player { donations = d }.donation_color));
            var giver = new Player { donations = 50, donations_received = 10 };
            var taker = new Player { donations = 10, donations_received = 50 };
            // Whichever of given or received is larger shows RosyBrown, and the other shows
            // MediumVioletRed.
            Assert.Equal(("RosyBrown", "MediumVioletRed"), (giver.donation_give_color, giver.donation_received_color));
            Assert.Equal(("MediumVioletRed", "RosyBrown"), (taker.donation_give_color, taker.donation_received_color));
        }
    }
}
