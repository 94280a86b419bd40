/*
 * Common columns for workload items; both WorkLoadFile and WorkloadFolder derive from it, so every
 * property here appears in each of their tables. It carries a name, creation and modification
 * times, a path, a numeric ParentID, source-side string identifiers, a file path and a
 * WorkLoadType. Every accessor is a plain read or write of its backing field with no checks, so
 * null strings and default values are stored exactly as given.
 */
using PrinoVex.Web.DataProvider.Model;

using System;
using System.Runtime.CompilerServices;

namespace PrinoVex.Web.ScannerDataProvider.Model.Resource
{
    public class FileEntity : BaseEntity
    {
        private string _name;
        /// <summary>
        /// Nothing assigns these times here, so an unset value stays DateTime.MinValue, the default
        /// for the type.
        /// </summary>
        private DateTime _createdOn;
        private DateTime _modifiedOn;
        /// <summary>
        /// Path is the key for GetByPath in both resource repositories, but neither configuration
        /// puts an index on it, so more than one row may hold the same Path.
        /// </summary>
        private string _path;
        /// <summary>
        /// ParentID is a long, while the source-side parent link below is a string; the two are set
        /// independently and nothing here keeps them in step.
        /// </summary>
        private long _parentID;
        /// <summary>
        /// Both WorkLoadFileConfiguration and WorkloadFolderConfiguration put a unique index on
        /// SourceID, so within one table no two rows may share it; GetBySourceID relies on this.
        /// </summary>
        private string _sourceID;
        private string _sourceParentID;
        private string _filePath;
        private WorkLoadType _workLoadType;

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _name;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _name = value;
            }
        }

        public DateTime CreatedOn
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _createdOn;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _createdOn = value;
            }
        }

        public DateTime ModifiedOn
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _modifiedOn;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _modifiedOn = value;
            }
        }

        public string Path
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _path;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _path = value;
            }
        }

        public long ParentID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _parentID;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _parentID = value;
            }
        }

        public string SourceID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _sourceID;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _sourceID = value;
            }
        }

        public string SourceParentID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _sourceParentID;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _sourceParentID = value;
            }
        }

        public string FilePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _filePath;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _filePath = value;
            }
        }

        public WorkLoadType WorkLoadType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _workLoadType;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _workLoadType = value;
            }
        }
    }
}
