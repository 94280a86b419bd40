// Stand-in: written from the calls this project makes, not the library's code.
using System;
using System.Linq;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;

namespace Aspose.Email.Calendar
{
    /// <summary>Small helpers over Ical.Net for the appointment reader and the MSG writer.</summary>
    internal static class IcsReader
    {
        public static CalendarEvent FirstEvent(string ics)
        {
            if (string.IsNullOrWhiteSpace(ics))
                return null;
            return Ical.Net.Calendar.Load(ics)?.Events.FirstOrDefault();
        }

        /// <summary>The address of a calendar user: "mailto:a@b" gives "a@b".</summary>
        public static string Address(Uri uri)
        {
            if (uri == null)
                return null;
            string text = uri.OriginalString;
            return text.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) ? text.Substring(7) : text;
        }

        public static DateTime ToUtc(CalDateTime value)
        {
            if (value == null)
                return DateTime.MinValue;
            if (!value.HasTime || value.IsFloating)
                return DateTime.SpecifyKind(value.Value, DateTimeKind.Utc);
            return value.AsUtc;
        }
    }
}
