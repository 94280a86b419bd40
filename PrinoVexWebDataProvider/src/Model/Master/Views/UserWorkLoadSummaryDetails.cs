namespace PrinoVex.Web.DataProvider.Model.Master.Views
{
    /// <summary>
    /// One row of the UserWorkLoadSummaryDetails view of the Users database: a user's counters
    /// summed per workload, the columns named as BaseDataProvider.PrepareSummaryView names them.
    /// </summary>
    public class UserWorkLoadSummaryDetails
    {
        public string UserEmailID { get; set; }
        public long EmailReadCount { get; set; }
        public long EmailProcessedCount { get; set; }
        public long EmailFailedCount { get; set; }
        public long EmailProcessedSize { get; set; }
        public long DocumentReadCount { get; set; }
        public long DocumentProcessedCount { get; set; }
        public long DocumentFailedCount { get; set; }
        public long DocumentProcessedSize { get; set; }
        public long CalendarReadCount { get; set; }
        public long CalendarProcessedCount { get; set; }
        public long CalendarFailedCount { get; set; }
        public long CalendarProcessedSize { get; set; }
        public long ContactReadCount { get; set; }
        public long ContactProcessedCount { get; set; }
        public long ContactFailedCount { get; set; }
        public long ContactProcessedSize { get; set; }
        public long CategoryReadCount { get; set; }
        public long CategoryProcessedCount { get; set; }
        public long CategoryFailedCount { get; set; }
        public long CategoryProcessedSize { get; set; }
        public long TaskReadCount { get; set; }
        public long TaskProcessedCount { get; set; }
        public long TaskFailedCount { get; set; }
        public long TaskProcessedSize { get; set; }
    }
}
