/*
 * Maps the R_UserCase table, a many-to-many link between users and cases, and configures it for
 * Entity Framework Core so each side reaches the link rows through its UserCases list.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore ;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using PrinoVex.Forensic.DataProvider.Model.Common;
using System.Linq.Expressions;

namespace PrinoVex.Forensic.DataProvider.Model.Master.Relationships
{
    [Table("R_UserCase")]
    public class UserCase
    {
        public long UserID { get; set; }
        public User User { get; set; }
        public long CaseID { get; set; }
        public Case Case { get; set; }
    }

    public class UserCaseConfiguration : IEntityTypeConfiguration<UserCase>
    {
        public void Configure(EntityTypeBuilder<UserCase> builder)
        {
            // The pair of IDs is the key, so a user is assigned to a given case at most once.
            builder.HasKey(UserCase => new { UserCase.UserID , UserCase.CaseID });

            builder.HasOne(UserCase => UserCase.User).WithMany(User => User.UserCases).HasForeignKey(UserCase => UserCase.UserID);

            builder.HasOne(UserCase => UserCase.Case).WithMany(Role => Role.UserCases).HasForeignKey(UserCase => UserCase.CaseID);
        }
    }
}
