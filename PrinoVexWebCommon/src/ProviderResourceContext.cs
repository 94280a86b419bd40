using System;
using System.Threading;

namespace PrinoVex.Web.Common
{
    /// <summary>
    /// Settings of one resource's run handed to its providers, and the way a provider tells the
    /// handler how far it got.
    /// </summary>
    public class ProviderResourceContext
    {
        public ResourceName ResourceName { get; set; }
        public MailboxMode MailboxMode { get; set; }
        public ExportMode ExportMode { get; set; }
        public int APIInvokeTimeOut { get; set; }
        public bool IsMigratePermission { get; set; }
        public bool IsRerunFullMigration { get; set; }
        public bool ProcessAllFolders { get; set; }
        public CancellationToken CancellationToken { get; set; }

        public event EventHandler<ProviderProgressEventData> OnProviderProgress;

        public void RaiseOnProviderProgressEvent(object Sender, ProviderProgressEventData ProgressEventData)
        {
            OnProviderProgress?.Invoke(Sender, ProgressEventData);
        }
    }

    public class ProviderProgressEventData
    {
        public ProviderWorloadType WorkLoadType { get; private set; }
        public string UserEmailID { get; private set; }
        public ProviderEvent EventName { get; private set; }
        public object EventData { get; private set; }

        public ProviderProgressEventData(ProviderWorloadType WorkLoadType, string UserEmailID, ProviderEvent EventName, object EventData = null)
        {
            this.WorkLoadType = WorkLoadType;
            this.UserEmailID = UserEmailID;
            this.EventName = EventName;
            this.EventData = EventData;
        }
    }
}
