// Stand-in for the phone platform under Xamarin.Forms (the Android head's renderers and services),
// which can't run here. It draws nothing: showing a page marks it and its child pages as on screen
// and prints one line for each, alerts are printed and answered, and the app's start, sleep and
// resume are sent from here.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Headless.Platform
{
    public static class PhonePlatform
    {
        /// <summary>The answer given to a two-button alert.</summary>
        public static bool AlertAnswer { get; set; } = true;

        static bool initialised;

        public static void Init()
        {
            if (initialised)
                return;
            initialised = true;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new Info();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(PhonePlatform), Page.AlertSignalName, (page, alert) =>
            {
                var answer = alert.Accept != null && AlertAnswer;
                Console.WriteLine($"[alert] {alert.Title}: {alert.Message} -> {(answer ? alert.Accept : alert.Cancel)}");
                alert.SetResult(answer);
            });
        }

        /// <summary>Shows the app's main page, and each modal it pushes, then starts the app.</summary>
        public static void Run(Application app)
        {
            app.ModalPushed += (sender, e) => Show(e.Modal);
            Show(app.MainPage);
            app.SendStart();
        }

        public static void Sleep(Application app) => app.SendSleep();

        public static void Resume(Application app) => app.SendResume();

        static void Show(Page page)
        {
            Enable(page, "");
            page.SendAppearing();
        }

        static void Enable(Page page, string indent)
        {
            page.IsPlatformEnabled = true;
            Console.WriteLine($"[page] {indent}{page.GetType().Name} \"{page.Title}\"");
            foreach (var child in ((IPageController)page).InternalChildren.OfType<Page>())
                Enable(child, indent + "  ");
        }
    }

    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => false;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

        public void BeginInvokeOnMainThread(Action action) => action();

        public Ticker CreateTicker() => new PlainTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => GetHash(input);

        public Color GetNamedColor(string name) => Color.Default;

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 12,
            NamedSize.Large => 22,
            _ => 14
        };

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => Console.WriteLine($"[open] {uri}");

        public void QuitApplication() => Environment.Exit(0);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => { if (!callback()) timer.Dispose(); }, null, interval, interval);
        }
    }

    class PlainTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer() => timer = new Timer(_ => SendSignals(), null, 16, 16);

        protected override void DisableTimer() => timer?.Dispose();
    }

    class Info : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
