/*
 * Describes one chat message from a messenger source for indexing with NEST: its text, sender,
 * participants, time, message type, tags and an array of MessengerAttachment entries. A read-only
 * ID combines the base record's EvidenceID with the conversation and chat identifiers held in
 * ChatID, and is recomputed from their current values each time it is read. Every other member is
 * an independent auto-property with no validation or derived logic.
 */
using FileItems;
using Nest;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PrinoVex.Forensic.IndexerItems
{
    public class ChatItem : MessengerRecordBase
    {

        /// <summary>
        /// Marked Ignore, so NEST omits it from the indexed document even though it can still be
        /// set and read in code.
        /// </summary>
        [TextAttribute(Ignore = true, Store = true)]
        public string _folderpath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }
        /// <summary>
        /// Example: EvidenceID "E1", conversation "C7" and chat "905" give "E1:C7:905". Because the
        /// getter runs on every read, the key follows any later change to ChatID's fields. Null
        /// parts format as empty text.
        /// </summary>
        [Text(Name = "ID")]
        public override string ID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => string.Format("{0}:{1}:{2}", EvidenceID, ChatID.m_objConvID.m_strConvID, ChatID.m_strChatID);
        }

        public FileItems.ChatID ChatID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Not used by ID, which takes the conversation id from ChatID instead; changing iConvID
        /// leaves ID unchanged.
        /// </summary>
        public int iConvID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Stored separately from VideoMsgURL. Nothing here copies values between the underscore
        /// and non-underscore pairs, so each one must be set on its own.
        /// </summary>
        public string _videoMsgURL
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string _videoMsgCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string VideoMsgCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string VideoMsgURL
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Starts null; callers must assign a list before adding tags to it.
        /// </summary>
        public List<string> m_TagList
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public DateTime ChatTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Null until assigned. Each MessengerAttachment placed here starts with AttachmentFileType
        /// set to FilePost unless the caller changes it.
        /// </summary>
        public MessengerAttachment[] AttachmentInfo
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string FileStoragePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string HashId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string FileTransferPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string Message
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string Participants
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public ChatMessageType MessageType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string Sender
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Leaves every member at its default: reference-type properties null, ChatTime
        /// DateTime.MinValue and MessageType the enum's zero value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ChatItem()
        {
        }
    }
}
