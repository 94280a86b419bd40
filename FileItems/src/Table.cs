using System;

namespace FileItems
{
    /// <summary>
    /// A table of a database file, by name, identifier and schema, like Trigger and View.
    /// Serializable, since DatabaseTable derives from it.
    /// </summary>
    [Serializable()]
    public class Table
    {
        public string m_strTableName;
        public TableID m_ObjTableID;
        public string m_strTableSchema;

        public Table()
        {
            m_strTableSchema = null;
            m_strTableName = null;
            m_ObjTableID = null;
        }


        public Table(string p_strTableName, TableID p_ObjTableID, string p_strTableSchema)
        {
            m_strTableName = p_strTableName;
            m_ObjTableID = p_ObjTableID;
            m_strTableSchema = p_strTableSchema;
        }
    }
}
