// Stand-in for Xamarin.Essentials.Preferences: the package from NuGet only throws on this
// platform. Values are kept in a file under the user's local application-data folder, one
// "shared name, key, value" line each, so they outlive the process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "preferences.txt");

        static Dictionary<string, string> Read() => File.Exists(FilePath)
            ? File.ReadAllLines(FilePath).Select(l => l.Split(new[] { '\t' }, 2)).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        static string Get(string key, string sharedName) => Read().TryGetValue(sharedName + "|" + key, out var value) ? value : null;

        public static int Get(string key, int defaultValue) => Get(key, "") is string value ? int.Parse(value) : defaultValue;

        public static string Get(string key, string defaultValue, string sharedName) => Get(key, sharedName) ?? defaultValue;

        public static void Set(string key, int value) => Set(key, value.ToString(), "");

        public static void Set(string key, string value, string sharedName)
        {
            var values = Read();
            values[sharedName + "|" + key] = value;
            File.WriteAllLines(FilePath, values.Select(p => p.Key + "\t" + p.Value));
        }
    }
}
