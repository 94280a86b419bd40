/*
 * Stores a source mailbox user in the UserDetail table, with a flag for a finished scan and the
 * list of that user's PST files.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using PrinoVex.Web.PST.DataProvider.Model;

namespace PrinoVex.Web.PST.DataProvider.Model
{
    #region User

    [Table("UserDetail")]
    public class User : BaseEntity
    {
        public string SourceEmailID { get; set; }
        public bool ScanCompleted { get; set; }
        public List<PSTFile> SourceFileList { get; set; }        
    }

    #endregion
}
