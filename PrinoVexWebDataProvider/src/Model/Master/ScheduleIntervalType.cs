/*
 * How often a schedule repeats. Implicit values run 0 (Daily) to 2 (Custom).
 */
namespace PrinoVex.Web.DataProvider.Model.Master
{
    public enum ScheduleIntervalType
    {
        Daily,
        Weekly,
        Custom
    }
}
