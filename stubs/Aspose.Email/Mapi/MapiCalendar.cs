// Stand-in: written from the calls this project makes, not the library's code.
// An Outlook calendar item with its attendees, time zones and recurrence. Enum values follow the
// published MS-OXOCAL specification.
using System;
using System.Collections.Generic;
using Aspose.Email.Calendar.Recurrences;
using Newtonsoft.Json;

namespace Aspose.Email.Mapi
{
    public enum MapiCalendarBusyStatus
    {
        Free = 0,
        Tentative = 1,
        Busy = 2,
        OutOfOffice = 3,
        WorkingElsewhere = 4
    }

    public class MapiCalendar : MapiMessageItemBase
    {
        internal const string AppointmentClass = "IPM.Appointment";

        [JsonConstructor]
        private MapiCalendar()
        {
        }

        public MapiCalendar(string location, string summary, string description, DateTime startDate, DateTime endDate, string organizer, MapiRecipientCollection attendees)
        {
            Location = location;
            Subject = summary;
            if (description != null)
                SetBodyContent(description, BodyContentType.PlainText);
            StartDate = startDate;
            EndDate = endDate;
            Attendees.AppointmentRecipients = attendees ?? new MapiRecipientCollection();
            if (!string.IsNullOrEmpty(organizer))
                Properties.Set(MapiProperty.FromString(MapiPropertyTag.PR_SENT_REPRESENTING_EMAIL_ADDRESS_W, organizer));
        }

        public string Location { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public bool IsAllDay { get; set; }

        public MapiCalendarBusyStatus BusyStatus { get; set; } = MapiCalendarBusyStatus.Busy;

        /// <summary>Minutes before the start at which the reminder goes off.</summary>
        public int ReminderDelta { get; set; }

        public bool ReminderSet { get; set; }

        public MapiCalendarAttendees Attendees { get; private set; } = new MapiCalendarAttendees();

        public MapiCalendarTimeZone StartDateTimeZone { get; set; }

        public MapiCalendarTimeZone EndDateTimeZone { get; set; }

        /// <summary>The recurrence; its pattern is null for a single appointment.</summary>
        public MapiCalendarEventRecurrence Recurrence { get; set; } = new MapiCalendarEventRecurrence();

        internal override string ItemMessageClass => AppointmentClass;
    }

    public class MapiCalendarAttendees
    {
        public MapiRecipientCollection AppointmentRecipients { get; set; } = new MapiRecipientCollection();

        public bool ResponseRequested { get; set; } = true;
    }

    public class MapiCalendarTimeZone
    {
        /// <summary>The zone's id (a Windows zone name, or an IANA name).</summary>
        public string KeyName { get; set; }

        public List<MapiCalendarTimeZoneInfo> TimeZoneRules { get; private set; } = new List<MapiCalendarTimeZoneInfo>();
    }

    [Flags]
    public enum MapiCalendarTimeZoneFlags
    {
        TZRULE_FLAG_EFFECTIVE_TZREG = 0x0002
    }

    /// <summary>One rule of a time zone: its biases in minutes and its two transitions.</summary>
    public class MapiCalendarTimeZoneInfo
    {
        public ushort Year { get; set; }

        public int Bias { get; set; }

        public int StandardBias { get; set; }

        public int DaylightBias { get; set; }

        public MapiCalendarTimeZoneRule StandardDate { get; set; }

        public MapiCalendarTimeZoneRule DaylightDate { get; set; }

        public MapiCalendarTimeZoneFlags TimeZoneFlags { get; set; }
    }

    /// <summary>When a transition happens: the given weekday of the given week of a month, at a time.</summary>
    public class MapiCalendarTimeZoneRule
    {
        public int Year { get; set; }

        public int Month { get; set; }

        public DayOfWeek DayOfWeek { get; set; }

        public DayPosition Position { get; set; }

        public int Hour { get; set; }

        public int Minute { get; set; }

        public int Seconds { get; set; }

        public int Milliseconds { get; set; }
    }

    public class MapiCalendarEventRecurrence
    {
        /// <summary>Start of the series; DateTime.MinValue when unset.</summary>
        public DateTime ClipStart { get; set; }

        /// <summary>End of the series; DateTime.MinValue when unset.</summary>
        public DateTime ClipEnd { get; set; }

        public MapiCalendarRecurrencePattern RecurrencePattern { get; set; }

        public MapiCalendarTimeZone TimeZoneStruct { get; set; }
    }

    [Flags]
    public enum MapiCalendarDayOfWeek
    {
        Sunday = 0x01,
        Monday = 0x02,
        Tuesday = 0x04,
        Wednesday = 0x08,
        Thursday = 0x10,
        Friday = 0x20,
        Saturday = 0x40
    }

    public enum MapiCalendarRecurrencePatternType
    {
        Day = 0x0000,
        Week = 0x0001,
        Month = 0x0002,
        MonthNth = 0x0003
    }

    public enum MapiCalendarRecurrenceFrequency
    {
        Daily = 0x200A,
        Weekly = 0x200B,
        Monthly = 0x200C,
        Yearly = 0x200D
    }

    public enum MapiCalendarRecurrenceEndType
    {
        EndAfterDate = 0x2021,
        EndAfterNOccurrences = 0x2022,
        Count = EndAfterNOccurrences,
        NeverEnd = 0x2023
    }

    /// <summary>What every recurrence pattern has. Period counts days, weeks or months by pattern type.</summary>
    public abstract class MapiCalendarRecurrencePattern
    {
        public MapiCalendarRecurrencePatternType PatternType { get; set; }

        public uint Period { get; set; }

        public MapiCalendarRecurrenceEndType EndType { get; set; } = MapiCalendarRecurrenceEndType.NeverEnd;

        public uint OccurrenceCount { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public DayOfWeek WeekStartDay { get; set; }

        /// <summary>
        /// How often the series repeats, from the pattern: a monthly pattern whose period is a whole
        /// number of years repeats yearly.
        /// </summary>
        [JsonIgnore]
        public MapiCalendarRecurrenceFrequency Frequency
        {
            get
            {
                switch (PatternType)
                {
                    case MapiCalendarRecurrencePatternType.Day:
                        return MapiCalendarRecurrenceFrequency.Daily;
                    case MapiCalendarRecurrencePatternType.Week:
                        return MapiCalendarRecurrenceFrequency.Weekly;
                    default:
                        return Period >= 12 && Period % 12 == 0 ? MapiCalendarRecurrenceFrequency.Yearly : MapiCalendarRecurrenceFrequency.Monthly;
                }
            }
        }
    }

    public class MapiCalendarDailyRecurrencePattern : MapiCalendarRecurrencePattern
    {
        public MapiCalendarDailyRecurrencePattern()
        {
            PatternType = MapiCalendarRecurrencePatternType.Day;
        }

        /// <summary>The weekdays a "every weekday" series falls on; 0 for every day.</summary>
        public MapiCalendarDayOfWeek DayOfWeek { get; set; }
    }

    public class MapiCalendarWeeklyRecurrencePattern : MapiCalendarRecurrencePattern
    {
        public MapiCalendarWeeklyRecurrencePattern()
        {
            PatternType = MapiCalendarRecurrencePatternType.Week;
        }

        public MapiCalendarDayOfWeek DayOfWeek { get; set; }
    }

    /// <summary>Monthly and yearly patterns: a day of the month, or the Nth weekday of the month.</summary>
    public class MapiCalendarYearlyAndMonthlyRecurrencePattern : MapiCalendarRecurrencePattern
    {
        public MapiCalendarYearlyAndMonthlyRecurrencePattern()
        {
            PatternType = MapiCalendarRecurrencePatternType.Month;
        }

        public uint Day { get; set; }

        public MapiCalendarDayOfWeek DayOfWeek { get; set; }

        public DayPosition Position { get; set; }
    }

    public class MapiCalendarMonthlyRecurrencePattern : MapiCalendarYearlyAndMonthlyRecurrencePattern
    {
    }

    public class MapiCalendarMonthlyNthRecurrencePattern : MapiCalendarYearlyAndMonthlyRecurrencePattern
    {
        public MapiCalendarMonthlyNthRecurrencePattern()
        {
            PatternType = MapiCalendarRecurrencePatternType.MonthNth;
        }
    }
}
