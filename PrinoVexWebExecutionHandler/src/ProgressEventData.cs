using PrinoVex.Web.DataProvider.Model.Master;

namespace PrinoVex.Web.ExecutionHandler
{
    /// <summary>
    /// Progress a handler reports to whoever listens on OnProgressUpdate.
    /// </summary>
    public delegate void ProgressUpdate(ProgressEventData EventData);

    public enum ProgressEventName
    {
        ProjectJob_Started,
        ProjectJob_Completed,
        Resource_ActivationFailed,
        ResourceJob_Started,
        ResourceJob_StatusChanged,
        ResourceJob_Completed,
        ResourceJob_CompletedWithError,
        Emails_Migrated,
        DriveFiles_Migrated,
        Contacts_Migrated,
        Calendars_Migrated,
        Categories_Migrated,
        Tasks_Migrated,
        GroupMembers_Migrated,
        TeamMembers_Migrated,
        TeamChannels_Migrated,
        TeamChannelMessage_Migrated,
        SiteDocumentLibrary_Migrated,
        SiteGenericList_Migrated
    }

    /// <summary>
    /// One progress event: the project job's ID for project job events, the resource otherwise.
    /// </summary>
    public class ProgressEventData
    {
        public ProgressEventName EventName { get; set; }
        public string ProjectID { get; set; }
        public Resource Resource { get; set; }
    }
}
