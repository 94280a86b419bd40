/*
 * Identifies a contact by a string ID together with the AppID it belongs to, plus a conversation
 * type field.
 */
using System;

namespace FileItems
{
    [Serializable()]
    public class ContactID
    {
        public String m_strContactID;
        public AppID m_objAppID;
        public ConversationType m_MessengerType;

        public ContactID(String p_strContactID, AppID p_objAppID)
        {
            this.m_strContactID = p_strContactID;
            this.m_objAppID = p_objAppID;
        }
        /// <summary>
        /// The AppID reference is shared, not duplicated, so changing it through either copy
        /// affects both. m_MessengerType is not copied and keeps its default value.
        /// </summary>
        public ContactID(ContactID p_objContactID)
        {
            this.m_objAppID = p_objContactID.m_objAppID;
            this.m_strContactID = p_objContactID.m_strContactID;
        }
    }
}
