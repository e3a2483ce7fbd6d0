// Stand-in for Microsoft.AppCenter, .Analytics and .Crashes, which NuGet does not serve here.
// Only the members the app calls: Start records nothing, TrackError writes the error and its
// properties to standard error.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Console.Error.WriteLine($"TrackError: {exception.GetType().Name}: {exception.Message}");
            if (properties != null)
                foreach (var property in properties)
                    Console.Error.WriteLine($"  {property.Key}: {property.Value}");
        }
    }
}
