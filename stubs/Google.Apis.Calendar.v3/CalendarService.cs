// Stand-in for Google.Apis.Calendar.v3, which is not served here: the calls the Google Workspace
// provider makes (calendar list, calendar insert, events list, get and insert). The signed-in
// user's calendars are folders:
//   <user folder>/calendar/<calendar id>/                a calendar; the primary one's id is the
//                                                        user's address (listed even before it exists)
//   <user folder>/calendar/<calendar id>/calendar.json   optional: {"summary": ..., "timeZone": ...}
//   <user folder>/calendar/<calendar id>/<event id>.json an event in the Calendar API's JSON form
// "primary" names the primary calendar. Recurring events are kept and listed as one event.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService
    {
        public CalendarService(BaseClientService.Initializer initializer)
        {
            CalendarList = new CalendarListResource(initializer);
            Calendars = new CalendarsResource(initializer);
            Events = new EventsResource(initializer);
        }

        public virtual CalendarListResource CalendarList { get; }
        public virtual CalendarsResource Calendars { get; }
        public virtual EventsResource Events { get; }
    }

    public class CalendarListResource
    {
        private readonly BaseClientService.Initializer m_Initializer;

        public CalendarListResource(BaseClientService.Initializer initializer)
        {
            m_Initializer = initializer;
        }

        public virtual ListRequest List() => new ListRequest(m_Initializer);

        /// <summary>The primary calendar first, then the others by id; MaxResults (default 100) a page.</summary>
        public class ListRequest
        {
            private readonly BaseClientService.Initializer m_Initializer;

            public ListRequest(BaseClientService.Initializer initializer)
            {
                m_Initializer = initializer;
            }

            public virtual int? MaxResults { get; set; }
            public virtual string PageToken { get; set; }

            public virtual Data.CalendarList Execute()
            {
                var calendars = LocalCalendars.Open(m_Initializer);
                var page = LocalAccount.Page(LocalCalendars.Service, calendars.Entries(), MaxResults, 100, PageToken, out string next);
                return new Data.CalendarList { Items = page, NextPageToken = next };
            }
        }
    }

    public class CalendarsResource
    {
        private readonly BaseClientService.Initializer m_Initializer;

        public CalendarsResource(BaseClientService.Initializer initializer)
        {
            m_Initializer = initializer;
        }

        public virtual InsertRequest Insert(Data.Calendar body) => new InsertRequest(m_Initializer, body);

        /// <summary>Makes a secondary calendar; it needs a summary.</summary>
        public class InsertRequest
        {
            private readonly BaseClientService.Initializer m_Initializer;
            private readonly Data.Calendar m_Body;

            public InsertRequest(BaseClientService.Initializer initializer, Data.Calendar body)
            {
                m_Initializer = initializer;
                m_Body = body;
            }

            public virtual Data.Calendar Execute()
            {
                var calendars = LocalCalendars.Open(m_Initializer);
                if (string.IsNullOrEmpty(m_Body?.Summary))
                    throw LocalAccount.Error(LocalCalendars.Service, HttpStatusCode.BadRequest, "Missing summary.");
                var calendar = new Data.Calendar
                {
                    Id = LocalAccount.NewId() + "@group.calendar.google.com",
                    Summary = m_Body.Summary,
                    TimeZone = m_Body.TimeZone
                };
                LocalAccount.Write(Path.Combine(calendars.Folder(calendar.Id, false), "calendar.json"), calendar);
                return calendar;
            }
        }
    }

    public class EventsResource
    {
        private readonly BaseClientService.Initializer m_Initializer;

        public EventsResource(BaseClientService.Initializer initializer)
        {
            m_Initializer = initializer;
        }

        public virtual ListRequest List(string calendarId) => new ListRequest(m_Initializer, calendarId);
        public virtual GetRequest Get(string calendarId, string eventId) => new GetRequest(m_Initializer, calendarId, eventId);
        public virtual InsertRequest Insert(Event body, string calendarId) => new InsertRequest(m_Initializer, body, calendarId);

        /// <summary>
        /// The events that end after TimeMin and start before TimeMax, by start time, MaxResults
        /// (default 250, at most 2500) a page.
        /// </summary>
        public class ListRequest
        {
            private readonly BaseClientService.Initializer m_Initializer;
            private readonly string m_CalendarId;

            public ListRequest(BaseClientService.Initializer initializer, string calendarId)
            {
                m_Initializer = initializer;
                m_CalendarId = calendarId;
            }

            public virtual DateTime? TimeMin { get; set; }
            public virtual DateTime? TimeMax { get; set; }
            public virtual int? MaxResults { get; set; }
            public virtual string PageToken { get; set; }

            public virtual Data.Events Execute()
            {
                string folder = LocalCalendars.Open(m_Initializer).Folder(m_CalendarId, true);
                if (MaxResults > 2500)
                    throw LocalAccount.Error(LocalCalendars.Service, HttpStatusCode.BadRequest, "Invalid maxResults.");
                var events = (Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json") : new string[0])
                    .Where(f => Path.GetFileName(f) != "calendar.json")
                    .Select(LocalAccount.Read<Event>)
                    .Where(e => TimeMin == null || LocalCalendars.Utc(e.End) > LocalCalendars.Utc(TimeMin.Value))
                    .Where(e => TimeMax == null || LocalCalendars.Utc(e.Start) < LocalCalendars.Utc(TimeMax.Value))
                    .OrderBy(e => LocalCalendars.Utc(e.Start)).ThenBy(e => e.Id, StringComparer.Ordinal)
                    .ToList();
                var page = LocalAccount.Page(LocalCalendars.Service, events, MaxResults, 250, PageToken, out string next);
                return new Data.Events { Items = page, NextPageToken = next };
            }
        }

        public class GetRequest
        {
            private readonly BaseClientService.Initializer m_Initializer;
            private readonly string m_CalendarId, m_EventId;

            public GetRequest(BaseClientService.Initializer initializer, string calendarId, string eventId)
            {
                m_Initializer = initializer;
                m_CalendarId = calendarId;
                m_EventId = eventId;
            }

            public virtual Event Execute()
            {
                string folder = LocalCalendars.Open(m_Initializer).Folder(m_CalendarId, true);
                string file = Path.Combine(folder, (m_EventId ?? "") + ".json");
                if (string.IsNullOrEmpty(m_EventId) || m_EventId == "calendar" || m_EventId.IndexOfAny(new[] { '/', '\\' }) >= 0 || !File.Exists(file))
                    throw LocalAccount.Error(LocalCalendars.Service, HttpStatusCode.NotFound, "Not Found");
                return LocalAccount.Read<Event>(file);
            }
        }

        /// <summary>Adds an event; it needs a start and an end.</summary>
        public class InsertRequest
        {
            private readonly BaseClientService.Initializer m_Initializer;
            private readonly Event m_Body;
            private readonly string m_CalendarId;

            public InsertRequest(BaseClientService.Initializer initializer, Event body, string calendarId)
            {
                m_Initializer = initializer;
                m_Body = body;
                m_CalendarId = calendarId;
            }

            public virtual Event Execute()
            {
                string folder = LocalCalendars.Open(m_Initializer).Folder(m_CalendarId, true);
                if (m_Body?.Start == null || (m_Body.Start.Date == null && m_Body.Start.DateTimeRaw == null))
                    throw LocalAccount.Error(LocalCalendars.Service, HttpStatusCode.BadRequest, "Missing start time.");
                if (m_Body.End == null || (m_Body.End.Date == null && m_Body.End.DateTimeRaw == null))
                    throw LocalAccount.Error(LocalCalendars.Service, HttpStatusCode.BadRequest, "Missing end time.");
                LocalCalendars.Utc(m_Body.Start);
                LocalCalendars.Utc(m_Body.End);
                var added = LocalAccount.Copy(m_Body);
                added.Id = LocalAccount.NewId();
                added.ICalUID = added.ICalUID ?? added.Id + "@google.com";
                added.Created = added.Updated = DateTime.UtcNow;
                added.Status = added.Status ?? "confirmed";
                LocalAccount.Write(Path.Combine(folder, added.Id + ".json"), added);
                return added;
            }
        }
    }

    /// <summary>The calendars folder of the signed-in user.</summary>
    internal class LocalCalendars
    {
        public const string Service = "calendar";

        private string User, Root;

        public static LocalCalendars Open(BaseClientService.Initializer initializer)
        {
            string user = LocalAccount.SignedInUser(Service, initializer);
            return new LocalCalendars { User = user, Root = Path.Combine(LocalAccount.UserFolder(Service, user), "calendar") };
        }

        /// <summary>The folder of a calendar; an existing one must be a calendar of the user.</summary>
        public string Folder(string calendarId, bool existing)
        {
            if (string.Equals(calendarId, "primary", StringComparison.OrdinalIgnoreCase) || string.Equals(calendarId, User, StringComparison.OrdinalIgnoreCase))
                return Path.Combine(Root, User.ToLowerInvariant());
            string folder = Path.Combine(Root, calendarId ?? "");
            if (string.IsNullOrEmpty(calendarId) || calendarId.IndexOfAny(new[] { '/', '\\' }) >= 0 || calendarId.StartsWith(".") || (existing && !Directory.Exists(folder)))
                throw LocalAccount.Error(Service, HttpStatusCode.NotFound, "Not Found");
            return folder;
        }

        public List<CalendarListEntry> Entries()
        {
            string primary = User.ToLowerInvariant();
            var ids = new List<string> { primary };
            if (Directory.Exists(Root))
                ids.AddRange(Directory.GetDirectories(Root).Select(Path.GetFileName).Where(id => id != primary).OrderBy(id => id, StringComparer.Ordinal));
            return ids.Select(id =>
            {
                string file = Path.Combine(Root, id, "calendar.json");
                var calendar = File.Exists(file) ? LocalAccount.Read<Data.Calendar>(file) : new Data.Calendar();
                return new CalendarListEntry
                {
                    Id = id,
                    Summary = calendar.Summary ?? id,
                    Primary = id == primary ? true : (bool?)null
                };
            }).ToList();
        }

        /// <summary>The start or end as UTC: an all-day date is its midnight.</summary>
        public static DateTime Utc(EventDateTime value)
        {
            try
            {
                if (value?.DateTimeRaw != null)
                    return DateTimeOffset.Parse(value.DateTimeRaw, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).UtcDateTime;
                if (value?.Date != null)
                    return DateTime.SpecifyKind(DateTime.ParseExact(value.Date, "yyyy-MM-dd", CultureInfo.InvariantCulture), DateTimeKind.Utc);
            }
            catch (FormatException)
            {
            }
            throw LocalAccount.Error(Service, HttpStatusCode.BadRequest, "Invalid start or end time.");
        }

        public static DateTime Utc(DateTime value)
        {
            return value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);
        }
    }
}
