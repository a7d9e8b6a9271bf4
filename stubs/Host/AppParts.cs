// The phone's stand-in: the parts the Android project gives the ObneLin app (DependencyService
// services, the dialogs, the network), its push notifications, and the app itself.
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using ObneLin.Helpers;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;

namespace ObneLin.Host
{
    static class AppParts
    {
        /// <summary>Once per process, before the first App.</summary>
        public static void Register()
        {
            DependencyService.RegisterSingleton<IStatusBarStyleManager>(new StatusBar());
            DependencyService.RegisterSingleton<ILoaderInterface>(new Loader());
            DependencyService.RegisterSingleton<IRatingService>(new Rating());
            DependencyService.RegisterSingleton<ILocalNotificationService>(new LocalNotifications());
            DependencyService.RegisterSingleton<IPassKitWallet>(new Wallet());
            UserDialogs.Instance = new HostUserDialogs();
            Xamarin.Essentials.WebAuthenticator.AskAccount = url =>
            {
                var account = new System.Threading.Tasks.TaskCompletionSource<string>();
                Dialogs.Open(new Dialog
                {
                    Line = $"[sign-in] {url}: e-mail and name of the account",
                    Answer = text => account.TrySetResult(Dialogs.Is(text, "cancel") ? null : text)
                });
                return account.Task;
            };
            var proxy = Environment.GetEnvironmentVariable("OBNELIN_PROXY");
            if (!string.IsNullOrEmpty(proxy))
                StandInNetwork.Use(new Uri(proxy), Environment.GetEnvironmentVariable("OBNELIN_CERT"));
        }

        public static Application CreateApp()
        {
            ApplyNotificationSetting();
            ((FirebasePushNotificationManager)CrossFirebasePushNotification.Current).Reset();
            App.OrdinePrenotazione = null; // a started app is a new process: the salon's booking order is read again
            return new App();
        }

        /// <summary>Whether the phone lets the app show notifications, as the Android project tells App at start and on
        /// resume: on, unless OBNELIN_NOTIFICATIONS=off.</summary>
        public static void ApplyNotificationSetting() =>
            App.IsPushNotificationEnabled = Environment.GetEnvironmentVariable("OBNELIN_NOTIFICATIONS") != "off";

        /// <summary>A notification arrives (the app sees it only in the foreground), then the user opens it.</summary>
        public static void Push(string title, string body, bool foreground)
        {
            var push = (FirebasePushNotificationManager)CrossFirebasePushNotification.Current;
            var data = new Dictionary<string, object> { ["title"] = title, ["body"] = body };
            if (foreground) push.Receive(data);
            push.Open(data);
        }

        sealed class StatusBar : IStatusBarStyleManager
        {
            public void SetColoredStatusBar(string hex) { }
        }

        sealed class Loader : ILoaderInterface
        {
            public void Show(string title) => Console.Out.WriteLine("[loading]" + (string.IsNullOrEmpty(title) ? "" : " " + title));
            public void Hide() => Console.Out.WriteLine("[loading] done");
        }

        sealed class Rating : IRatingService
        {
            public void ShowRatingPrompt() => Console.Out.WriteLine("[rating prompt]");
        }

        sealed class LocalNotifications : ILocalNotificationService { }

        sealed class Wallet : IPassKitWallet { }
    }
}
