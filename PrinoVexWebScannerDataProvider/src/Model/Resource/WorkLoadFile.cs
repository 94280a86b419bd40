/*
 * Record in the WorkLoadFile table that has every FileEntity column plus an end-of-file flag, a
 * size and a chunk index.
 */
using PrinoVex.Web.DataProvider.Model;

using System.Runtime.CompilerServices;

using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Web.ScannerDataProvider.Model.Resource
{
    [Table("WorkLoadFile")]
    public class WorkLoadFile : FileEntity
    {
        /// <summary>
        /// These fields start at false and zero until they are set, so a new row reports chunk 0
        /// and size 0 with IsEOF false.
        /// </summary>
        private bool _isEOF;
        private long _size;
        private int _chunkIndex;

        public bool IsEOF
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _isEOF;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _isEOF = value;
            }
        }

        public long Size
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _size;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _size = value;
            }
        }

        public int ChunkIndex
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _chunkIndex;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _chunkIndex = value;
            }
        }
    }
}
