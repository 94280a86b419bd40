using System;

namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// The repeat rule of an appointment or task: the pattern, the first and last date, and the
    /// details object of that pattern (only the one RecurrencePattern names is set).
    /// </summary>
    [Serializable]
    public class Recurrence
    {
        public RecType RecurrencePattern { get; set; }
        public DateTime RecurrenceStartDate { get; set; }
        public DateTime RecurrenceEndDate { get; set; }
        public Daily DailyRecurrence { get; set; }
        public Weekly WeeklyRecurrence { get; set; }
        public Monthly MonthlyRecurrence { get; set; }
        public Yearly YearlyRecurrence { get; set; }
    }

    /// <summary>
    /// What every pattern has: repeat every Interval units, and how the series ends (after
    /// Occurrence times, by the end date, or never).
    /// </summary>
    [Serializable]
    public abstract class RecurrencePatternBase
    {
        public int Interval { get; set; }
        public int Occurrence { get; set; }
        public bool EndAfter { get; set; }
        public bool EndBy { get; set; }
        public bool NoEndDate { get; set; }
    }

    [Serializable]
    public class Daily : RecurrencePatternBase
    {
        /// <summary>
        /// Repeats on Monday to Friday only, whatever the interval.
        /// </summary>
        public bool EveryWeekDay { get; set; }
    }

    [Serializable]
    public class Weekly : RecurrencePatternBase
    {
        /// <summary>
        /// The days, separated by ';', as names ("Monday;Wednesday") or numbers from 0 for Sunday.
        /// </summary>
        public string WeekDays { get; set; }
    }

    [Serializable]
    public class Monthly : RecurrencePatternBase
    {
        public RecSubType RecSubType { get; set; }
        /// <summary>
        /// The day number(s) of the month, as text.
        /// </summary>
        public string DayOfMonth { get; set; }
        /// <summary>
        /// Which week of the month (1 for the first, 5 and above for the last).
        /// </summary>
        public int Week { get; set; }
        public string Week_Day { get; set; }
        /// <summary>
        /// The ordinal word for Week ("First ", "Last "...), filled on first use.
        /// </summary>
        public string RepeatforUnit { get; set; }
    }

    [Serializable]
    public class Yearly : RecurrencePatternBase
    {
        public RecSubType RecSubType { get; set; }
        public string DayOfMonth { get; set; }
        public Months MonthOfYearEnum { get; set; }
        /// <summary>
        /// The weekday: a WeekDays value, or the weekday enum of the source the reader copied it
        /// from. ToString gives its name.
        /// </summary>
        public Enum WeekDaysEnum { get; set; }
        /// <summary>
        /// Which week of the month: a Weeks value, or the week index enum of the source.
        /// </summary>
        public Enum WeekEnum { get; set; }
    }
}
