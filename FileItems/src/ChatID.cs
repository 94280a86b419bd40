/*
 * Identifies one chat message inside a conversation and converts it to and from a single
 * underscore-joined string. GetUniqueId writes the app ID, the conversation ID, the numeric
 * conversation type and the message ID. GetIdObject splits such a string back into a ChatID whose
 * type is always CHAT.
 */
using System;
using System.Linq;
using System.Text;

namespace FileItems
{
    [Serializable()]
    public class ChatID
    {
        public String m_strChatID;
        public ConversationID m_objConvID;
        public ConversationType m_MessengerType;
        public ChatID(String p_strChatID, ConversationID p_objConvID)
        {
            this.m_strChatID = p_strChatID;
            this.m_objConvID = p_objConvID;
            this.m_MessengerType = ConversationType.CHAT;
        }
        public ChatID(ChatID p_objChatID)
        {
            // A new ConversationID is built from the source's strings, so the copy and the
            // original do not share the conversation object.
            this.m_objConvID = new ConversationID(p_objChatID.m_objConvID);
            this.m_strChatID = p_objChatID.m_strChatID;
            this.m_MessengerType = ConversationType.CHAT;
        }
        /// <summary>
        /// The parts arrive in the order GetUniqueId writes them. ReaderId becomes the app ID, and
        /// pType is ignored because the type is fixed to CHAT.
        /// </summary>
        public ChatID(String ReaderId, string ConversationId, string pType, string ItemId)
        {
            this.m_objConvID = new ConversationID((ConversationId), (ReaderId));
            this.m_strChatID = ItemId;
            this.m_MessengerType = ConversationType.CHAT;
        }
        /// <summary>
        /// Example: app "a", conversation "7" and message "40" give "a_7_N_40", where N is the
        /// integer value of ConversationType.CHAT.
        /// </summary>
        public string GetUniqueId()
        {
            StringBuilder objBuilder = new StringBuilder(this.m_objConvID.m_strAppID);
            objBuilder.Append("_");
            objBuilder.Append(this.m_objConvID.m_strConvID);
            objBuilder.Append("_");
            objBuilder.Append(((int)this.m_MessengerType));
            objBuilder.Append("_");
            objBuilder.Append(this.m_strChatID);

            return objBuilder.ToString();
        }
        /// <summary>
        /// Returns null unless the string contains an underscore and splits into exactly four
        /// parts. An ID part holding its own underscore therefore breaks the round trip. A null
        /// argument throws at Contains.
        /// </summary>
        public static ChatID GetIdObject(String CompleteId)
        {
            ChatID objChatID = null;
            char spliter = '_';
            String strSpliter = String.Empty;

            if (CompleteId.Contains(spliter.ToString()))
            {
                String[] arrStrings = CompleteId.Split(spliter);

                if (arrStrings.Length == 4)
                {
                    objChatID = new ChatID(arrStrings[0], arrStrings[1], arrStrings[2], arrStrings[3]);
                }
            }

            return objChatID;
        }

    }
}
