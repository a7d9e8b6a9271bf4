// Stand-in for the Plugin.LocalNotification package: scheduled notifications are kept in memory and printed.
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

    public interface INotificationService
    {
        Task<bool> Show(NotificationRequest request);
        bool Cancel(params int[] notificationIdList);
    }

    public static class LocalNotificationCenter
    {
        public static INotificationService Current { get; } = new NotificationService();
    }

    class NotificationService : INotificationService
    {
        readonly Dictionary<int, NotificationRequest> pending = new Dictionary<int, NotificationRequest>();

        public Task<bool> Show(NotificationRequest request)
        {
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
