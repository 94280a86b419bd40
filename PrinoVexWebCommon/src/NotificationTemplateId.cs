namespace PrinoVex.Web.Common
{
    /// <summary>
    /// Template of a notification mail; stored by name in the master database.
    /// </summary>
    public enum NotificationTemplateId
    {
        StartEvent,
        OnStartEvent,
        EvenBeforeMigrationId
    }
}
