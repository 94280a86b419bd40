/*
 * Describes one column of a parsed database record: its identifier, constraints, data type,
 * length, value and name. It also holds offsets into the file for the column's start, end and
 * payload. When the data spills over, it keeps an overflow page number and a map of overflow page
 * offset ranges.
 */
using System;
using System.Collections.Generic;


namespace FileItems
{
    [Serializable()]
    public class Column
    {
        public ColumnID m_objColumnID;

        public String m_ColumnConstraints;

        public String m_ColumnDataType;

        public int m_iColumnLength;

        public String m_strColumnValue;

        public String m_strColumnName;

        /// <summary>
        /// These are unsigned 64-bit file offsets, so they cannot hold a negative "unknown" marker.
        /// Neither constructor sets them, so they start at zero.
        /// </summary>
        public UInt64 m_iColumnStartIndex;

        public UInt64 m_iColumnEndIndex;

        public UInt64 m_iColumnPaylodIndex;

        public bool m_bIsOverFlowPage;

        public int m_iOverFlowPageNo;
        /// <summary>
        /// Neither constructor creates this dictionary, so it is null until a caller assigns one.
        /// </summary>
        public Dictionary<int, OverFlowPageDataInfo> m_ListOfOverFlowPageData;

        public Column()
        {
            m_objColumnID = null;
            m_ColumnConstraints = String.Empty;
            m_ColumnDataType = String.Empty;
            m_iColumnLength = 0;

        }
        /// <summary>
        /// Only the identifier, constraints, type and length are set here. Value and name stay
        /// null, unlike the parameterless constructor, which leaves them null as well but gives the
        /// constraint and type strings empty values.
        /// </summary>
        public Column(ColumnID p_objColumnID, String p_ColumnConstraints, String p_ColumnDataType, int p_iColumnLen)
        {
            this.m_objColumnID = p_objColumnID;
            this.m_ColumnConstraints = p_ColumnConstraints;
            this.m_ColumnDataType = p_ColumnDataType;
            this.m_iColumnLength = p_iColumnLen;
        }
    }
    /// <summary>
    /// One overflow page's number and its start and end offsets in the file.
    /// </summary>
    [Serializable()]
    public class OverFlowPageDataInfo
    {
        public int m_iOverFlowPageNo;
        public UInt64 m_iOverFlowPageStartOffset;
        public UInt64 m_iOverFlowPageEndOffset;
    }
}
