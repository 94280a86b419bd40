using System;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    /// <summary>
    /// Counters of one workload of a resource or a resource job, kept inside its Summary JSON
    /// (the summary views read ReadCount, ProcessedCount, FailedCount and TotalItemsProcessedSize
    /// from there by name).
    /// </summary>
    public class WorkLoadSummary
    {
        public WorkLoadType WorkLoadType { get; set; }
        public long ReadCount { get; set; }
        public long ProcessedCount { get; set; }
        public long FailedCount { get; set; }
        public long TotalItemsProcessedSize { get; set; }
        public ExecutionStatus Status { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public DateTime ProcessStartedOn { get; set; }
        public DateTime ProcessCompletedOn { get; set; }
    }
}
