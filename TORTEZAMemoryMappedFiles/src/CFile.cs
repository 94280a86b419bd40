using System;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace TORTEZA.MemoryMappedFiles
{
    /// <summary>
    /// Reads a large file (an MBOX archive) at any offset through a read-only memory map, so a
    /// scanner can step through it in windows without loading it whole. Other processes may keep
    /// reading and writing the file while it is open.
    /// </summary>
    public class CFile : IDisposable
    {
        private readonly string m_strFilePath;
        private MemoryMappedFile m_objMap;
        private MemoryMappedViewAccessor m_objView;
        private long m_lFileSize;

        public CFile(string p_strFilePath)
        {
            m_strFilePath = p_strFilePath;
        }

        /// <summary>
        /// Maps the file. Returns false when it cannot be opened (missing, locked, no rights).
        /// An empty file opens, and every read of it gives no data.
        /// </summary>
        public bool OpenFile()
        {
            Close();
            try
            {
                FileStream objStream = new FileStream(m_strFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                m_lFileSize = objStream.Length;
                if (m_lFileSize == 0)
                {
                    objStream.Dispose();
                    return true;
                }
                m_objMap = MemoryMappedFile.CreateFromFile(objStream, null, 0, MemoryMappedFileAccess.Read, HandleInheritability.None, false);
                m_objView = m_objMap.CreateViewAccessor(0, m_lFileSize, MemoryMappedFileAccess.Read);
                return true;
            }
            catch (Exception)
            {
                Close();
                return false;
            }
        }

        /// <summary>
        /// Reads up to p_iLength bytes from p_ulOffset. Near the end of the file the data is
        /// shorter: it stops at the last byte. Returns false, with an empty array, when the file
        /// is not open or the offset is at or past its end.
        /// </summary>
        public bool ReadData(out byte[] p_arrData, ulong p_ulOffset, int p_iLength)
        {
            return ReadData(out p_arrData, p_ulOffset, (uint)Math.Max(p_iLength, 0));
        }

        public bool ReadData(out byte[] p_arrData, ulong p_ulOffset, uint p_uiLength)
        {
            p_arrData = Array.Empty<byte>();
            if (m_objView == null || p_ulOffset >= (ulong)m_lFileSize)
                return false;

            long lCount = Math.Min((long)p_uiLength, m_lFileSize - (long)p_ulOffset);
            p_arrData = new byte[lCount];
            m_objView.ReadArray((long)p_ulOffset, p_arrData, 0, (int)lCount);
            return lCount > 0;
        }

        private void Close()
        {
            m_objView?.Dispose();
            m_objView = null;
            m_objMap?.Dispose();
            m_objMap = null;
            m_lFileSize = 0;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
