using System;

namespace PrinoVex.Web.Common
{
    /// <summary>
    /// One window of a document read or written in chunks: ChunkIndex counts from 0, StartOffset
    /// and EndOffset are inclusive byte positions, IsEOF marks the last chunk.
    /// </summary>
    public class ChunkData
    {
        public long ChuckSize { get; set; }
        public long FileSize { get; set; }
        public int ChunkIndex { get; set; }
        public long StartOffset { get; set; }
        public long EndOffset { get; set; }
        public bool IsEOF { get; set; }
        public byte[] FileData { get; set; }
        public string FileName { get; set; }
        public string UploadSessionUrl { get; set; }
        public DateTime CreatedOnSource { get; set; }
        public DateTime ModifiedOnSource { get; set; }
        public DateTime AccessedOnSource { get; set; }

        public ChunkData()
        {
        }

        public ChunkData(int ChunkSize, long FileSize)
        {
            this.ChuckSize = ChunkSize;
            this.FileSize = FileSize;
        }
    }
}
