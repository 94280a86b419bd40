using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace PrinoVex.Forensic.DataProvider.Model.Master
{
    public partial class ProjectConfiguration
    {
        public void Configure(EntityTypeBuilder<Project> builder)
        {
            builder.Property(x => x.ProjectSettings).HasJsonConversion();
        }
    }

    public partial class RoleConfiguration
    {
        public void Configure(EntityTypeBuilder<Role> builder)
        {
            builder.Property(x => x.Scopes).HasJsonConversion();
        }
    }

    public partial class DataExportPluginConfiguration
    {
        public void Configure(EntityTypeBuilder<DataExportPlugin> builder)
        {
            builder.Property(x => x.ExcludeDuplicate).HasJsonConversion();
        }
    }

    public partial class DataLoadPluginConfiguration
    {
        public void Configure(EntityTypeBuilder<DataLoadPlugin> builder)
        {
            builder.Property(x => x.PluginConfig).HasJsonConversion();
        }
    }
}
