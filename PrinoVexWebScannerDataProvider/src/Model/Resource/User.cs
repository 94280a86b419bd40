/*
 * Resource-side user record in the "User" table, with a source email id, an internal id, a scan
 * status and a SourceFiles holder. SourceFiles wraps a list of long values.
 */
using PrinoVex.Web.DataProvider.Model;

using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Web.ScannerDataProvider.Model.Resource
{
    [Table("User")]
    public class User : BaseEntity
    {
        private string _sourceEmailID;
        private string _userInternalID;
        private ExecutionStatus _scanStatus;
        /// <summary>
        /// SourceFiles is an object, not a scalar, and it stays null until it is assigned.
        /// </summary>
        private SourceFiles _sourceFiles;

        public string SourceEmailID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _sourceEmailID;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _sourceEmailID = value;
            }
        }

        public string UserInternalID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _userInternalID;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _userInternalID = value;
            }
        }

        public ExecutionStatus ScanStatus
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _scanStatus;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _scanStatus = value;
            }
        }

        public SourceFiles SourceFiles
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _sourceFiles;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _sourceFiles = value;
            }
        }
    }

    /// <summary>
    /// A plain holder with no base class and no table attribute.
    /// </summary>
    public class SourceFiles
    {
        /// <summary>
        /// The list starts null, so a caller must assign one before adding ids to Files.
        /// </summary>
        private List<long> _files;

        public List<long> Files
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _files;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _files = value;
            }
        }
    }
}
