/*
 * Maps the User table to an entity holding a source email, an internal ID and a scan-completion
 * flag that starts false.
 */
using PrinoVex.Web.DataProvider.Model;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Web.ScannerDataProvider.Model.Master {
    [Table("User")]
    public class User : BaseEntity {
        public String SourceEmailID { get; set; }
        public String UserInternalID { get; set; }
        public bool ScanCompleted { get; set; } = false;
    }
}
