using System;
using ClashRoyaleToolkit;
using ClashRoyaleToolkit.Models;
using Headless.Platform;
using Xamarin.Forms;

namespace Headless
{
    /// <summary>
    /// The console head: plays the Android head's part for the shared app.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var app = Start(args.Length > 0 ? args[0] : null);
            Console.In.ReadLine();
            PhonePlatform.Sleep(app);
            return 0;
        }

        /// <summary>
        /// Creates the app as the platform would, shows it and starts it. serverUri, when given,
        /// points the app at its toolkit server.
        /// </summary>
        public static App Start(string serverUri)
        {
            PhonePlatform.Init();
            DependencyService.Register<IDBInterface, DBInterface>();
            if (serverUri != null)
                Constant.serverUri = serverUri;
            // App fixes its database path before CopyDatabase runs, so the folder must exist first.
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
            return PhonePlatform.Run(() => new App());
        }
    }
}
