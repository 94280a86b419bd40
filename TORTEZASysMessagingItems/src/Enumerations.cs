namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// Kind of message-store item. IPM_APPOINTMENT is the same value as Appointment.
    /// </summary>
    public enum IPMClassType
    {
        eMessage = 0,
        Appointment = 1,
        IPM_APPOINTMENT = Appointment
    }

    /// <summary>
    /// Importance of a mail, stored in Mail.Importance as its number: 0 low, 1 normal, 2 high.
    /// </summary>
    public enum ImportanceType
    {
        LOW = 0,
        NORMAL = 1,
        HIGH = 2
    }

    /// <summary>
    /// How a recurrence repeats. The readers of different sources name the same four patterns
    /// differently, so each pattern has three names for one value; the lower-case name comes
    /// first and is the one ToString gives.
    /// </summary>
    public enum RecType
    {
        daily = 1,
        weekly = 2,
        monthly = 3,
        yearly = 4,
        Daily = daily,
        Weekly = weekly,
        Monthly = monthly,
        Yearly = yearly,
        RecurrencePattern_Daily = daily,
        RecurrencePattern_Weekly = weekly,
        RecurrencePattern_Monthly = monthly,
        RecurrencePattern_Yearly = yearly
    }

    /// <summary>
    /// Form of a monthly or yearly recurrence: on a day number (the first group of names) or on
    /// the Nth weekday (the second group). The names of one group are one value.
    /// </summary>
    public enum RecSubType
    {
        DayOfMonth = 1,
        MonthlyByDay = DayOfMonth,
        MONTHLY_DAY = DayOfMonth,
        YEARLY_DAY = DayOfMonth,
        Date = DayOfMonth,
        WeekDay = 2,
        MonthlyByMonth = WeekDay,
        MONTHLY_WEEK = WeekDay,
        YEARLY_WEEK = WeekDay
    }

    /// <summary>
    /// A day of the week, or Day for any day; daily is the same value as Day.
    /// </summary>
    public enum WeekDays
    {
        Sunday = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 3,
        Thursday = 4,
        Friday = 5,
        Saturday = 6,
        Day = 7,
        daily = Day
    }

    /// <summary>
    /// Which week of the month; numbered as the readers count it, 1 for the first.
    /// </summary>
    public enum Weeks
    {
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Last = 5
    }

    /// <summary>
    /// Month of the year, numbered 1 to 12 as DateTime.Month.
    /// </summary>
    public enum Months
    {
        January = 1,
        February,
        March,
        April,
        May,
        June,
        July,
        August,
        September,
        October,
        November,
        December
    }
}
