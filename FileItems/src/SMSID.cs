using System;

namespace FileItems
{
    /// <summary>
    /// Identifier of one SMS, tied to the conversation and app it belongs to, as CallID and
    /// ChatID are for calls and chats.
    /// </summary>
    [Serializable()]
    public class SMSID
    {
        public String m_strSMSID;
        public ConversationID m_objConvID;
    }
}
