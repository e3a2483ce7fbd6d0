using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ClashRoyaleToolkit;
using ClashRoyaleToolkit.Models;
using ClashRoyaleToolkit.Views;
using Headless.Platform;
using Xamarin.Forms;
using Xunit;
using static Tests.Harness;

namespace Tests
{
    public class AccountTests
    {
        static ListView List => Accounts.FindByName<ListView>("accountList");

        /// <summary>
        /// Reads ItemsSource as it is now, so tests wait with WaitUntil whenever the list is
        /// refilled by async work.
        /// </summary>
        static Player[] Rows => ((System.Collections.Generic.IEnumerable<Player>)List.ItemsSource).ToArray();

        [Fact]
        public async Task AddingATagStoresTheAccountAndMakesTheFirstOneActive()
        {
            Launch();
            // The tag is typed lowercase and without #, yet the stored row below carries
            // #2Y0L8CQJ.
            AddAccount("2y0l8cqj");
            var row = Assert.Single(Rows);
            Assert.Equal(("#2Y0L8CQJ", "Ayla", "Purple Knights"), (row.tag, row.name, row.clan.name));
            // Four stored players in the clan show that the whole member list is saved, not only
            // the followed account.
            Assert.Equal(4, await App.Database.Table<Player>().CountAsync(p => p.clan_tag == "#9LQ2PU"));
            Assert.Equal(7, await App.Database.Table<PlayerCard>().CountAsync(c => c.tag == "#2Y0L8CQJ"));
            Assert.Equal(14, await App.Database.Table<Chest>().CountAsync(c => c.tag == "#2Y0L8CQJ"));
            WaitUntil(() => Tab<CardPage>(1).Title == "Ayla's Card Upgrade Calculator");
            Assert.NotEqual("Last Update: ", Constant.LastUpdate);
        }

        [Fact]
        public void AddingAnEmptyUnknownOrUnreachableTagAlertsAndBackCloses()
        {
            Launch();
            AddAccount("", "[alert] Error: Invalid Player Tag");
            Expect("[alert] Error: Player Not Found", () => Save("#QQQQQQ"));
            Constant.serverUri = "http://127.0.0.1:9";
            Expect("[alert] Error: Connection refused", () => Save("#QQQQQQ"));
            // The Add page sits in a NavigationPage pushed modally, and its first toolbar item
            // closes it without saving.
            Tap(((IMenuItemController)Main.Navigation.ModalStack[0].Navigation.NavigationStack[0].ToolbarItems[0]).Activate);
            WaitUntil(() => Main.Navigation.ModalStack.Count == 0);
            Assert.Empty(Rows);
        }

        [Fact]
        public void TheListShowsFollowedAccountsByTrophiesOnTheNextLaunch()
        {
            // A fixed home folder makes the second Launch open the same database.
            var home = Directory.CreateTempSubdirectory().FullName;
            Launch(home);
            AddAccount("#8QU9YR2P");
            AddAccount("#P0LYJC8C");
            Launch(home);
            WaitUntil(() => Rows.Length == 2);
            Assert.Equal(new[] { ("Esme", "Night Owls"), ("Bram", "Purple Knights") }, Rows.Select(p => (p.name, p.clan.name)));
        }

        [Fact]
        public async Task RefreshUpdatesMembersCardsAndTheList()
        {
            Launch();
            Constant.LastUpdate = "then";
            // With no account followed, refresh only prefixes the stored update time; the text is
            // not replaced.
            Tap(() => List.RefreshCommand.Execute(null));
            Assert.Equal("Last Update: then", Constant.LastUpdate);
            AddAccount("#2Y0L8CQJ");
            // The edits rename one clan member's tag, raise Ayla's Knight from 11 to 12, and
            // change her trophies to 4300.
            File.WriteAllText(DataFile, File.ReadAllText(DataFile)
                .Replace("\"tag\": \"#LQ9P0G8\"", "\"tag\": \"#NEW0\"")
                .Replace("\"Knight\", \"level\": 11", "\"Knight\", \"level\": 12")
                .Replace("\"trophies\": 4210", "\"trophies\": 4300"));
            Tap(((IMenuItemController)Accounts.ToolbarItems.Single(t => t.Text == "Refresh")).Activate);
            WaitUntil(() => Rows.Single().trophies == 4300);
            var members = (await App.Database.Table<Player>().Where(p => p.clan_tag == "#9LQ2PU").ToListAsync()).Select(p => p.tag);
            // The old tag #LQ9P0G8 is gone, so a refresh replaces the clan's stored members rather
            // than adding to them.
            Assert.Equal(new[] { "#2Y0L8CQJ", "#8QU9YR2P", "#JY2VG8RC", "#NEW0" }, members.OrderBy(t => t));
            Assert.Equal(12, (await App.Database.Table<PlayerCard>().FirstAsync(c => c.tag == "#2Y0L8CQJ" && c.name == "Knight")).level);
            Assert.NotEqual("Last Update: then", Constant.LastUpdate);
        }

        [Fact]
        public void RefreshAndSaveKeepFollowedAccountsThatSwitchClans()
        {
            var home = Directory.CreateTempSubdirectory().FullName;
            Launch(home);
            AddAccount("#2Y0L8CQJ");
            AddAccount("#8QU9YR2P");
            AddAccount("#P0LYJC8C");
            var data = File.ReadAllText(DataFile);
            // Bram leaves Purple Knights for Night Owls, and Esme goes the other way.
            File.WriteAllText(DataFile, data.Replace("140, \"clan_tag\": \"#9LQ2PU\"", "140, \"clan_tag\": \"#2RUC8G9\"")
                .Replace("480, \"clan_tag\": \"#2RUC8G9\"", "480, \"clan_tag\": \"#9LQ2PU\""));
            Tap(((IMenuItemController)Accounts.ToolbarItems.Single(t => t.Text == "Refresh")).Activate);
            // After the refresh the rows stay ordered by trophies, and both switched accounts show
            // their new clans.
            WaitUntil(() => string.Join(", ", Rows.Select(p => p.name + " " + p.clan?.name))
                == "Esme Purple Knights, Ayla Purple Knights, Bram Night Owls");

            // Back as they were, the stored clans are stale again when Ayla is saved once more.
            File.WriteAllText(DataFile, data);
            // Saving Ayla writes her clan's members from the restored file; the relaunch then
            // shows that none of the three followed accounts was dropped.
            AddAccount("#2Y0L8CQJ");
            Launch(home);
            WaitUntil(() => Rows.Length == 3);
            Assert.Equal(new[] { "Esme", "Ayla", "Bram" }, Rows.Select(p => p.name));
        }

        [Fact]
        public async Task RemoveAsksFirstAndMakesTheNextAccountActive()
        {
            Launch();
            AddAccount("#P0LYJC8C");
            AddAccount("#8QU9YR2P");
            var cell = (ViewCell)((ITemplatedItemsView<Cell>)List).TemplatedItems[0];
            // Reaches the remove control by position: the third child of the third child of the
            // frame's layout, so any change to the row template breaks this path.
            var remove = ((Layout<View>)((Layout<View>)((Frame)cell.View).Content).Children[2]).Children[2];
            var tap = (TapGestureRecognizer)remove.GestureRecognizers[0];

            PhonePlatform.AlertAnswer = false;
            Expect("[alert] Remove: Are you sure? -> Cancel", () => Tap(() => tap.SendTapped(remove)));
            PhonePlatform.AlertAnswer = true;
            Assert.Equal(2, Rows.Length);

            Expect("[alert] Remove: Are you sure? -> Yes", () => Tap(() => tap.SendTapped(remove)));
            WaitUntil(() => Rows.Length == 1);
            Assert.Equal("Bram", Rows[0].name);
            Assert.Null(await App.Database.Table<Player>().FirstOrDefaultAsync(p => p.tag == "#P0LYJC8C"));
            WaitUntil(() => Tab<CardPage>(1).Title == "Bram's Card Upgrade Calculator");
        }

        [Fact]
        public void TappingARowMakesItActiveAndShowsTheChestTab()
        {
            Launch();
            AddAccount("#P0LYJC8C");
            AddAccount("#8QU9YR2P");
            // Rows are ordered by trophies, Esme then Bram, so row 1 is Bram.
            Tap(() => List.NotifyRowTapped(1));
            Assert.Same(Main.Children[2], Main.CurrentPage);
            WaitUntil(() => Tab<CardPage>(1).Title == "Bram's Card Upgrade Calculator"
                && Tab<ChestPage>(2).Title == "Bram's Chests" && Tab<ClanPage>(3).Title == "Bram's Clan");
        }
    }
}
