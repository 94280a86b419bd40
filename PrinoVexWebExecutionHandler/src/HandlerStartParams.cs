namespace PrinoVex.Web.ExecutionHandler
{
    /// <summary>
    /// What one Start of a handler runs: the project job, and optionally the resources to take
    /// (otherwise those marked for execution) and how to treat items done before.
    /// </summary>
    public class HandlerStartParams
    {
        public long ProjectID { get; set; }
        public long ProjectJobID { get; set; }

        /// <summary>
        /// IDs of the resources to run; null or empty runs the resources marked for execution.
        /// </summary>
        public long[] ResourceIDList { get; set; }

        /// <summary>
        /// Start each workload from its configured start date, not from the last item migrated.
        /// </summary>
        public bool IgnoreStartDateOffSet { get; set; }

        /// <summary>
        /// Run only the items that failed or are still pending, in FailedItemsWorkLoadOrder.
        /// </summary>
        public bool FailedItemsRetry { get; set; }

        /// <summary>
        /// Workloads a failed-items run goes through; the same order as a module's default.
        /// </summary>
        public string[] FailedItemsWorkLoadOrder { get; set; } = new string[] { "Email", "Document", "Contact", "Calendar" };

        /// <summary>
        /// Set by a parent handler for the child resources it runs (channels, site lists).
        /// </summary>
        public bool IsNestedResource { get; set; }
    }
}
