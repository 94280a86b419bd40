/*
 * Describes one table found in a parsed SQLite file. It keeps the primary key column name,
 * parallel lists of column names and data types, the data page numbers, and index entries. It also
 * holds lists of columns needing special decoding (binary, long, date-time, time and image), the
 * table's start and end file offsets, its root page, and whether it came from the database or its
 * journal.
 */
using System;
using System.Collections;

namespace SQLiteReader
{
    [Serializable()]
    public class DatabaseTable : FileItems.Table
    {
        public String PrimaryKey_Clmn_name;
        /// <summary>
        /// These are untyped ArrayLists, so every element is an object and readers must cast to the
        /// type the filling code stored.
        /// </summary>
        public ArrayList ColumnList;
        public ArrayList DataTypeList;
        public ArrayList ClmnAndDatatypeList;
        public ArrayList DataPageNumberList;
        public ArrayList f_objTableIndexArray;
        public ArrayList VarBinaryClmnList;
        public ArrayList LongClmnList;
        public ArrayList DateTimeClmnList;
        public ArrayList TimeClmnList;
        public ArrayList ImageClmnList;
        public UInt64 TableStartOffset;
        public UInt64 TableEndOffset;
        public int RootPageNumber;

        public enum DatabaseTableTypes { SQLITE = 0, SQLITE_JOURNAL };
        public DatabaseTableTypes m_objTableType;

        public DatabaseTable()
        {
            // Each list is first set to null and then replaced by a new empty ArrayList below.
            // After construction, therefore, no list is null, and callers can add to them without
            // checks.
            PrimaryKey_Clmn_name = null;
            this.ColumnList = null;
            this.DataTypeList = null;
            this.ClmnAndDatatypeList = null;
            this.DataPageNumberList = null;
            this.f_objTableIndexArray = null;
            this.VarBinaryClmnList = null;
            this.LongClmnList = null;
            this.DateTimeClmnList = null;
            this.TimeClmnList = null;
            this.ImageClmnList = null;
            this.TableStartOffset = 0;
            this.TableEndOffset = 0;
            // The value -1 marks a root page that is not yet known, since real page numbers are
            // positive.
            this.RootPageNumber = -1;
            // New tables default to the main database rather than the journal, so callers reading
            // a journal must set this field themselves.
            this.m_objTableType = DatabaseTableTypes.SQLITE;
            this.ColumnList = new ArrayList();
            this.DataTypeList = new ArrayList();
            this.DataPageNumberList = new ArrayList();
            this.ClmnAndDatatypeList = new ArrayList();
            this.f_objTableIndexArray = new ArrayList();
            this.VarBinaryClmnList = new ArrayList();
            this.LongClmnList = new ArrayList();
            this.DateTimeClmnList = new ArrayList();
            this.TimeClmnList = new ArrayList();
            this.ImageClmnList = new ArrayList();
        }
    }
}
