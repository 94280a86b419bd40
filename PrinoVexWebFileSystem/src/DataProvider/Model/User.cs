/*
 * Maps a user row to the UserDetail table, holding a source email ID and a BackedupData flag. Both
 * properties store values without checks.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Web.FileSystem.DataProvider.Model
{
    /// <summary>
    /// Holds user information against the Login ID.
    /// </summary>
    [Table("UserDetail")]
    public class User : BaseEntity
    {
        string _SourceEmailID;
        public string SourceEmailID { get { return this._SourceEmailID; } set { this._SourceEmailID = value; } }

        bool _BackedupData;
        public bool BackedupData { get { return this._BackedupData; } set { this._BackedupData = value; } }
    }
}
