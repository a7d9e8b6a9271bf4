// Stand-in for the Xamarin.Essentials package: a headless Android phone; Preferences persist on disk, opened links and e-mails print.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// A fixed 1080 by 2340 screen at density 2.75, where the package reports the display of
        /// the device it runs on.
        /// </summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2340, 2.75);
    }

    public struct DevicePlatform
    {
        readonly string name;

        DevicePlatform(string name) => this.name = name;

        internal static DevicePlatform Android => new DevicePlatform("Android");

        public override string ToString() => name;
    }

    public static class DeviceInfo
    {
        public static string Model => "StandIn Phone";
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public static class AppInfo
    {
        /// <summary>
        /// Name, version and build are constants here; the package reads them from the installed
        /// app.
        /// </summary>
        public static string Name => "ObneLin";
        public static string VersionString => "1.0";
        public static string BuildString => "1";

        public static void ShowSettingsUI() => Console.Out.WriteLine("[settings] opened");
    }

    public static class VersionTracking
    {
        // Version history is not kept: nothing in the app reads it.
        public static void Track() { }
    }

    public enum NetworkAccess
    {
        None,
        Internet
    }

    public static class Connectivity
    {
        // Settable so the Host and the tests can take the phone offline.
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public static class Launcher
    {
        /// <summary>
        /// Prints the address instead of handing it to another app, as the package does.
        /// </summary>
        public static Task OpenAsync(Uri uri)
        {
            Console.Out.WriteLine("[open] " + uri);
            return Task.CompletedTask;
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            Console.Out.WriteLine("[open] " + uri);
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            var to = message.To == null ? "" : string.Join(",", message.To);
            Console.Out.WriteLine($"[email] to {to}: {message.Subject} | {message.Body}");
            return Task.CompletedTask;
        }
    }

    // Key/value pairs kept in preferences.json in the app's data folder.
    public static class Preferences
    {
        static readonly object gate = new object();

        public static string Get(string key, string defaultValue) => Read(key, defaultValue);
        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue);
        public static int Get(string key, int defaultValue) => Read(key, defaultValue);
        public static void Set(string key, string value) => Write(key, value);
        public static void Set(string key, bool value) => Write(key, value);
        public static void Set(string key, int value) => Write(key, value);

        /// <summary>
        /// Rereads the whole JSON file on every call and uses Convert.ChangeType to turn a stored
        /// number back into the asked type; the package keeps values in the platform's own settings
        /// store instead.
        /// </summary>
        static T Read<T>(string key, T defaultValue)
        {
            lock (gate)
            {
                return Load().TryGetValue(key, out var value) && value != null ? (T)Convert.ChangeType(value, typeof(T)) : defaultValue;
            }
        }

        static void Write(string key, object value)
        {
            lock (gate)
            {
                var all = Load();
                all[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(all, Formatting.Indented));
            }
        }

        static Dictionary<string, object> Load() =>
            File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
                : new Dictionary<string, object>();

        static string FilePath
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("OBNELIN_DATA");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".obnelin");
                return Path.Combine(folder, "preferences.json");
            }
        }
    }

    public class FeatureNotSupportedException : Exception
    {
    }

    public class FeatureNotEnabledException : Exception
    {
    }

    public class PermissionException : Exception
    {
    }
}
