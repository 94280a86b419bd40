namespace PrinoVex.Web.ExecutionHandler
{
    /// <summary>
    /// How a workload is split into jobs (ModuleWorkLoadOptions.SplitType): not at all, by item
    /// count, by folder, or by date windows of SplitByDays.
    /// </summary>
    public enum JobSplitType
    {
        None,
        Count,
        ByFolder,
        ByDuration
    }
}
