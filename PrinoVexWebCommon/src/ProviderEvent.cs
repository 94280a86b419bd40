namespace PrinoVex.Web.Common
{
    /// <summary>
    /// Progress events a provider raises through ProviderResourceContext.
    /// </summary>
    public enum ProviderEvent
    {
        Started,
        Stopped,
        Paused,
        WorkLoadStart,
        WorkLoadCompleted,
        WorkLoadExportJobStart,
        WorkLoadExportJobCompleted,
        WorkLoadDownloadStart,
        WorkLoadDownloadCompleted,
        CreatingMatter,
        CreatingExport,
        DownloadingFilesFromBucket,
        DownloadingFilesFromBucketCompleted,
        DownloadingCompleted,
        DeletingBucketLocalFiles,
        ScanStart,
        ScanCompleted,
        ScanCompletedWithError,
        Scan_Started,
        Scan_Completed,
        ScanningStarted,
        ScanningComplete
    }
}
