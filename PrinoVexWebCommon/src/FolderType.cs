namespace PrinoVex.Web.Common
{
    /// <summary>
    /// Kind of a FolderItem; several spellings of one kind are all in use by the providers and converters.
    /// </summary>
    public enum FolderType
    {
        UNKNOWN,
        Folder,
        SubFolder,
        Mailbox,
        Email,
        EmailFolder,
        Mail,
        MAIL,
        MailFolder,
        E_MAIL,
        Calendar,
        CALENDAR,
        CalendarEvents,
        CalendarForm,
        Event,
        Events,
        WELLKNOWNFOLDER_CALENDAR,
        USERFOLDER_CALENDAR,
        Contact,
        Contacts,
        CONTACT,
        Task,
        Tasks,
        Document,
        DOCUMENT,
        Drive,
        DriveFolder,
        DRIVE_ITEM,
        OneDrive,
        OneDriveFolder,
        Files,
        FileSystem,
        Local,
        Exchange,
        User,
        Users,
        CustomLabel,
        Label,
        SpecialFolder,
        System,
        Mixed,
        Container,
        ReadOnly,
        ReadWrite,
        OFFICE365_ROLE_GROUP
    }
}
