/*
 * Enumerations that tag extracted records by kind and state: call and SMS outcomes, call
 * direction, contact role, conversation and folder categories, filters for normal, deleted or
 * secured records, and which SQLite source (main database or journal) a record or reader belongs
 * to.
 */
namespace FileItems
{
    public enum CallStatus
    {
        Accepted = 0,
        Rejected,
        Failed,
        Cancelled_At_Origin,
        Rejected_At_Destination

    }
}
namespace FileItems
{
    public enum CallType
    {
        Incomming = 0,
        Outgoing
    }
}
namespace FileItems
{
    /// <summary>
    /// Values are explicit, and SEARCH_CONTACT is 0 even though it is listed last, so an
    /// uninitialized ContactType field reads as SEARCH_CONTACT.
    /// </summary>
    public enum ContactType
    {
        PARTICIPANT_CONTACT = 1,
        ACCOUNT_HOLDER = 2,
        SEARCH_CONTACT = 0
    }
}
namespace FileItems
{
    [global::System.Serializable]
    public enum ConversationType
    {
        CALL = 0,
        CHAT,
        SMS,
        CONTACT,
        CONVERSATION
    }
}
namespace FileItems
{
    public enum DatabaseRecordTypes
    {
        SQLITE = 0,
        SQLITE_JOURNAL
    }
}
namespace FileItems
{
    /// <summary>
    /// Numbering starts at 1 and skips 2, so default(FolderType), which is 0, matches no named
    /// member.
    /// </summary>
    [global::System.Serializable]
    public enum FolderType
    {
        APPOINTMENT = 1,
        JOURNAL = 3,
        NOTE = 4,
        STICKYNOTE = 5,
        TASK = 6,
        CONTACT = 7,
        CONTACTGROUP = 8,
        OTHERS = 9
    }
}
namespace FileItems
{
    public enum MessengerType
    {
        CALL = 0,
        CHAT,
        SMS,
        CONTACT
    }
}
namespace FileItems
{
    public enum RECORD_TYPE
    {
        ALL=0,
        NORMAL,
        DELETED,
        SECURRED
    }
}
namespace FileItems
{
    public enum ReaderType
    {
        SQLITE = 0,
        SQLITE_JOURNAL
    }
}
namespace FileItems
{
    public enum SMSStatus
    {
        Sent = 0,
        Recieved,
        Failed
    }
}
namespace FileItems
{
    public enum SkypeConversationType
    {
        Individual=1,
        Group=2
    }
}
