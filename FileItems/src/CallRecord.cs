/*
 * Holds the details of one call read from a messenger store: its identifier, time, recipients,
 * status, direction, duration, conference flag and initiator. It also keeps privileged and
 * bookmark flags, a tag list and a hash string. Every property passes straight through to its
 * private field, with no checks or derived values.
 */
using System;
using System.Collections.Generic;

namespace FileItems
{
    [Serializable()]
    public class CallRecord : MessangerRecord
    {
        /// <summary>
        /// This integer is separate from the ConversationID held inside mCallID, and nothing here
        /// keeps the two in step.
        /// </summary>
        private int mConvID;
        private CallID mCallID;
        private DateTime mDateTime;
        private String mRecieverNames;
        private CallStatus mCallStatus;
        private CallType mCallType;
        private TimeSpan mCallDuration;
        private bool mISConferenceCall;
        private String mCallInitiator;
        private bool mIsMarkAsPrivilage = false;
        /// <summary>
        /// The constructor does not set this list, so m_TagList is null until a caller assigns one.
        /// </summary>
        private List<string> _TagList;
        private bool Isbookmark = false;
        private string hashId = string.Empty;
        public int ConvID
        {
            get { return mConvID; }
            set { mConvID = value; }
        }

        public CallID CallID
        {
            get { return mCallID; }
            set { mCallID = value; }
        }

        public DateTime DateTime
        {
            get { return mDateTime; }
            set { mDateTime = value; }
        }

        public String RecieverNames
        {
            get { return mRecieverNames; }
            set { mRecieverNames = value; }
        }

        public CallStatus CallStatus
        {
            get { return mCallStatus; }
            set { mCallStatus = value; }
        }

        public CallType CallType
        {
            get { return mCallType; }
            set { mCallType = value; }
        }

        public TimeSpan CallDuration
        {
            get { return mCallDuration; }
            set { mCallDuration = value; }
        }

        public bool ISConferenceCall
        {
            get { return mISConferenceCall; }
            set { mISConferenceCall = value; }
        }

        public String CallInitiator
        {
            get { return mCallInitiator; }
            set { mCallInitiator = value; }
        }

        public bool IsMarkAsPrivilage
        {
            get { return mIsMarkAsPrivilage; }
            set { mIsMarkAsPrivilage = value; }
        }

        public List<string> m_TagList
        {
            get { return _TagList; }
            set { _TagList = value; }
        }
        public bool IsBookmark
        {
            get { return Isbookmark; }
            set { Isbookmark = value; }
        }
        public string HashId
        {
            get { return hashId; }
            set { hashId = value; }
        }
        public CallRecord()
        {
            this.mConvID = 0;
            this.mCallID = null;
            // DateTime.MinValue marks a time that was never set.
            this.mDateTime = DateTime.MinValue;
            this.mRecieverNames = String.Empty;
            // Defaults to Accepted and Outgoing, so a record whose source never supplies these
            // values still reads as an accepted outgoing call.
            this.mCallStatus = CallStatus.Accepted;
            this.mCallType = CallType.Outgoing;
            // TimeSpan.MinValue is negative, so an unset duration can be told apart from a real
            // zero-length call.
            this.mCallDuration = TimeSpan.MinValue;
            this.mISConferenceCall = false;
            this.mCallInitiator = String.Empty;
        }
    }
}
