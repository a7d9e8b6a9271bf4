// Stand-in for the Plugin.FirebasePushNotification package: hands the app a token at its first start; the Host delivers notifications through Receive and Open.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Plugin.FirebasePushNotification
{
    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current { get; } = new FirebasePushNotificationManager();
    }

    public interface IFirebasePushNotification
    {
        event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationOpened;
    }

    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token) => Token = token;

        public string Token { get; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data) => Data = data;

        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationManager : IFirebasePushNotification
    {
        EventHandler<FirebasePushNotificationTokenEventArgs> tokenRefresh;

        // While push.json holds no token (the app's first start), subscribing makes one and
        // raises it on the main thread.
        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh
        {
            add
            {
                tokenRefresh += value;
                if (StoredToken() == null)
                    Device.BeginInvokeOnMainThread(HandOutToken);
            }
            remove => tokenRefresh -= value;
        }

        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationOpened;

        // Host hook: a new App starts in the same process; the earlier Apps' handlers go with them.
        public void Reset()
        {
            tokenRefresh = null;
            OnNotificationReceived = null;
            OnNotificationOpened = null;
        }

        // Host hook: a notification arrives while the app is in the foreground.
        public void Receive(IDictionary<string, object> data) =>
            OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs(data));

        // Host hook: the user opens a notification.
        public void Open(IDictionary<string, object> data) =>
            OnNotificationOpened?.Invoke(this, new FirebasePushNotificationDataEventArgs(data));

        void HandOutToken()
        {
            if (StoredToken() != null)
                return;
            var token = "standin-" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(new Dictionary<string, string> { ["token"] = token }));
            Console.Out.WriteLine("[push token] " + token);
            tokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(token));
        }

        static string StoredToken()
        {
            if (!File.Exists(FilePath))
                return null;
            var state = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath));
            return state != null && state.TryGetValue("token", out var token) ? token : null;
        }

        static string FilePath
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("OBNELIN_DATA");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".obnelin");
                return Path.Combine(folder, "push.json");
            }
        }
    }
}
