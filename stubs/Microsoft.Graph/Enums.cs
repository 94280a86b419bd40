// Stand-in for the Microsoft Graph v4 model (the package's client core cannot be had here):
// the enumerations the code uses, with the members it names.
namespace Microsoft.Graph
{
    public enum AttendeeType { Required, Optional, Resource }

    public enum BodyType { Text, Html }

    public enum DayOfWeek { Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday }

    public enum FollowupFlagStatus { Complete, Flagged }

    public enum FreeBusyStatus { Free, Tentative, Busy, Oof, WorkingElsewhere }

    public enum Importance { Low, Normal, High }

    public enum RecurrencePatternType { Daily, Weekly, AbsoluteMonthly, RelativeMonthly, AbsoluteYearly, RelativeYearly }

    public enum RecurrenceRangeType { EndDate, NoEnd, Numbered }

    public enum ResponseType { None, Accepted, TentativelyAccepted, Declined, NotResponded }

    public enum Sensitivity { Normal, Personal, Private, Confidential }

    public enum WeekIndex { First, Second, Third, Fourth, Last }
}
