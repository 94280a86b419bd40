/*
 * Common item that also records where a messenger record sits in its source database: table,
 * columns, start, payload-end and end offsets, page number and page count. It also holds record
 * type, deleted-record info and custom properties. Conversation type starts as CHAT.
 */
using System;
using System.Collections;
using FileItems;

namespace PrinoVex.Forensic.IndexerItems
{
    public class MessengerRecordBase : CommonBaseItem
    {
        public ConversationType ConversationMSGType { get; set; }
        public RecordID m_objRecordID { get; set; }
        public string m_strTableName { get; set; }
        public Column[] m_ColumnList { get; set; }
        public UInt64 m_iRecordStartOffset { get; set; }
        public UInt64 m_iRecordPayloadEndIndex { get; set; }
        public UInt64 m_iRecordEndOffset { get; set; }
        public RECORD_TYPE m_RecordType { get; set; }
        public Hashtable m_ObjCustomProperties { get; set; }
        public DeletedRecordInfo m_objDeletedRecordInfo { get; set; }
        public int m_iPageNo { get; set; }
        public int m_NoOFPages { get; set; }
        public DatabaseRecordTypes m_objDatabaseRecordTypes { get; set; }

        /// <summary>
        /// An alias for the inherited MD5, so writing either one changes both.
        /// </summary>
        public string MessengerMD5 { get => MD5; set => MD5=value; }

        public MessengerRecordBase()
        {
            // SmsItem reaches this constructor through base(), so it also starts as CHAT.
            this.ConversationMSGType = ConversationType.CHAT;
        }
    }
}
