namespace PrinoVex.Web.Common
{
    /// <summary>
    /// Well-known folders a resource setting can select.
    /// </summary>
    public enum WellKnownFolderSupported
    {
        EmailFolder,
        ArchiveEmail,
        LowPriorityEmail
    }
}
