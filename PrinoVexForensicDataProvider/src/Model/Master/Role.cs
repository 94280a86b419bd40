/*
 * Maps a role to table E_Role and extends the inherited role data with the UserRole join rows that
 * link it to users. RoleConfiguration is the EF Core configuration type for this entity, applied
 * by the master context.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using PrinoVex.Forensic.DataProvider.Model.Common;
using PrinoVex.Forensic.DataProvider.Model.Master.Relationships;

namespace PrinoVex.Forensic.DataProvider.Model.Master
{
    [Table(@"E_Role")]
    public class Role : RoleBase
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IList<UserRole> userRoles;

        public Role() : base() { }

        public IList<UserRole> UserRoles { get => userRoles; set => userRoles = value; }
    }

    public partial class RoleConfiguration : IEntityTypeConfiguration<Role>
    {
        public RoleConfiguration() : base() { }
    }
}
