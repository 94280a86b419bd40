using System;

namespace PrinoVex.Web.DataProvider.Model
{
    /// <summary>
    /// Every member includes the Full bit: Full=1, Delta=3, ReRunFailed=5, RunAllJobs=7, so
    /// HasFlag(Full) is true for all of them.
    /// </summary>
    [Flags]
    public enum ExecutionType
    {
        Full = 1 << 0,
        Delta = ( 1 << 0 )+ (1 << 1),
        ReRunFailed = ( 1 << 0 )+ (1 << 2),
        RunAllJobs = ( 1 << 0 )+ (1 << 1) + (1 << 2),
        // Named as the execution service and handler name them; no member above means these.
        SELECTED_ITEMS_RESTART = (1 << 0) + (1 << 3),
        SELECTED_ITEMS_RUN = (1 << 0) + (1 << 4)
    }
}
