/*
 * Entity Framework Core mapping for UserJob that applies only the base resource job configuration
 * and adds no rules of its own.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using PrinoVex.Web.DataProvider.Model.Master;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    internal class UserJobConfiguration : ResourceJobConfiguration<UserJob>
    {
        public override void Configure(EntityTypeBuilder<UserJob> modelBuilder)
        {
            base.Configure(modelBuilder);
        }
    }
}
