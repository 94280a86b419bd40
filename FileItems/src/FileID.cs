using System;

namespace FileItems
{
    /// <summary>
    /// Identifies a database file read by a messenger reader. Serializable, since TableID,
    /// TriggerID and ViewID hold one.
    /// </summary>
    [Serializable()]
    public class FileID
    {
        public String m_strFileID;

        public FileID(String p_strFileID)
        {
            m_strFileID = p_strFileID;
        }

        /// <summary>
        /// Copies the identifier string into a new object.
        /// </summary>
        public FileID(FileID p_objFileID)
        {
            m_strFileID = p_objFileID.m_strFileID;
        }
    }
}
