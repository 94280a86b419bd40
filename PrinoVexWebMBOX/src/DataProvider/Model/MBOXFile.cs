/*
 * Maps one row of the MBOXFile table. By Entity Framework convention, the User navigation and the
 * UserID property together link each file to its owning user, and the row also carries scan and
 * active flags.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Web.MBOX.DataProvider.Model
{
    [Table("MBOXFile")]
    public class MBOXFile : BaseEntity
    {
        public User  User { get; set; }

        public long  UserID { get; set; }

        public string MBOXID { get; set; }

        public string FilePath { get; set; }

        public string SerializeFilePath { get; set; }

        public bool ScanCompleted { get; set; }

        public bool IsActive { get; set; }

        public DateTime LastModificationTime { get; set; }
    }
}
