using System;

namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// Identifies a mailbox: its owner's address and the folder an item was read from.
    /// </summary>
    [Serializable]
    public class MailboxID
    {
        public string m_strMailboxID { get; set; }
        public string m_strFolderID { get; set; }

        public MailboxID()
        {
        }

        public MailboxID(string p_strMailboxID, string p_strFolderID)
        {
            m_strMailboxID = p_strMailboxID;
            m_strFolderID = p_strFolderID;
        }
    }

    /// <summary>
    /// Identifies a folder inside a mailbox.
    /// </summary>
    [Serializable]
    public class FolderID
    {
        public string m_strFolderID { get; set; }
        public MailboxID m_objMailboxId { get; set; }
    }

    /// <summary>
    /// Identifies any item inside a folder. The item kinds below add their own id.
    /// </summary>
    [Serializable]
    public class GenericItemID
    {
        public string m_strGenericID { get; set; }
        public FolderID m_objFolderID { get; set; }
    }

    [Serializable]
    public class MailID : GenericItemID
    {
        public string m_strMailID { get; set; }
    }

    [Serializable]
    public class AppointmentID : GenericItemID
    {
        public string strCalendarID { get; set; }
    }

    /// <summary>
    /// Identifies an attachment by its own id and the item it belongs to.
    /// </summary>
    [Serializable]
    public class AttachmentID
    {
        public string m_strAttachmentID { get; set; }
        public GenericItemID m_objItemID { get; set; }
    }
}
