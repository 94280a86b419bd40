using System.Diagnostics.CodeAnalysis;

namespace PrinoVex.Web.DataProvider.Model
{
    /// <summary>
    /// There is no zero member, so an unset field (0) has no name, and Pending starts at 2.
    /// </summary>
    [System.Flags]
    public enum ExecutionStatus
    {
        Pending = 1 << 1,
        Initiated = 1 << 2,
        Inprogress = 1 << 3,
        Paused = 1 << 4,
        Completed = 1 << 5,
        CompletedWithError = 1 << 6,
        Error = 1 << 7,
        Stopped = 1 << 8,
        // An item written again over its earlier copy; counted with Completed.
        Updated = 1 << 9
    }
}
