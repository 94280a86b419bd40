namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// Personal storage (PST) to Microsoft 365 (and to its archive). The PST source hands on its
    /// items shaped as a Microsoft 365 mailbox's (mail as an EWS EmailMessage with its MIME,
    /// Graph contacts and events), so they go on as from Microsoft 365.
    /// </summary>
    public class PSTToMicrosoft : MicrosoftToMicrosoft
    {
    }
}
