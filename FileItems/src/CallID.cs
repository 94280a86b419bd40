/*
 * Identifies one call inside a conversation and converts it to and from a single underscore-joined
 * string. GetUniqueId writes the app ID, the conversation ID, the numeric conversation type and
 * the call ID. GetIdObject splits such a string back into a CallID whose type is always CALL.
 */
using System;
using System.Linq;
using System.Text;


namespace FileItems
{
    [Serializable()]
    public class CallID
    {
        public String m_strCallID;
        public ConversationID m_objConvID;
        public ConversationType m_MessengerType;
        public CallID(String p_strCallID, ConversationID p_objConvID)
        {
            this.m_strCallID = p_strCallID;
            this.m_objConvID = p_objConvID;
            this.m_MessengerType = ConversationType.CALL;
        }
        public CallID(CallID p_objCallID)
        {
            // A new ConversationID is built from the source's strings, so the copy does not share
            // the conversation object with the original.
            this.m_objConvID = new ConversationID(p_objCallID.m_objConvID);
            this.m_strCallID = p_objCallID.m_strCallID;
            this.m_MessengerType = ConversationType.CALL;
        }
        /// <summary>
        /// The parts arrive in the order GetUniqueId writes them. ReaderId becomes the app ID, and
        /// pType is ignored because the type is fixed to CALL.
        /// </summary>
        public CallID(String ReaderId, string ConversationId, string pType, string ItemId)
        {
            this.m_objConvID = new ConversationID((ConversationId), (ReaderId));
            this.m_strCallID = ItemId;
            this.m_MessengerType = ConversationType.CALL;
        }
        /// <summary>
        /// Example: app "a", conversation "7" and call "12" give "a_7_N_12", where N is the integer
        /// value of ConversationType.CALL.
        /// </summary>
        public string GetUniqueId()
        {
            StringBuilder objBuilder = new StringBuilder(this.m_objConvID.m_strAppID);
            objBuilder.Append("_");
            objBuilder.Append(this.m_objConvID.m_strConvID);
            objBuilder.Append("_");
            objBuilder.Append(((int)this.m_MessengerType));
            objBuilder.Append("_");
            objBuilder.Append(this.m_strCallID);

            return objBuilder.ToString();
        }
        /// <summary>
        /// Returns null when the string has no underscore or does not split into exactly four
        /// parts. Any app, conversation or call ID that itself contains an underscore therefore
        /// cannot be parsed back. A null argument throws at Contains.
        /// </summary>
        public static CallID GetIdObject(String CompleteId)
        {
            CallID objCallID = null;
            char spliter = '_';
            String strSpliter = String.Empty;

            if (CompleteId.Contains(spliter.ToString()))
            {
                String[] arrStrings = CompleteId.Split(spliter);

                if (arrStrings.Length == 4)
                {
                    objCallID = new CallID(arrStrings[0], arrStrings[1], arrStrings[2], arrStrings[3]);
                }
            }

            return objCallID;
        }

    }
}
