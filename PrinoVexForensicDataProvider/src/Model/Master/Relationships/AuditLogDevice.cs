/*
 * Maps the R_AuditLogDevice table, which links an audit log entry to a device, and tells Entity
 * Framework Core how the two ID columns form the key and the relationships.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using PrinoVex.Forensic.DataProvider.Model.Common;
using System.Linq.Expressions;

namespace PrinoVex.Forensic.DataProvider.Model.Master.Relationships
{
    [Table("R_AuditLogDevice")]
    public class AuditLogDevice
    {
        public long AuditLogID { get; set; }
        public AuditLog AuditLog { get; set; }
        public long DeviceID { get; set; }
        public Device Device { get; set; }
    }

    public class AuditLogDeviceConfiguration : IEntityTypeConfiguration<AuditLogDevice>
    {
        public void Configure(EntityTypeBuilder<AuditLogDevice> builder)
        {
            // The pair of IDs is the key, so a given log and device can be linked only once.
            builder.HasKey(AuditLogDevice => new { AuditLogDevice.AuditLogID , AuditLogDevice.DeviceID });

            // One-to-one: each audit log has at most one device row, reached through
            // AuditLog.AuditLogDevice.
            builder.HasOne(AuditLogDevice => AuditLogDevice.AuditLog).WithOne(AuditLog => AuditLog.AuditLogDevice).HasForeignKey<AuditLogDevice>(AuditLogDevice => AuditLogDevice.AuditLogID);

            builder.HasOne(AuditLogDevice => AuditLogDevice.Device).WithMany(Device => Device.AuditLogDevices).HasForeignKey(AuditLogDevice => AuditLogDevice.DeviceID);
        }
    }
}
