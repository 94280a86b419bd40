/*
 * Maps the R_AuditLogUser table, which links an audit log entry to a user, and configures its
 * composite key and both relationships for Entity Framework Core.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore ;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using PrinoVex.Forensic.DataProvider.Model.Common;
using System.Linq.Expressions;

namespace PrinoVex.Forensic.DataProvider.Model.Master.Relationships
{
    [Table("R_AuditLogUser")]
    public class AuditLogUser
    {
        public long AuditLogID { get; set; }
        public AuditLog AuditLog { get; set; }
        public long UserID { get; set; }
        public User User { get; set; }
    }

    public class AuditLogUserConfiguration : IEntityTypeConfiguration<AuditLogUser>
    {
        public void Configure(EntityTypeBuilder<AuditLogUser> builder)
        {
            builder.HasKey(AuditLogUser => new { AuditLogUser.AuditLogID , AuditLogUser.UserID });

            // One-to-one with the audit log, so a log has at most one user row, while a user
            // gathers many rows through AuditLogUsers.
            builder.HasOne(AuditLogUser => AuditLogUser.AuditLog).WithOne(AuditLog => AuditLog.AuditLogUser).HasForeignKey<AuditLogUser>(AuditLogUser => AuditLogUser.AuditLogID);

            builder.HasOne(AuditLogUser => AuditLogUser.User).WithMany(User => User.AuditLogUsers).HasForeignKey(AuditLogUser => AuditLogUser.UserID);
        }
    }
}
