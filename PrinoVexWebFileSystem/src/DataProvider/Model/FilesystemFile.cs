/*
 * Extends the shared file record with a size, a chunk index and an end-of-file flag, mapped to the
 * File table. Each property stores its value unchecked.
 */
using System.ComponentModel.DataAnnotations.Schema;
namespace PrinoVex.Web.FileSystem.DataProvider.Model
{
    /// <summary>
    /// Maintains file information
    /// </summary>
    [Table("File")]
    public class FilesystemFile : FileEntity
    {
        bool _IsEOF;
        public bool IsEOF { get { return this._IsEOF; } set { this._IsEOF = value; } }

        long _Size;
        public long Size { get { return this._Size; } set { this._Size = value; } }


        int _ChunkIndex;
        public int ChunkIndex { get { return this._ChunkIndex; } set { this._ChunkIndex = value; } }
    }
}
