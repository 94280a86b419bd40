/*
 * Pairs a file name with a FileID. The parameterless constructor leaves both of them null.
 */
using System;

namespace FileItems
{
    public class File
    {
        public String m_strFileName;     
        public FileID m_FileID;

        public File()
        {
            m_strFileName = null;       
            m_FileID = null;
        }
        public File(String p_strFileName,  FileID p_FileMagicID )
        {
            this.m_strFileName = p_strFileName;         
            this.m_FileID = p_FileMagicID;
        }
    }
}
