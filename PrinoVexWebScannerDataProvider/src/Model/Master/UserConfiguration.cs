/*
 * Entity Framework Core configuration for User whose Configure sets nothing, so mapping rests on
 * the Table attribute and conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using PrinoVex.Web.DataProvider.Model;

namespace PrinoVex.Web.ScannerDataProvider.Model.Master {
    class UserConfiguration : IEntityTypeConfiguration<User> {
        public virtual void Configure(EntityTypeBuilder<User> modelBuilder) {
        }
    }
}
