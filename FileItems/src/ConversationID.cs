/*
 * Identifies a conversation by its own ID string paired with the application ID string it belongs
 * to.
 */
using System;

namespace FileItems
{
    [Serializable()]
    public class ConversationID
    {
        public String m_strConvID;
        public String m_strAppID;

        public ConversationID(String p_strConvID, String p_strAppID)
        {
            // These empty assignments are immediately overwritten by the parameters, so a null
            // argument still leaves the field null.
            m_strConvID = String.Empty;
            m_strAppID = String.Empty;
            m_strConvID = p_strConvID;
            m_strAppID = p_strAppID;
        }
        /// <summary>
        /// Copies both strings into a new object, so later reassignment of either field on the copy
        /// leaves the original unchanged.
        /// </summary>
        public ConversationID(ConversationID p_objConversationID)
        {
            this.m_strAppID = String.Empty;
            m_strConvID = String.Empty;
            this.m_strAppID = p_objConversationID.m_strAppID;
            this.m_strConvID = p_objConversationID.m_strConvID;
        }
    }
}
