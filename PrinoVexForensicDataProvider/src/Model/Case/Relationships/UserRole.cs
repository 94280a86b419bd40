/*
 * Maps the many-to-many link between users and roles to table R_UserRole. UserRoleConfiguration
 * keys each row on UserID and RoleID, and ties each side to the matching UserRoles collection
 * through its foreign key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Forensic.DataProvider.Model.Case.Relationships
{
    [Table("R_UserRole")]
    public class UserRole
    {
        public long UserID { get; set; }

        public User User { get; set; }

        public long RoleID { get; set; }

        public Role Role { get; set; }
    }

    public class UserRoleConfiguration : IEntityTypeConfiguration<UserRole>
    {
        public void Configure(EntityTypeBuilder<UserRole> builder)
        {
            // The composite key allows one row per user and role pair, so a duplicate pair cannot
            // be stored.
            builder.HasKey(x => new { x.UserID, x.RoleID });

            builder.HasOne(x => x.User)
                .WithMany(x => x.UserRoles)
                .HasForeignKey(x => x.UserID);

            builder.HasOne(x => x.Role)
                .WithMany(x => x.UserRoles)
                .HasForeignKey(x => x.RoleID);
        }
    }
}
