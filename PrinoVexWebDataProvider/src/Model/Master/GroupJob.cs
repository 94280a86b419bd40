/*
 * GroupJob is a ResourceJob mapped to the ResourceJob table that starts with a group workload
 * summary; its configuration adds nothing beyond the inherited resource-job mapping.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    [Table("ResourceJob")]
    public class GroupJob : ResourceJob
    {
        public GroupJob()
        {
            Summary = new WorkLoadSummaryDetails().InitializeGroupsWorkloadSummary();
        }
    }
    internal class GroupJobConfiguration : ResourceJobConfiguration<GroupJob>
    {
        public override void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<GroupJob> modelBuilder)
        {
            base.Configure(modelBuilder);

        }
    }
}
