/*
 * UserRole is the join entity behind the user-role many-to-many, stored in R_UserRole; its
 * configuration class sets the composite key and both relationships.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Forensic.DataProvider.Model.Master.Relationships
{
	// https://www.entityframeworktutorial.net/efcore/configure-many-to-many-relationship-in-ef-core.aspx

	[Table("R_UserRole")]
	public class UserRole
	{
		/// <summary>
		/// Each foreign-key ID is paired with a navigation property, so either side can be loaded.
		/// </summary>
		public long UserID { get; set; }
		public User User { get; set; }
		public long RoleID { get; set; }
		public Role Role { get; set; }
	}
	#region Configuration
	public class UserRoleConfiguration : IEntityTypeConfiguration<UserRole>
	{
		public void Configure(EntityTypeBuilder<UserRole> builder)
		{
			// The composite key of UserID and RoleID lets a user hold a given role at most once.
			builder.HasKey(UserRole => new { UserRole.UserID, UserRole.RoleID });

			builder.HasOne(UserRole => UserRole.User)
				.WithMany(User => User.UserRoles)
				.HasForeignKey(UserRole => UserRole.UserID);

			builder.HasOne(UserRole => UserRole.Role)
				.WithMany(Role => Role.UserRoles)
				.HasForeignKey(UserRole => UserRole.RoleID);
		}
	}
	#endregion Configuration
}
