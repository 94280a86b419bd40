/*
 * Kinds of scheduled job, and whether a schedule belongs to the system or a user.
 */
namespace PrinoVex.Web.DataProvider.Model
{
    public enum ScheduleJobType
    {
        CleanupTemporaryFiles,
        RerunCrashedJobs,
        ScheduleExecution
    }

    public enum ScheduleType
    {
        System,
        UserDefined
    }
}
