// Stand-in for the Plugin.LocalNotification package: scheduled notifications are kept in memory and printed; the Host
// opens one as the user taps it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Plugin.LocalNotification
{
    public class NotificationRequest
    {
        public int NotificationId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int BadgeNumber { get; set; }
        public NotificationRequestSchedule Schedule { get; set; }
    }

    public class NotificationRequestSchedule
    {
        public DateTime? NotifyTime { get; set; }
    }

    public class NotificationActionEventArgs
    {
        public NotificationRequest Request { get; set; }
    }

    public delegate void NotificationActionTappedEventHandler(NotificationActionEventArgs e);

    public interface INotificationService
    {
        event NotificationActionTappedEventHandler NotificationActionTapped;
        Task<bool> Show(NotificationRequest request);
        bool Cancel(params int[] notificationIdList);
    }

    public static class LocalNotificationCenter
    {
        public static INotificationService Current { get; } = new NotificationService();
    }

    public class NotificationService : INotificationService
    {
        readonly Dictionary<int, NotificationRequest> pending = new Dictionary<int, NotificationRequest>();

        public event NotificationActionTappedEventHandler NotificationActionTapped;

        /// <summary>The user taps notification #id (its time need not have come): it leaves the list and the app hears of it.</summary>
        public bool Open(int id)
        {
            NotificationRequest request;
            lock (pending)
            {
                if (!pending.TryGetValue(id, out request))
                    return false;
                pending.Remove(id);
            }
            Console.Out.WriteLine($"[notification opened] #{id}: {request.Title}");
            NotificationActionTapped?.Invoke(new NotificationActionEventArgs { Request = request });
            return true;
        }

        public Task<bool> Show(NotificationRequest request)
        {
            // No notification appears at NotifyTime. The request is only kept and printed until
            // the Host opens it, whereas the real plugin has the system show it. A repeated
            // NotificationId replaces the earlier request.
            var time = request.Schedule?.NotifyTime ?? DateTime.Now;
            lock (pending)
                pending[request.NotificationId] = request;
            Console.Out.WriteLine($"[notification] #{request.NotificationId} {time.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)}: {request.Title} | {request.Description}");
            return Task.FromResult(true);
        }

        public bool Cancel(params int[] notificationIdList)
        {
            lock (pending)
            {
                foreach (var id in notificationIdList)
                    if (pending.Remove(id))
                        Console.Out.WriteLine($"[notification cancelled] #{id}");
            }
            return true;
        }
    }
}
