/*
 * EF Core fluent configuration of the UserDevice join entity, which links users and devices
 * many-to-many through two one-to-many relationships.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Forensic.DataProvider.Model.Master.Relationships
{
	// refrence for relationship:  https://highops.com/insights/entity-framework-relationships-data-annotations-fluent-api/
	public class UserDeviceConfiguration : IEntityTypeConfiguration<UserDevice>
	{
		public void Configure(EntityTypeBuilder<UserDevice> builder)
		{
			// The composite key of UserID and DeviceID lets each user-device pair appear at most
			// once.
			builder.HasKey(UserDevice => new { UserDevice.UserID, UserDevice.DeviceID });
			// Each User lists its device links in UserDevices, and UserID is the foreign key.
			builder.HasOne(UserDevice => UserDevice.User)
				.WithMany(User => User.UserDevices)
				.HasForeignKey(UserDevice => UserDevice.UserID);

			// Each Device lists its links in UserDevices, and DeviceID is the foreign key.
			builder.HasOne(UserDevice => UserDevice.Device)
				.WithMany(Role => Role.UserDevices)
				.HasForeignKey(UserDevice => UserDevice.DeviceID);
		}
	}
}
