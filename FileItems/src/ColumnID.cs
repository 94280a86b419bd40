/*
 * Identifies a column by a string ID together with the RecordID of the record it belongs to.
 */
using System;

namespace FileItems
{
    [Serializable()]
    public class ColumnID
    {
        public RecordID m_objRecordID;

        public String m_strColumnID;

        public ColumnID(String p_strColumnID, RecordID p_objRecordID)
        {
            this.m_strColumnID = p_strColumnID;
            this.m_objRecordID = p_objRecordID;
        }
        public ColumnID(ColumnID p_objColumnID)
        {
            // Builds a new RecordID from the source's, so the copy does not share the record
            // identifier object with the original.
            this.m_objRecordID = new RecordID(p_objColumnID.m_objRecordID);
            this.m_strColumnID = p_objColumnID.m_strColumnID;
        }
    }
}
