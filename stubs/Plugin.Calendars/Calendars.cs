// Stand-in for the Plugin.Calendars package: a phone with two writable calendars whose events are kept in calendars.json in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Calendars.Abstractions;

namespace Plugin.Calendars.Abstractions
{
    public class Calendar
    {
        public string Name { get; set; }
        public bool CanEditEvents { get; set; }
    }

    public class CalendarEvent
    {
        public string ExternalID { get; set; }
        public string Name { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public IList<CalendarEventReminder> Reminders { get; set; }
    }

    public class CalendarEventReminder
    {
        public TimeSpan TimeBefore { get; set; }
    }

    public interface ICalendars
    {
        Task<IList<Calendar>> GetCalendarsAsync();
        Task AddOrUpdateEventAsync(Calendar calendar, CalendarEvent calendarEvent);
        Task<CalendarEvent> GetEventByIdAsync(string externalId);
        Task<bool> DeleteEventAsync(Calendar calendar, CalendarEvent calendarEvent);
    }
}

namespace Plugin.Calendars
{
    public static class CrossCalendars
    {
        public static ICalendars Current { get; } = new DeviceCalendars();
    }

    class DeviceCalendars : ICalendars
    {
        static readonly object gate = new object();

        class StoredEvent
        {
            public string Calendar { get; set; }
            public CalendarEvent Event { get; set; }
        }

        /// <summary>
        /// The same two editable calendars come back, built anew on each call, where the real
        /// plugin lists the device's own calendars.
        /// </summary>
        public Task<IList<Calendar>> GetCalendarsAsync() =>
            Task.FromResult<IList<Calendar>>(new List<Calendar>
            {
                new Calendar { Name = "Personale", CanEditEvents = true },
                new Calendar { Name = "Lavoro", CanEditEvents = true }
            });

        public Task AddOrUpdateEventAsync(Calendar calendar, CalendarEvent calendarEvent)
        {
            lock (gate)
            {
                var events = Load();
                // This stub tells calendars apart by Name alone. An empty ExternalID gets a new
                // GUID written onto the caller's object, so a later call with that object replaces
                // its stored copy.
                if (string.IsNullOrEmpty(calendarEvent.ExternalID))
                    calendarEvent.ExternalID = Guid.NewGuid().ToString("N");
                events.RemoveAll(e => e.Event.ExternalID == calendarEvent.ExternalID);
                events.Add(new StoredEvent { Calendar = calendar.Name, Event = calendarEvent });
                Save(events);
            }
            var reminders = calendarEvent.Reminders == null || calendarEvent.Reminders.Count == 0
                ? ""
                : ", reminders " + string.Join("/", calendarEvent.Reminders.Select(r => r.TimeBefore.TotalMinutes)) + " min before";
            Console.Out.WriteLine($"[calendar] added {Describe(calendarEvent)} at {calendarEvent.Location} in {calendar.Name}{reminders}");
            return Task.CompletedTask;
        }

        public Task<CalendarEvent> GetEventByIdAsync(string externalId)
        {
            lock (gate)
                return Task.FromResult(Load().FirstOrDefault(e => e.Event.ExternalID == externalId)?.Event);
        }

        public Task<bool> DeleteEventAsync(Calendar calendar, CalendarEvent calendarEvent)
        {
            if (calendarEvent == null)
                return Task.FromResult(false);
            int removed;
            lock (gate)
            {
                var events = Load();
                // An event is deleted only when it was stored under a calendar of the same Name. A
                // null event gives false without reading the file.
                removed = events.RemoveAll(e => e.Calendar == calendar.Name && e.Event.ExternalID == calendarEvent.ExternalID);
                Save(events);
            }
            if (removed > 0)
                Console.Out.WriteLine($"[calendar] deleted {Describe(calendarEvent)} from {calendar.Name}");
            return Task.FromResult(removed > 0);
        }

        static string Describe(CalendarEvent e) => $"{Format(e.Start, "yyyy-MM-dd HH:mm")}-{Format(e.End, "HH:mm")} \"{e.Name}\"";

        static string Format(DateTime time, string format) => time.ToString(format, System.Globalization.CultureInfo.InvariantCulture);

        static List<StoredEvent> Load() =>
            File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<List<StoredEvent>>(File.ReadAllText(FilePath)) ?? new List<StoredEvent>()
                : new List<StoredEvent>();

        static void Save(List<StoredEvent> events)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(events, Formatting.Indented));
        }

        static string FilePath
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("OBNELIN_DATA");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".obnelin");
                return Path.Combine(folder, "calendars.json");
            }
        }
    }
}
