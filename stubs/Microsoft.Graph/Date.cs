// Stand-in for the Microsoft Graph v4 model: a calendar date without a time of day, as the
// recurrence range's start and end dates take it.
namespace Microsoft.Graph
{
    public class Date
    {
        public Date(int year, int month, int day)
        {
            // Checked through DateTime, so 2023-02-30 is refused as it would be by a real date.
            var value = new System.DateTime(year, month, day);
            Year = value.Year;
            Month = value.Month;
            Day = value.Day;
        }

        public int Year { get; }

        public int Month { get; }

        public int Day { get; }

        public override string ToString()
        {
            return new System.DateTime(Year, Month, Day).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
