/*
 * Builds a Xamarin.Forms page with compiled XAML, whose bindings resolve against one ClanViewModel
 * created in the constructor.
 */
using ClashRoyaleToolkit.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace ClashRoyaleToolkit.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClanPage : ContentPage
    {
        ClanViewModel viewModel;

        public string AdUnitId
        {
            get
            {
                return "YOUR_ADMOB_AD_UNIT_ID";
            }
        }

        public ClanPage()
        {
            InitializeComponent();

            // The same instance is kept in viewModel, so this class and the XAML bindings share
            // one object.
            BindingContext = viewModel = new ClanViewModel();
        }
    }
}
