/*
 * Defines the team part of the model. TeamResource carries a TeamWorkLoadOptions with four
 * entries, for team creation, channels, channel messages and channel files. Team and TeamChannel
 * live in the Resource table, and TeamJob and TeamChannelJob live in the ResourceJob table. Each
 * job takes its summary from the same initializer as its resource. Of these entities, only Team
 * also gets work-load options at construction, and the configuration classes add nothing to their
 * bases.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    public class TeamResource : ResourceOptionBase
    {
        public TeamResource()
        {
            // Code reading WorkLoadOptions back from the object-typed base property must cast it
            // to TeamWorkLoadOptions.
            WorkLoadOptions = new TeamWorkLoadOptions();
        }
    }

    public class TeamWorkLoadOptions
    {
        public WorkLoadOption TeamCreation { get; set; }
        public WorkLoadOption TeamChannel { get; set; }
        public WorkLoadOption TeamChannelMessage { get; set; }
        public WorkLoadOption TeamChannelFile { get; set; }

        public TeamWorkLoadOptions()
        {
            // Each of the four entries gets its own new permission objects, and none sets
            // IsDefault, unlike the User entry in UserWorkLoadOptions.
            TeamCreation = new WorkLoadOption()
            {
                SourcePermission = new PrinoVex.Web.Common.ApiPermission(),
                DestinationPermission = new PrinoVex.Web.Common.ApiPermission()
            };
            TeamChannel = new WorkLoadOption()
            {
                SourcePermission = new PrinoVex.Web.Common.ApiPermission(),
                DestinationPermission = new PrinoVex.Web.Common.ApiPermission()
            };
            TeamChannelMessage = new WorkLoadOption()
            {
                SourcePermission = new PrinoVex.Web.Common.ApiPermission(),
                DestinationPermission = new PrinoVex.Web.Common.ApiPermission()
            };
            TeamChannelFile = new WorkLoadOption()
            {
                SourcePermission = new PrinoVex.Web.Common.ApiPermission(),
                DestinationPermission = new PrinoVex.Web.Common.ApiPermission()
            };
        }
    }

    [Table("Resource")]
    public class Team : Resource
    {
        public string DestinationName { get; set; }
        public Team() : base()
        {
            // Built by the shared WorkLoadOptions initializer for teams, which is separate from
            // the TeamWorkLoadOptions used by TeamResource.
            WorkLoadOptions = new WorkLoadOptions().InitializeTeamsWorkload();
            Summary = new WorkLoadSummaryDetails().InitializeTeamsWorkloadSummary();
        }
    }

    internal class TeamConfiguration : ResourceConfiguration<Team>
    {
        public override void Configure(EntityTypeBuilder<Team> modelBuilder)
        {
            base.Configure(modelBuilder);
        }
    }

    [Table("Resource")]
    public class TeamChannel : Resource
    {
        public TeamChannel() : base()
        {
            // Only Summary is set here. Unlike Team, a channel gets no work-load options from its
            // constructor, so it keeps whatever the base sets.
            Summary = new WorkLoadSummaryDetails().InitializeTeamChannelsWorkloadSummary();
        }

        // What the validation of a team records of each of its channels, beside the channel's
        // own IDs: the team it belongs to and the channel's kind and tabs.
        public bool AllMembersAdded { get; set; }
        public bool IsPrivateChannel { get; set; }
        public string WikiTabUrl { get; set; }
        public string FilesTabUrl { get; set; }
        public string SourceEmail { get; set; }
        public string DestinationEmail { get; set; }
        /// <summary>
        /// The parent team is recorded by both its source and its destination internal ID, so
        /// either side can be used to find it.
        /// </summary>
        public string TeamSourceInternalId { get; set; }
        public string TeamDestinationInternalId { get; set; }
        public string AccountInfoIDCSV { get; set; }
    }
    internal class TeamChannelConfiguration : ResourceConfiguration<TeamChannel>
    {
        public override void Configure(EntityTypeBuilder<TeamChannel> modelBuilder)
        {
            base.Configure(modelBuilder);
        }
    }

    [Table("ResourceJob")]
    public class TeamJob : ResourceJob
    {

        public TeamJob() : base()
        {
            // Uses the same initializer as Team, so a team job starts with the summary a new Team
            // has.
            Summary = new WorkLoadSummaryDetails().InitializeTeamsWorkloadSummary();
        }
    }
    internal class TeamJobConfiguration : ResourceJobConfiguration<TeamJob>
    {
        public override void Configure(EntityTypeBuilder<TeamJob> modelBuilder)
        {
            base.Configure(modelBuilder);
        }
    }

    [Table("ResourceJob")]
    public class TeamChannelJob : ResourceJob
    {

        public TeamChannelJob() : base()
        {
            // Uses the same initializer as TeamChannel, so a channel job starts with the summary a
            // new TeamChannel has.
            Summary = new WorkLoadSummaryDetails().InitializeTeamChannelsWorkloadSummary();
        }
    }
    internal class TeamChannelJobConfiguration : ResourceJobConfiguration<TeamChannelJob>
    {
        public override void Configure(EntityTypeBuilder<TeamChannelJob> modelBuilder)
        {
            base.Configure(modelBuilder);
        }
    }
}
