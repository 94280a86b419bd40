// Stand-in for Google.Apis.Calendar.v3, which is not served here. Written from the callers in
// PrinoVex.Web.ExecutionHandler and the Google Workspace provider: the event and calendar data
// classes they read and fill, as plain property bags, kept on disk in the Calendar API's JSON form.
// CalendarService.cs holds the Calendar calls the provider makes.
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3.Data
{
    /// <summary>An entry of the user's calendar list.</summary>
    public class CalendarListEntry
    {
        public virtual string ETag { get; set; }
        public virtual string Id { get; set; }
        public virtual bool? Primary { get; set; }
        public virtual string Summary { get; set; }
    }

    /// <summary>A calendar event.</summary>
    public class Event
    {
        public virtual IList<EventAttachment> Attachments { get; set; }
        public virtual IList<EventAttendee> Attendees { get; set; }
        public virtual ConferenceData ConferenceData { get; set; }
        public virtual DateTime? Created { get; set; }
        public virtual string Description { get; set; }
        public virtual EventDateTime End { get; set; }
        public virtual string HangoutLink { get; set; }
        public virtual string HtmlLink { get; set; }
        public virtual string ICalUID { get; set; }
        public virtual string Id { get; set; }
        public virtual string Location { get; set; }
        public virtual OrganizerData Organizer { get; set; }
        /// <summary>RRULE, EXRULE, RDATE and EXDATE lines of a recurring event.</summary>
        public virtual IList<string> Recurrence { get; set; }
        public virtual RemindersData Reminders { get; set; }
        public virtual int? Sequence { get; set; }
        public virtual EventDateTime Start { get; set; }
        public virtual string Status { get; set; }
        public virtual string Summary { get; set; }
        public virtual string Transparency { get; set; }
        public virtual DateTime? Updated { get; set; }
        public virtual string Visibility { get; set; }

        public class OrganizerData
        {
            public virtual string DisplayName { get; set; }
            public virtual string Email { get; set; }
            public virtual string Id { get; set; }
        }

        public class RemindersData
        {
            public virtual IList<EventReminder> Overrides { get; set; }
            public virtual bool? UseDefault { get; set; }
        }
    }

    public class EventAttachment
    {
        public virtual string FileUrl { get; set; }
        public virtual string MimeType { get; set; }
        public virtual string Title { get; set; }
    }

    public class EventAttendee
    {
        public virtual string DisplayName { get; set; }
        public virtual string Email { get; set; }
        public virtual bool? Optional { get; set; }
        public virtual bool? Organizer { get; set; }
        public virtual bool? Resource { get; set; }
        public virtual string ResponseStatus { get; set; }
    }

    /// <summary>
    /// Start or end of an event: Date ("yyyy-MM-dd") for all-day events, otherwise DateTimeRaw, the
    /// RFC 3339 text, which DateTime reads as a date and time.
    /// </summary>
    public class EventDateTime
    {
        public virtual string Date { get; set; }
        [JsonProperty("dateTime")]
        public virtual string DateTimeRaw { get; set; }
        [JsonIgnore]
        public virtual DateTime? DateTime
        {
            get { return DateTimeRaw == null ? (DateTime?)null : System.DateTime.Parse(DateTimeRaw, CultureInfo.InvariantCulture); }
        }
        public virtual string TimeZone { get; set; }
    }

    public class EventReminder
    {
        public virtual string Method { get; set; }
        public virtual int? Minutes { get; set; }
    }

    public class ConferenceData
    {
        public virtual CreateConferenceRequest CreateRequest { get; set; }
    }

    public class CreateConferenceRequest
    {
        public virtual ConferenceSolutionKey ConferenceSolutionKey { get; set; }
        public virtual string RequestId { get; set; }
    }

    public class ConferenceSolutionKey
    {
        public virtual string Type { get; set; }
    }

    /// <summary>A calendar of the user.</summary>
    public class Calendar
    {
        public virtual string Id { get; set; }
        public virtual string Summary { get; set; }
        public virtual string TimeZone { get; set; }
    }

    /// <summary>One page of the user's calendar list.</summary>
    public class CalendarList
    {
        public virtual IList<CalendarListEntry> Items { get; set; }
        public virtual string NextPageToken { get; set; }
    }

    /// <summary>One page of a calendar's events.</summary>
    public class Events
    {
        public virtual IList<Event> Items { get; set; }
        public virtual string NextPageToken { get; set; }
    }
}
