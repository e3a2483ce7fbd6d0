using System;
using System.IO;
using ClashRoyaleToolkit;

namespace Headless
{
    /// <summary>
    /// Copies the database bundled with the app to the path App opens.
    /// </summary>
    public class DBInterface : IDBInterface
    {
        public void CopyDatabase(bool force)
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "crt.db");
            if (!force && File.Exists(path))
                return;
            using (var bundled = typeof(App).Assembly.GetManifestResourceStream("crt.db"))
            using (var file = File.Create(path))
                bundled.CopyTo(file);
        }
    }
}
