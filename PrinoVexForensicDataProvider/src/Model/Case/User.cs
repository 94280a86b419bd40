/*
 * User entity in table User that extends UserBase with device and role lists; UserRoles holds the
 * join rows that UserRoleConfiguration sets up.
 */
using PrinoVex.Forensic.DataProvider.Model.Case.Relationships;
using PrinoVex.Forensic.DataProvider.Model.Common;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    [Table("User")]
    public class User : UserBase
    {
        public IList<Device> Devices { get; set; }

        public IList<Role> Roles { get; set; }

        public IList<UserRole> UserRoles { get; set; }
    }
}
