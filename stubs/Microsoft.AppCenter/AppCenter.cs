// Stand-in for the Microsoft.AppCenter, .Analytics and .Crashes packages: nothing is sent, each call is written to Console.Error.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services) =>
            Console.Error.WriteLine("[analytics] start " + string.Join(",", services.Select(s => s.Name)));

        public static void SetUserId(string userId) => Console.Error.WriteLine("[analytics] user " + userId);
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var line = "[analytics] " + name;
            if (properties != null)
                line += " {" + string.Join(",", properties.Select(p => p.Key + "=" + p.Value)) + "}";
            Console.Error.WriteLine(line);
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    // The app only names this type in AppCenter.Start; no crash report is made.
    public static class Crashes
    {
    }
}
