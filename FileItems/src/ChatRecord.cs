/*
 * Holds one chat message read from a messenger store: its kind, identifier, participants, text,
 * sender, time, file paths, attachments and video-message link and code. It also keeps privileged
 * and bookmark flags, a tag list and a hash string. Every property passes straight through to its
 * backing field. The constructor gives text fields empty strings, while the chat ID, attachments
 * and tag list stay null until assigned.
 */
using System;
using System.Collections.Generic;

namespace FileItems
{
    [Serializable()]
    public class ChatRecord : MessangerRecord
    {
        /// <summary>
        /// The values are not contiguous. FilePost 2 and FileRecieved 1 match
        /// Attachment.AttachmentType, so a message kind and an attachment kind can be compared by
        /// number.
        /// </summary>
        public enum ChatMessageType
        {
            FriendRequest = 50,
            RequestAccepted = 51,
            TextMessage = 61,
            FileTransfer = 7,
            FilePost = 2,
            FileRecieved = 1,
        }

        private ChatMessageType mMessageType;
        /// <summary>
        /// This plain integer is separate from the ConversationID inside mChatID, and nothing here
        /// keeps the two in step.
        /// </summary>
        private int miConvID;
        private ChatID mChatID;
        private String mParticipants;
        private String mMessage;
        private String mFileTransferPath;
        private String mFileStoragePath;
        private String mSender;
        /// <summary>
        /// This array is null rather than empty for a message without attachments, so callers need
        /// a null check before iterating.
        /// </summary>
        private Attachment[] mAttachmentInfo;
        private DateTime mChatTime;
        private bool mIsMarkAsPrivilage = false;
        /// <summary>
        /// The constructor never sets this list, so m_TagList is null until a caller assigns one.
        /// </summary>
        private List<string> _TagList;

        /// <summary>
        /// These two fields are public, and their values can also be reached through VideoMsgURL
        /// and VideoMsgCode. Writing either the field or the property changes the same value.
        /// </summary>
        public string _videoMsgURL = string.Empty;
        public string _videoMsgCode = string.Empty;
        private bool Isbookmark = false;
        private string hashId = string.Empty;
        public ChatMessageType MessageType
        {
            get { return mMessageType; }
            set { mMessageType = value; }
        }

        public int iConvID
        {
            get { return miConvID; }
            set { miConvID = value; }
        }

        public ChatID ChatID
        {
            get { return mChatID; }
            set { mChatID = value; }
        }

        public String Participants
        {
            get { return mParticipants; }
            set { mParticipants = value; }
        }

        public String Message
        {
            get { return mMessage; }
            set { mMessage = value; }
        }

        public String FileTransferPath
        {
            get { return mFileTransferPath; }
            set { mFileTransferPath = value; }
        }

        public String FileStoragePath
        {
            get { return mFileStoragePath; }
            set { mFileStoragePath = value; }
        }

        public String Sender
        {
            get { return mSender; }
            set { mSender = value; }
        }

        public Attachment[] AttachmentInfo
        {
            get { return mAttachmentInfo; }
            set { mAttachmentInfo = value; }
        }

        public DateTime ChatTime
        {
            get { return mChatTime; }
            set { mChatTime = value; }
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

        public string VideoMsgURL
        {
            get { return _videoMsgURL; }
            set { _videoMsgURL = value; }
        }

        public string VideoMsgCode
        {
            get { return _videoMsgCode; }
            set { _videoMsgCode = value; }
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
        public ChatRecord()
        {
            // A new record defaults to an ordinary text message, with DateTime.MinValue as the
            // marker for an unset time.
            this.mMessageType = ChatMessageType.TextMessage;
            this.miConvID = 0;
            this.mChatID = null;
            this.mParticipants = String.Empty;
            this.mMessage = String.Empty;
            this.mFileTransferPath = String.Empty;
            this.mFileStoragePath = String.Empty;
            this.mSender = String.Empty;
            this.mAttachmentInfo = null;
            this.mChatTime = DateTime.MinValue;
        }
    }
}
