/*
 * Maps a row of the UserDetail table, holding a source email ID, a scan-completed flag and the
 * MBOXFile rows that reference this user.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Web.MBOX.DataProvider.Model
{
    [Table("UserDetail")]
    public class User : BaseEntity
    {

        public string SourceEmailID { get; set; }

        public bool ScanCompleted { get; set; }

        public List<MBOXFile> SourceFileList { get; set; }

    }
}
