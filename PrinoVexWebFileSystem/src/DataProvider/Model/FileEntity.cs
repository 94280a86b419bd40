/*
 * Defines the record shape shared by file and folder entities: name, timestamps, path, a numeric
 * parent ID, source-side IDs and name, and a workload kind. Each property wraps its own backing
 * field with no checks, so any value, null included, is stored as given.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Web.FileSystem.DataProvider.Model
{
    /// <summary>
    /// Members start at 1, so an unset WorkLoadType holds 0, which names no member.
    /// </summary>
    public enum WorkLoadType
    {
        Document = 1,
        Email = 2,
        Calendar = 3,
        Contact = 4,
        PST = 5,
    }
    /// <summary>
    /// Holds information about the files and folder
    /// </summary>
    public class FileEntity : BaseEntity
    {
        string _Name;
        public string Name { get { return this._Name; } set { this._Name = value; } }

        DateTime _CreatedOn;
        public DateTime CreatedOn { get { return this._CreatedOn; } set { this._CreatedOn = value; } }

        DateTime _ModifiedOn;
        public DateTime ModifiedOn { get { return this._ModifiedOn; } set { this._ModifiedOn = value; } }

        string _Path;
        public string Path { get { return this._Path; } set { this._Path = value; } }

        /// <summary>
        /// The parent link is held twice, as this long and as the string SourceParentID, and
        /// nothing here keeps the two in step.
        /// </summary>
        long _ParentID;
        public long ParentID { get { return this._ParentID; } set { this._ParentID = value; } }

        string _SourceID;
        public string SourceID { get { return this._SourceID; } set { this._SourceID = value; } }


        string _SourceParentID;
        public string SourceParentID { get { return this._SourceParentID; } set { this._SourceParentID = value; } }

        string _SourceName;
        public string SourceName { get { return this._SourceName; } set { this._SourceName = value; } }


        WorkLoadType _WorkLoadType;
        public WorkLoadType WorkLoadType { get { return this._WorkLoadType; } set { this._WorkLoadType = value; } }
    }
}
