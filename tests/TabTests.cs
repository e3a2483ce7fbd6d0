/*
 * Launches the app, adds one account and waits for its data, then checks the card list, the sort
 * cycle, the card detail page, the chest and clan lists, and the report of a failed refresh. The
 * static properties re-read the card list on each access, so they reflect the current items and
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using ClashRoyaleToolkit;
using ClashRoyaleToolkit.Models;
using ClashRoyaleToolkit.Views;
using Xamarin.Forms;
using Xunit;
using static Tests.Harness;

namespace Tests
{
    public class TabTests
    {
        /// <summary>
        /// The card tab sits at index 1, and the list is found by the name "listCard", so renaming
        /// it in the page breaks these properties.
        /// </summary>
        static CardPage Cards => Tab<CardPage>(1);

        static CollectionView CardList => Cards.FindByName<CollectionView>("listCard");

        static IEnumerable<PlayerCard> CardItems => (IEnumerable<PlayerCard>)CardList.ItemsSource;

        static string[] CardNames => CardItems.Select(c => c.name).ToArray();

        static void LaunchWithAyla()
        {
            Launch();
            AddAccount("#2Y0L8CQJ");
            // The test waits for the account-specific titles on the clan and chest tabs as well as
            // the card list, so every tab has loaded before a test inspects it.
            WaitUntil(() => CardList.ItemsSource != null && Tab<ClanPage>(3).Title == "Ayla's Clan" && Tab<ChestPage>(2).Title == "Ayla's Chests");
        }

        [Fact]
        public void TheCardTabShowsTheActiveAccountsCards()
        {
            LaunchWithAyla();
            Assert.Equal("Ayla's Card Upgrade Calculator", Cards.Title);
            var texts = Texts(Cards);
            Assert.Equal(Constant.LastUpdate, texts[0]);
            Assert.StartsWith("Last Update: 1", texts[0]);
            Assert.Contains("Found 7/97", texts);
            var knight = CardItems.Single(c => c.name == "Knight");
            Assert.Equal(new[] { "Level 11", "1200/2000" }, Texts(Show<Grid>(CardList.ItemTemplate, knight)));
            var pekka = CardItems.Single(c => c.name == "P.E.K.K.A");
            Assert.Equal(new[] { "Level 10", "8/50" }, Texts(Show<Grid>(CardList.ItemTemplate, pekka)));
        }

        [Fact]
        public void TheSortButtonCyclesItsFiveSorts()
        {
            LaunchWithAyla();
            var sort = Cards.FindByName<Button>("btnSort");
            var expected = new[]
            {
                ("By Level", "Balloon Knight Valkyrie Giant P.E.K.K.A Princess Archers"),
                ("By Name", "Archers Balloon Giant Knight P.E.K.K.A Princess Valkyrie"),
                ("By Elixir", "Archers Knight Princess Valkyrie Balloon Giant P.E.K.K.A"),
                ("By Rarity", "Archers Knight Balloon P.E.K.K.A Princess Valkyrie Giant"),
                ("By Rarity Descending", "Valkyrie Giant Princess Balloon P.E.K.K.A Archers Knight"),
            };
            // Each tap must produce its label together with its ordering, and the five taps pass
            // through the whole cycle from the state left by launch.
            foreach (var (next, order) in expected)
            {
                Tap(((IButtonController)sort).SendClicked);
                Assert.Equal((next, order), (sort.Text, string.Join(" ", CardNames)));
            }
        }

        [Fact]
        public void SelectingACardOpensItsDetailFilledFromTheCard()
        {
            LaunchWithAyla();
            var knight = CardItems.Single(c => c.name == "Knight");
            // The selection is made inside Tap. The detail must then be the single modal page, and
            // the list selection must be back to null.
            Tap(() => CardList.SelectedItem = knight);
            var detail = Assert.IsType<CardDetailPage>(Main.Navigation.ModalStack.Single());
            Assert.Null(CardList.SelectedItem);
            // For a Knight at 1200/2000, the next level needs 2000 − 1200 = 800 cards. Both
            // request counts work out to 40 cards each: 800 / 20 and 5800 / 145.
            Assert.Equal(new[]
            {
                "Level 11 Knight", "1200/2000", "Next Lvl Cards Needed", "2,000 (Lvl 12)", "Next Lvl Upgrade Cost", "50,000 golds",
                "Upgradable Level Max", "Lvl 11", "Upgradable Cost", "0 golds",
                "Next Level Request Needed", "800 card(s) / 20x req(s) / 7 day(s)",
                "Max Lvl Cards Needed", "5,800 cards", "Max Level Cost", "150,000 golds",
                "Max Level Request Needed", "5,800 card(s) / 145x req(s) / 49 day(s)"
            }, Texts(detail));
            // This pairs with an upgradable maximum of Lvl 11 and a cost of 0 golds: both upgrade
            // views are hidden and both request views show.
            Assert.Equal((false, false, true, true), (detail.FindByName<View>("maxUpgradeLevelVisible").IsVisible,
                detail.FindByName<View>("maxUpgradeCostVisible").IsVisible, detail.FindByName<View>("mustRequestCard").IsVisible,
                detail.FindByName<View>("canRequestCard").IsVisible));
        }

        [Fact]
        public void TheChestTabShowsTheUpcomingChestsWithoutBlankSlots()
        {
            LaunchWithAyla();
            var chests = Tab<ChestPage>(2);
            // The list is taken by position as the second child of the page's root grid, so
            // changing that layout breaks this lookup.
            var list = (CollectionView)((Grid)chests.Content).Children[1];
            var shown = ((IEnumerable<Chest>)list.ItemsSource).Select(c => string.Join(" ", Texts(Show<Frame>(list.ItemTemplate, c))) + " " + c.image).ToArray();
            Assert.Equal(8, shown.Length);
            Assert.Equal(new[] { "3h Next chest_silver.png", "8h +1 chest_golden.png" }, shown.Take(2));
            Assert.Equal("24h +377 chest_legendary.png", shown[7]);
            Assert.Equal(Constant.LastUpdate, Texts(chests)[0]);
        }

        [Fact]
        public void TheClanTabShowsTheMembersWithTheirDonations()
        {
            LaunchWithAyla();
            var list = Tab<ClanPage>(3).FindByName<ListView>("PlayerListView");
            Assert.Equal(new[] { "Ayla", "Bram", "Dax", "Cora" }, ((IEnumerable<Player>)list.ItemsSource).Select(p => p.name));
            var ayla = Show<ViewCell>(list.ItemTemplate, ((IEnumerable<Player>)list.ItemsSource).First());
            Assert.Equal(new[] { "", "Ayla", "leader", "4210", "620", "Donated", "310", "Received" }, Texts(ayla.View));
            Assert.Equal(Color.Blue, ayla.View.BackgroundColor);
        }

        [Fact]
        public void ACaughtErrorIsReportedWithItsProperties()
        {
            LaunchWithAyla();
            // Points the server address at a local endpoint so the next request fails, as the
            // expected "Connection refused" messages show.
            Constant.serverUri = "http://127.0.0.1:9";
            // Tapping Refresh must print this line, and the error must also reach Output as a
            // tracked exception.
            Expect("  LoadPlayerAll: Connection refused", () => Tap(((IMenuItemController)Accounts.ToolbarItems.Single(t => t.Text == "Refresh")).Activate));
            Assert.Contains("TrackError: HttpRequestException: Connection refused", Output);
        }
    }
}
