namespace PrinoVex.Web.Common
{
    /// <summary>
    /// What a ScheduleEvent asks the task scheduler to do.
    /// </summary>
    public enum ScheduleEventId
    {
        RunSchedule,
        RefreshWorkTask,
        StopSchedule
    }
}
