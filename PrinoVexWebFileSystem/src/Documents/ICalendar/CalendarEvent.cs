using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PrinoVex.Web.FileSystem.Documents.ICalendar
{
    public class Organizer
    {
        public string CN { get; set; }
        public string MailTo { get; set; }
    }

    public class EventAttendees
    {
        public string CN { get; set; }
        public string MailTo { get; set; }
        public EventStatus PartStatus { get; set; }
        /// <summary>
        /// The iCalendar role, e.g. "REQ-PARTICIPANT".
        /// </summary>
        public string Role { get; set; }
    }

    /// <summary>
    /// A calendar event the converters fill for the file-system calendar provider, which writes it
    /// as an .ics text. Dates are iCalendar text, "yyyyMMddTHHmmssZ"; Recurrence is a rule without
    /// its "RRULE:" prefix.
    /// </summary>
    public class CalendarEvent
    {
        public string UID { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public bool IsAllDay { get; set; }
        public string StartTimeZone { get; set; }
        public string EndTimeZone { get; set; }
        public string TZOFFSETFROM { get; set; }
        public string TZOFFSETTO { get; set; }
        public string CreatedDateTime { get; set; }
        public string LastModified { get; set; }
        public string DateStamp { get; set; }
        public string Sequence { get; set; }
        public string[] Category { get; set; }
        public string Recurrence { get; set; }
        public Organizer Organizer { get; set; }
        public List<EventAttendees> Attendees { get; set; }
        public CalendarBusyStatus CalendarBusyStatus { get; set; }
        public Transparency Transp { get; set; }
        public Visibility Visibility { get; set; }
        public EventStatus Status { get; set; } = EventStatus.NONE;
        public bool IsReminderOn { get; set; }
        public int ReminderMinutesBeforeStart { get; set; }

        /// <summary>
        /// The event as an iCalendar text of one VEVENT. An event without UID takes the item's ID
        /// at the domain ("id@domain"); an all-day event gives its dates as days.
        /// </summary>
        public string ToString(Common.CalendarItem Item, string DomainName)
        {
            StringBuilder Builder = new StringBuilder();
            Builder.Append("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//" + DomainName + "//EN\r\nMETHOD:PUBLISH\r\n");
            if (TZOFFSETFROM != null)
            {
                Builder.Append("BEGIN:VTIMEZONE\r\nTZID:" + StartTimeZone + "\r\nBEGIN:STANDARD\r\nDTSTART:16010101T000000\r\n");
                Builder.Append("TZOFFSETFROM:" + TZOFFSETFROM + "\r\nTZOFFSETTO:" + (TZOFFSETTO ?? TZOFFSETFROM) + "\r\nEND:STANDARD\r\nEND:VTIMEZONE\r\n");
            }
            Builder.Append("BEGIN:VEVENT\r\n");
            Line(Builder, "UID", UID ?? Item?.ItemID + "@" + DomainName);
            Line(Builder, "DTSTAMP", DateStamp);
            Line(Builder, IsAllDay ? "DTSTART;VALUE=DATE" : "DTSTART", IsAllDay ? StartDate?.Substring(0, 8) : StartDate);
            Line(Builder, IsAllDay ? "DTEND;VALUE=DATE" : "DTEND", IsAllDay ? EndDate?.Substring(0, 8) : EndDate);
            Line(Builder, "CREATED", CreatedDateTime);
            Line(Builder, "LAST-MODIFIED", LastModified);
            Line(Builder, "SEQUENCE", Sequence);
            Line(Builder, "SUMMARY", Escape(Summary));
            Line(Builder, "DESCRIPTION", Escape(Description));
            Line(Builder, "LOCATION", Escape(Location));
            Line(Builder, "CATEGORIES", Category == null || Category.Length == 0 ? null : string.Join(",", Category.Select(Escape)));
            Line(Builder, "RRULE", Recurrence);
            if (Organizer != null)
                Line(Builder, "ORGANIZER;CN=\"" + Organizer.CN + "\"", "mailto:" + Organizer.MailTo);
            foreach (EventAttendees Attendee in Attendees ?? new List<EventAttendees>())
                Line(Builder, "ATTENDEE;CN=\"" + Attendee.CN + "\";ROLE=" + Attendee.Role + ";PARTSTAT=" + Attendee.PartStatus.ToString().Replace('_', '-'), "mailto:" + Attendee.MailTo);
            Line(Builder, "TRANSP", Transp.ToString());
            Line(Builder, "CLASS", Visibility.ToString());
            Line(Builder, "STATUS", Status == EventStatus.NONE ? null : Status.ToString());
            Line(Builder, "X-MICROSOFT-CDO-BUSYSTATUS", CalendarBusyStatus.ToString().ToUpper());
            if (IsReminderOn)
                Builder.Append("BEGIN:VALARM\r\nTRIGGER:-PT" + ReminderMinutesBeforeStart + "M\r\nACTION:DISPLAY\r\nDESCRIPTION:Reminder\r\nEND:VALARM\r\n");
            Builder.Append("END:VEVENT\r\nEND:VCALENDAR\r\n");
            return Builder.ToString();
        }

        private static void Line(StringBuilder Builder, string Name, string Value)
        {
            if (!string.IsNullOrEmpty(Value))
                Builder.Append(Name + ":" + Value + "\r\n");
        }

        private static string Escape(string Text)
        {
            return Text?.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }
    }
}
