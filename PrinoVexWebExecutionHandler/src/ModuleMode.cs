namespace PrinoVex.Web.ExecutionHandler
{
    /// <summary>
    /// How a module reaches the mailbox on its side: through the server, a mailbox-based copy, or
    /// the archive (HandlerHelper.GetMode maps Normal and Archive to MailboxMode).
    /// </summary>
    public enum ModuleMode
    {
        Normal,
        Server,
        Mailboxbase,
        Archive
    }
}
