using System;

namespace FileItems
{
    /// <summary>
    /// Base of every record recovered from a messenger database (call, chat, contact,
    /// conversation): the record it was read from. Null until a reader sets it.
    /// </summary>
    [Serializable()]
    public class MessangerRecord
    {
        public RecordID m_objRecordID;
    }
}
