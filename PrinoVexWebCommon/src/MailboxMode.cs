namespace PrinoVex.Web.Common
{
    /// <summary>
    /// Which mailbox of a user a provider works on.
    /// </summary>
    public enum MailboxMode
    {
        Normal,
        Primary,
        FullMailbox,
        Archive,
        OnlineArchive,
        OneDrive,
        MAPI,
        OFFICE365
    }
}
