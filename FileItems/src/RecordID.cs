using System;

namespace FileItems
{
    /// <summary>
    /// Identifies a record inside a particular table.
    /// </summary>
    [Serializable()]
    public class RecordID
    {
        public TableID m_objTableID;

        public String m_strRecordID;

        public RecordID(String p_strRecordID, TableID p_objTableID)
        {
            this.m_strRecordID = p_strRecordID;
            this.m_objTableID = p_objTableID;
        }

        /// <summary>
        /// Builds a new TableID from the source's table instead of sharing it.
        /// </summary>
        public RecordID(RecordID p_objRecordID)
        {
            this.m_objTableID = new TableID(p_objRecordID.m_objTableID);
            this.m_strRecordID = p_objRecordID.m_strRecordID;
        }
    }
}
