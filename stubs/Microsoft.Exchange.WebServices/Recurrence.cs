// Stand-in for Exchange Web Services: recurrence patterns of appointments. They are stored in
// the item file as JSON with a "Pattern" member naming the kind (Daily, Weekly, Monthly,
// RelativeMonthly, Yearly, RelativeYearly).
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Microsoft.Exchange.WebServices.Data
{
    [JsonPolymorphic(TypeDiscriminatorPropertyName = "Pattern")]
    [JsonDerivedType(typeof(DailyPattern), "Daily")]
    [JsonDerivedType(typeof(WeeklyPattern), "Weekly")]
    [JsonDerivedType(typeof(MonthlyPattern), "Monthly")]
    [JsonDerivedType(typeof(RelativeMonthlyPattern), "RelativeMonthly")]
    [JsonDerivedType(typeof(YearlyPattern), "Yearly")]
    [JsonDerivedType(typeof(RelativeYearlyPattern), "RelativeYearly")]
    public abstract class Recurrence
    {
        internal Recurrence()
        {
        }

        internal Recurrence(DateTime startDate)
        {
            StartDate = startDate;
        }

        public DateTime StartDate { get; set; }

        /// <summary>Set, it ends the series on that date; NumberOfOccurrences is then cleared.</summary>
        public DateTime? EndDate
        {
            get => endDate;
            set
            {
                endDate = value;
                if (value.HasValue) numberOfOccurrences = null;
            }
        }

        /// <summary>Set, it ends the series after that many occurrences; EndDate is then cleared.</summary>
        public int? NumberOfOccurrences
        {
            get => numberOfOccurrences;
            set
            {
                numberOfOccurrences = value;
                if (value.HasValue) endDate = null;
            }
        }

        private DateTime? endDate;
        private int? numberOfOccurrences;

        public void NeverEnds()
        {
            endDate = null;
            numberOfOccurrences = null;
        }

        public abstract class IntervalPattern : Recurrence
        {
            internal IntervalPattern()
            {
            }

            internal IntervalPattern(DateTime startDate, int interval) : base(startDate)
            {
                Interval = interval;
            }

            public int Interval { get; set; } = 1;
        }

        public sealed class DailyPattern : IntervalPattern
        {
            public DailyPattern()
            {
            }

            public DailyPattern(DateTime startDate, int interval) : base(startDate, interval)
            {
            }
        }

        public sealed class WeeklyPattern : IntervalPattern
        {
            public WeeklyPattern()
            {
            }

            public WeeklyPattern(DateTime startDate, int interval, params DayOfTheWeek[] daysOfTheWeek) : base(startDate, interval)
            {
                DaysOfTheWeek.AddRange(daysOfTheWeek);
            }

            public List<DayOfTheWeek> DaysOfTheWeek { get; set; } = new List<DayOfTheWeek>();

            public System.DayOfWeek FirstDayOfWeek { get; set; }
        }

        public sealed class MonthlyPattern : IntervalPattern
        {
            public MonthlyPattern()
            {
            }

            public MonthlyPattern(DateTime startDate, int interval, int dayOfMonth) : base(startDate, interval)
            {
                DayOfMonth = dayOfMonth;
            }

            public int DayOfMonth { get; set; }
        }

        public sealed class RelativeMonthlyPattern : IntervalPattern
        {
            public RelativeMonthlyPattern()
            {
            }

            public RelativeMonthlyPattern(DateTime startDate, int interval, DayOfTheWeek dayOfTheWeek, DayOfTheWeekIndex dayOfTheWeekIndex) : base(startDate, interval)
            {
                DayOfTheWeek = dayOfTheWeek;
                DayOfTheWeekIndex = dayOfTheWeekIndex;
            }

            public DayOfTheWeek DayOfTheWeek { get; set; }

            public DayOfTheWeekIndex DayOfTheWeekIndex { get; set; }
        }

        public sealed class YearlyPattern : Recurrence
        {
            public YearlyPattern()
            {
            }

            public YearlyPattern(DateTime startDate, Month month, int dayOfMonth) : base(startDate)
            {
                Month = month;
                DayOfMonth = dayOfMonth;
            }

            public Month Month { get; set; }

            public int DayOfMonth { get; set; }
        }

        public sealed class RelativeYearlyPattern : Recurrence
        {
            public RelativeYearlyPattern()
            {
            }

            public RelativeYearlyPattern(DateTime startDate, Month month, DayOfTheWeek dayOfTheWeek, DayOfTheWeekIndex dayOfTheWeekIndex) : base(startDate)
            {
                Month = month;
                DayOfTheWeek = dayOfTheWeek;
                DayOfTheWeekIndex = dayOfTheWeekIndex;
            }

            public Month Month { get; set; }

            public DayOfTheWeek DayOfTheWeek { get; set; }

            public DayOfTheWeekIndex DayOfTheWeekIndex { get; set; }
        }
    }
}
