using System;
using System.Collections.Generic;

namespace PrinoVex.Web.LotusNotes.NSFServiceContract.Enumerators
{
    /// <summary>
    /// The Windows time zone ids that do not end in " Standard Time", so a zone name taken from a
    /// Notes time zone ("ZN=...") is one of these or gets " Standard Time" added.
    /// </summary>
    public static class NonStandrardTimeZone
    {
        private static readonly HashSet<string> TimeZones = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "UTC",
            "UTC-02",
            "UTC-08",
            "UTC-09",
            "UTC-11",
            "UTC+12",
            "UTC+13",
            "Russia Time Zone 3",
            "Russia Time Zone 10",
            "Russia Time Zone 11"
        };

        public static bool Contains(string TimeZone)
        {
            return TimeZone != null && TimeZones.Contains(TimeZone);
        }
    }
}
