// Stand-in for the phone platform under Xamarin.Forms (the Android head's renderers and services),
// which can't run here. It draws nothing: it runs the app on a main thread of its own, as a phone
// does, showing a page marks it and its child pages as on screen and prints one line for each,
// alerts are printed and answered, and the app's start, sleep and resume are sent from here.
using System;
using System.Collections.Concurrent;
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

        static MainLoop mainLoop;

        public static void Init()
        {
            if (mainLoop != null)
                return;
            mainLoop = new MainLoop();
            Device.PlatformServices = new PlatformServices(mainLoop);
            Device.Info = new Info();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(PhonePlatform), Page.AlertSignalName, (page, alert) =>
            {
                var answer = alert.Accept != null && AlertAnswer;
                Console.WriteLine($"[alert] {alert.Title}: {alert.Message} -> {(answer ? alert.Accept : alert.Cancel)}");
                alert.SetResult(answer);
            });
        }

        /// <summary>Runs an action on the main thread, as the platform runs a user's tap, and waits for it.</summary>
        public static void Send(Action action) => mainLoop.Send(_ => action(), null);

        /// <summary>Creates the app on the main thread, shows its main page and each modal it pushes, and starts it.</summary>
        public static T Run<T>(Func<T> create) where T : Application
        {
            T app = null;
            Send(() =>
            {
                app = create();
                app.ModalPushed += (sender, e) => Show(e.Modal);
                Show(app.MainPage);
                app.SendStart();
            });
            return app;
        }

        public static void Sleep(Application app) => Send(app.SendSleep);

        public static void Resume(Application app) => Send(app.SendResume);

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

    class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        public readonly Thread Thread;

        public MainLoop()
        {
            Thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var (callback, state) in queue.GetConsumingEnumerable())
                    callback(state);
            }) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        public override void Post(SendOrPostCallback callback, object state) => queue.Add((callback, state));

        public override void Send(SendOrPostCallback callback, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                callback(state);
                return;
            }
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Post(_ => { try { callback(state); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
            done.Wait();
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(error);
        }
    }

    class PlatformServices : IPlatformServices
    {
        readonly MainLoop mainLoop;

        public PlatformServices(MainLoop mainLoop) => this.mainLoop = mainLoop;

        public bool IsInvokeRequired => Thread.CurrentThread != mainLoop.Thread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// The theme is always Unspecified here, while the Android head reports light or dark from
        /// the device.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

        public void BeginInvokeOnMainThread(Action action) => mainLoop.Post(_ => action(), null);

        public Ticker CreateTicker() => new PlainTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => GetHash(input);

        /// <summary>
        /// Every name gives Color.Default here, whereas the Android head resolves known system
        /// colour names.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 12,
            NamedSize.Large => 22,
            _ => 14
        };

        /// <summary>
        /// Every view measures 0 by 0 here, while the Android head asks the native view for its
        /// size.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

        /// <summary>
        /// Throws here, where the Android head returns the app's isolated store.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => Console.WriteLine($"[open] {uri}");

        public void QuitApplication() => Environment.Exit(0);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => mainLoop.Post(__ => { if (!callback()) timer.Dispose(); }, null), null, interval, interval);
        }
    }

    /// <summary>Nothing is drawn, so animations are not played.</summary>
    class PlainTicker : Ticker
    {
        protected override void EnableTimer()
        {
        }

        protected override void DisableTimer()
        {
        }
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
