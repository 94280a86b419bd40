using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    public partial class ProjectConfiguration
    {
        public void Configure(EntityTypeBuilder<Project> modelBuilder)
        {
            // A project's accounts are rows of ProjectAuthConfig, each on the source or the
            // destination side; the rest of its settings are JSON columns.
            modelBuilder.HasMany(x => x.SourceAuthConfigs).WithOne(x => x.SourceProject);
            modelBuilder.HasMany(x => x.DestinationAuthConfigs).WithOne(x => x.DestinationProject);
            modelBuilder.Property(x => x.Resources).HasJsonConversion();
            modelBuilder.Property(x => x.WorkLoadOptions).HasJsonConversion();
            modelBuilder.Property(x => x.ProjectSettings).HasJsonConversion();
            modelBuilder.Property(x => x.LicenseDetails).HasJsonConversion();
        }
    }

    public partial class ProjectAuthConfigConfiguration
    {
        public void Configure(EntityTypeBuilder<ProjectAuthConfig> modelBuilder)
        {
            modelBuilder.Property(x => x.WorkLoadOptions).HasJsonConversion();
        }
    }

    public partial class ProjectJobConfiguration
    {
        public void Configure(EntityTypeBuilder<ProjectJob> modelBuilder)
        {
            modelBuilder.Property(x => x.HandlerContext).HasJsonConversion();
        }
    }

    public partial class ScheduleConfiguration
    {
        public void Configure(EntityTypeBuilder<Schedule> modelBuilder)
        {
            modelBuilder.Property(x => x.ScheduleInterval).HasJsonConversion();
        }
    }

    /// <summary>
    /// The rules every kind of resource shares: its options, summary and metadata are JSON
    /// columns (Summary is what the summary views read with json_tree).
    /// </summary>
    partial class ResourceConfiguration<TResource>
    {
        public virtual void Configure(EntityTypeBuilder<TResource> modelBuilder)
        {
            modelBuilder.HasJsonColumns();
        }
    }

    internal partial class ResourceJobConfiguration<TResourceJob>
    {
        public virtual void Configure(EntityTypeBuilder<TResourceJob> modelBuilder)
        {
            modelBuilder.HasJsonColumns();
        }
    }
}
