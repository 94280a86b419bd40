/*
 * Maps the R_UserDevice table, whose rows link a user to a device through the two ID properties
 * and their navigation properties.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore ;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using PrinoVex.Forensic.DataProvider.Model.Common;
using System.Linq.Expressions;

namespace PrinoVex.Forensic.DataProvider.Model.Master.Relationships
{
    [Table("R_UserDevice")]
    public class UserDevice
    {
        public long UserID { get; set; }
        public User User { get; set; }
        public long DeviceID { get; set; }
        public Device Device { get; set; }
    }
}
