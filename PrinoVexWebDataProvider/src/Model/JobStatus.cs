using System.Diagnostics.CodeAnalysis;

namespace PrinoVex.Web.DataProvider.Model
{
    /// <summary>
    /// The values are sequential rather than bits, so Running|Terminated equals Completed (3);
    /// compare with == instead.
    /// </summary>
    [System.Flags]
    public enum JobStatus
    {
        Pending = 0,
        
        Running = 1,

        Terminated = 2,

        Completed = 3,

        Failed = 4,

        // Named as the execution service and handler name them; no member above means these.
        JobAwaitingCompletion = 5
    }
}
