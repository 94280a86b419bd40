/*
 * Records one PST file owned by a user. It holds the file's location, the path of its serialized
 * form, and flags for a finished scan and for being active.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Web.PST.DataProvider.Model
{
    #region PSTFile
    [Table("PSTFile")]
    public class PSTFile : BaseEntity
    {
        /// <summary>
        /// UserID holds the key value behind the User navigation.
        /// </summary>
        public User User { get; set; }
        public long UserID { get; set; }
        public string PSTID { get; set; }
        public string FilePath { get; set; }
        public string SerializeFilePath { get; set; }
        public bool ScanCompleted { get; set; }
        public bool IsActive { get; set; }
        public DateTime LastModificationTime { get; set; }

    }
    
    #endregion

}
