/*
 * Launches the app into a temporary home directory and checks the four tabs, the bundled 97-card
 * database, that rows written between launches survive, and that queries still work after sleep
 * and resume.
 */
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
    public class StartTests
    {
        [Fact]
        public async Task FirstLaunchCopiesTheDatabaseAndShowsFourTabs_SecondKeepsIt()
        {
            // A new temporary directory means the first launch finds no existing database.
            var home = Directory.CreateTempSubdirectory().FullName;
            Launch(home);
            Assert.Equal(new[] { "Account", "Card", "Chest", "Clan" }, Main.Children.Select(c => c.Title));
            Assert.IsType<ChestPage>(Tab<Page>(2));
            Assert.Contains("[page]     AccountPage \"Select Account\"", Output);

            // Relaunching with the same home and still finding this row shows the second launch
            // reused the file and did not copy it again.
            await App.Database.ExecuteAsync("INSERT INTO player (tag, name, is_current) VALUES (?, ?, 1)", "#KEPT", "Kept");
            Launch(home);
            Assert.Equal(97, await App.Database.Table<Card>().CountAsync());
            Assert.Equal("Kept", (await App.Database.Table<Player>().FirstAsync(p => p.tag == "#KEPT")).name);
        }

        [Fact]
        public async Task AfterSleepAndResumeTheDatabaseIsReadAgain()
        {
            var app = Launch();
            PhonePlatform.Sleep(app);
            PhonePlatform.Resume(app);
            Assert.Equal(97, await App.Database.Table<Card>().CountAsync());
        }
    }
}
