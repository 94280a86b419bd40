/*
 * Group is a Resource mapped to the Resource table, with a team flag and a team status. Its
 * constructor preloads the group workload options and a group summary. GroupConfiguration adds
 * string storage for the status.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    [Table("Resource")]
    public class Group : Resource
    {
        public bool IsTeam { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public TeamStatus TeamStatus { get; set; }

        public Group()
        {
            // Only the Group, GroupCreation and GroupMember options are created here; user, team
            // and site options stay null.
            WorkLoadOptions = new WorkLoadOptions().InitializeGroupWorkload();
            Summary = new WorkLoadSummaryDetails().InitializeGroupsWorkloadSummary();
        }
    }
    internal class GroupConfiguration : ResourceConfiguration<Group>
    {
        public override void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<Group> modelBuilder)
        {
            base.Configure(modelBuilder);
            // The status is saved as its enum name and read back with Enum.Parse, so stored text
            // matching no TeamStatus member throws on load.
            modelBuilder.Property(x => x.TeamStatus)
                .HasConversion(v => v.ToString(), v => (TeamStatus)Enum.Parse(typeof(TeamStatus), v));
        }
    }
}
