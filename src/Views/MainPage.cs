using Xamarin.Forms;

namespace ClashRoyaleToolkit.Views
{
    public class MainPage : TabbedPage
    {
        public MainPage()
        {
            // AccountPage switches to Children[2] after a tap, so the Chest tab must stay third.
            Children.Add(new NavigationPage(new AccountPage()) { Title = "Account" });
            Children.Add(new NavigationPage(new CardPage()) { Title = "Card" });
            Children.Add(new NavigationPage(new ChestPage()) { Title = "Chest" });
            Children.Add(new NavigationPage(new ClanPage()) { Title = "Clan" });
        }
    }
}
