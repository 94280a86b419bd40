/*
 * Maps the Role entity to the Role table on top of RoleBase. It adds the role's UserRole links,
 * through which roles relate to users.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using PrinoVex.Forensic.DataProvider.Model.Case.Relationships;
using PrinoVex.Forensic.DataProvider.Model.Common;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;


namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    [Table("Role")]
    public class Role : RoleBase
    {
        /// <summary>
        /// This navigation collection holds one UserRole entry per user assigned this role.
        /// </summary>
        public IList<UserRole> UserRoles { get; set; }
    }

    public partial class RoleConfiguration : Microsoft.EntityFrameworkCore.IEntityTypeConfiguration<Role>
    {
    }
}
