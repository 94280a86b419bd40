/*
 * Maps the E_User table, adding login, credential and avatar fields to UserBase along with the
 * lists of link rows that connect a user to devices, cases, roles and audit logs; its
 * configuration makes login IDs and email addresses unique.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using PrinoVex.Forensic.DataProvider.Model.Common;
using PrinoVex.Forensic.DataProvider.Model.Master.Relationships;
namespace PrinoVex.Forensic.DataProvider.Model.Master
{
    [Table("E_User")]
    public class User: UserBase
    {
        [Required]
        public string LoginID { get; set; }
        public string PasswordHash { get; set; }
        public string OTPHash { get; set; }
        public string Avatar { get; set; }

        public IList<UserDevice> UserDevices { get; set; }
        public IList<UserCase> UserCases { get; set; }
        public IList<UserRole> UserRoles { get; set; }
        public IList<AuditLogUser> AuditLogUsers { get; set; }
    }

    class UserConfiguration : IEntityTypeConfiguration<User>
    {
        public void Configure(EntityTypeBuilder<User> builder)
        {
            // Unique indexes make the database reject a second user with the same LoginID or the
            // same EmailAddress.
            builder.HasIndex(Index => Index.LoginID).IsUnique();
            builder.HasIndex(Index => Index.EmailAddress).IsUnique();
        }
    }
}
