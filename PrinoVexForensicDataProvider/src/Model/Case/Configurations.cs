using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    partial class DashboardConfiguration
    {
        public void Configure(EntityTypeBuilder<Dashboard> builder)
        {
            builder.Property(x => x.GadgetSequence).HasJsonConversion();
        }
    }

    partial class DashboardGadgetConfiguration
    {
        public void Configure(EntityTypeBuilder<Gadget> builder)
        {
            builder.Property(x => x.RuleGroup).HasJsonConversion();
            // Removing a dashboard removes its gadgets.
            builder.HasOne(x => x.Dashboard).WithMany(x => x.Gadgets).OnDelete(DeleteBehavior.Cascade);
        }
    }

    public partial class RoleConfiguration
    {
        public void Configure(EntityTypeBuilder<Role> builder)
        {
            builder.Property(x => x.Scopes).HasJsonConversion();
        }
    }

    internal partial class SearchInstanceConfiguration
    {
        public void Configure(EntityTypeBuilder<SearchInstance> builder)
        {
            builder.Property(x => x.Query).HasJsonConversion();
            builder.Property(x => x.NavigationQuery).HasJsonConversion();
            builder.Property(x => x.Settings).HasJsonConversion();
            builder.HasOne(x => x.Dashboard).WithMany().HasForeignKey(x => x.DashboardID);
        }
    }

    partial class StandardFilterConfiguration
    {
        public void Configure(EntityTypeBuilder<StandardFilter> builder)
        {
            builder.Property(x => x.Rules).HasJsonConversion();
            builder.Property(x => x.ApplicableFields).HasJsonConversion();
            builder.HasOne(x => x.Parent).WithMany(x => x.Children).HasForeignKey(x => x.ParentID);
        }
    }

    partial class CaseSettingsConfiguration
    {
        public void Configure(EntityTypeBuilder<CaseSetting> builder)
        {
            builder.Property(x => x.ReportSettings).HasJsonConversion();
            builder.Property(x => x.ExportSettings).HasJsonConversion();
            builder.Property(x => x.LoadSettings).HasJsonConversion();
        }
    }

    internal partial class EvidenceConfiguration
    {
        public void Configure(EntityTypeBuilder<Evidence> builder)
        {
            builder.Property(x => x.LoadSettings).HasJsonConversion();
            // The plugin lives in the master database; DataLoadPluginID names it there.
            builder.Ignore(x => x.Configuration);
            builder.HasOne(x => x.Custodian).WithMany(x => x.Evidences);
            builder.HasOne(x => x.Parent).WithMany();
        }
    }

    internal partial class DataExportJobConfiguration
    {
        public void Configure(EntityTypeBuilder<DataExportJob> builder)
        {
            builder.Property(x => x.ExportSettings).HasJsonConversion();
            builder.Property(x => x.RuleGroup).HasJsonConversion();
            builder.Property(x => x.Nodes).HasJsonConversion();
            builder.Property(x => x.SearchQuery).HasJsonConversion();
        }
    }
}
