using System;
using System.IO;
using System.Linq;
using System.Threading;
using ClashRoyaleToolkit;
using ClashRoyaleToolkit.Models;
using ClashRoyaleToolkit.Views;
using Headless.Platform;
using Xamarin.Forms;
using Xunit;

// Xamarin.Forms, the app and its preferences keep static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the app as the headless head does, on a home folder of its own, against the server
    /// stand-in on a free loopback port, and records what the stand-in platform prints.
    /// </summary>
    public static class Harness
    {
        static readonly StringWriter output = new StringWriter();
        static string serverUri;
        public static string DataFile { get; private set; }

        public static string Output { get { lock (output) return output.ToString(); } }

        static string ServerUri()
        {
            if (serverUri != null)
                return serverUri;
            // Launch copies the data file afresh each time.
            DataFile = Path.Combine(Directory.CreateTempSubdirectory().FullName, "players.json");
            var server = Server.ToolkitServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--data", DataFile });
            server.StartAsync().Wait();
            var writer = TextWriter.Synchronized(output);
            Console.SetOut(writer);
            Console.SetError(writer);
            return serverUri = server.Urls.First();
        }

        public static App Launch(string home = null)
        {
            var uri = ServerUri();
            Environment.SetEnvironmentVariable("HOME", home ?? Directory.CreateTempSubdirectory().FullName);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "players.json"), DataFile, true);
            Constant.availableCard = new System.Collections.Generic.List<Card>();
            var app = Headless.Program.Start(uri);
            WaitUntil(() => Constant.availableCard.Count == 97);
            return app;
        }

        public static void WaitUntil(Func<bool> done)
        {
            for (var i = 0; i < 400 && !done(); i++)
                Thread.Sleep(25);
            Assert.True(done());
        }

        /// <summary>Waits until the stand-in prints text once more than it had before the action.</summary>
        public static void Expect(string text, Action action)
        {
            var before = Count(text);
            action();
            WaitUntil(() => Count(text) > before);
        }

        static int Count(string text) => (Output.Length - Output.Replace(text, "").Length) / text.Length;

        /// <summary>A user's tap: run on the app's main thread.</summary>
        public static void Tap(Action action) => PhonePlatform.Send(action);

        public static MainPage Main => (MainPage)Application.Current.MainPage;

        public static T Tab<T>(int index) where T : Page => (T)((NavigationPage)Main.Children[index]).CurrentPage;

        public static AccountPage Accounts => Tab<AccountPage>(0);

        /// <summary>The texts of every label under an element, in order.</summary>
        public static string[] Texts(Element element) => ((IElementController)element).LogicalChildren
            .SelectMany(child => child is Label label ? new[] { label.Text } : Texts(child)).ToArray();

        /// <summary>What a list shows for an item: its template filled from the item.</summary>
        public static T Show<T>(DataTemplate template, object item) where T : BindableObject
        {
            var content = (T)template.CreateContent();
            content.BindingContext = item;
            return content;
        }

        /// <summary>Adds an account as a user does, through the Add page; with expect, waits for that alert instead.</summary>
        public static void AddAccount(string tag, string expect = null)
        {
            Tap(() => ((IMenuItemController)Accounts.ToolbarItems.Single(t => t.Text == "Add")).Activate());
            WaitUntil(() => Main.Navigation.ModalStack.Count == 1);
            if (expect == null)
            {
                Save(tag);
                WaitUntil(() => Main.Navigation.ModalStack.Count == 0);
            }
            else
                Expect(expect, () => Save(tag));
        }

        /// <summary>Types a tag on the open Add page and taps Save.</summary>
        public static void Save(string tag)
        {
            var add = (AccountAddPage)((NavigationPage)Main.Navigation.ModalStack[0]).CurrentPage;
            Tap(() =>
            {
                add.FindByName<Entry>("playerTag").Text = tag;
                ((IButtonController)add.FindByName<Button>("btnSave")).SendClicked();
            });
        }
    }
}
