// Stand-in: written from the calls this project makes, not the library's code.
// Expands an iCalendar recurrence (DTSTART and RRULE lines) through Ical.Net.
using System;
using System.Collections.Generic;
using System.Linq;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;

namespace Aspose.Email.Calendar.Recurrences
{
    /// <summary>Which week of the month a rule falls in.</summary>
    public enum DayPosition
    {
        None = 0,
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Fifth = 5,
        Last = -1
    }

    public class CalendarRecurrence
    {
        private readonly CalendarEvent recurring;

        /// <summary>Reads the DTSTART and RRULE lines of an iCalendar text.</summary>
        public CalendarRecurrence(string iCalendarText)
        {
            string ics = "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//stand-in//EN\r\nBEGIN:VEVENT\r\nUID:recurrence\r\n"
                + (iCalendarText ?? "").Trim() + "\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";
            recurring = Ical.Net.Calendar.Load(ics).Events.First();
        }

        /// <summary>The start of every occurrence from start up to and including end.</summary>
        public List<DateTime> GenerateOccurrences(DateTime start, DateTime end)
        {
            var from = new CalDateTime(start, recurring.DtStart?.HasTime ?? true);
            var result = new List<DateTime>();
            foreach (Occurrence occurrence in recurring.GetOccurrences(from, null))
            {
                DateTime at = occurrence.Period.StartTime.Value;
                if (at > end)
                    break;
                result.Add(at);
            }
            return result;
        }
    }
}
