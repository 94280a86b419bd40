/*
 * Stores NotificationTemplateId as the enum member's name rather than its number and parses the
 * name back on read; a stored name the enum lacks makes Enum.Parse throw.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    public class NotificationConfiguration : IEntityTypeConfiguration<Notification>
    {
        public void Configure(EntityTypeBuilder<Notification> modelBuilder)
        {
            modelBuilder.Property(x => x.NotificationTemplateId)
  .HasConversion(v => v.ToString(), v => (NotificationTemplateId)Enum.Parse(typeof(NotificationTemplateId), v));
        }
    }
}
