/*
 * Holds one workload summary slot for each kind of item across users, groups, teams, team channels
 * and sites, and fills these slots in groups through initializer methods. Each initializer assigns
 * fresh summaries, tagged with their workload type, to its own slots and returns the same
 * instance. Calls can therefore be chained right after construction, as User and UserJob do. Slots
 * that no initializer has touched stay null. Calling an initializer again replaces its slots and
 * drops whatever the earlier summaries held.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Threading.Tasks;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    public class WorkLoadSummaryDetails
    {
        public WorkLoadSummary Email, Calendar, Contact, Document, Category, Task;

        public WorkLoadSummary GroupMember;

        public WorkLoadSummary TeamMember, TeamChannel, TeamChannelMessages, TeamChannelFile;

        public WorkLoadSummary SiteDocumentLibrary, SiteDocumentLibraryFile, SiteGenericList, SiteGenericListItem;

        /// <summary>
        /// Fills the user, group, team and site slots. The channel message, channel file, library
        /// file and list item slots are filled only by their own initializers, so they remain null
        /// after this call alone.
        /// </summary>
        public WorkLoadSummaryDetails InitializeAllResourceWorkLoadSummary()
        {
            InitializeUsersWorkloadSummary();
            InitializeGroupsWorkloadSummary();
            InitializeTeamsWorkloadSummary();
            InitalizeSitesWorkloadSummary();
            return this;
        }

        public WorkLoadSummaryDetails InitializeUsersWorkloadSummary()
        {
            Email = new WorkLoadSummary() { WorkLoadType = WorkLoadType.Email };
            Calendar = new WorkLoadSummary() { WorkLoadType = WorkLoadType.Calendar };
            Contact = new WorkLoadSummary() { WorkLoadType = WorkLoadType.Contact };
            Document = new WorkLoadSummary() { WorkLoadType = WorkLoadType.Document };
            Category = new WorkLoadSummary() { WorkLoadType = WorkLoadType.Category };
            Task = new WorkLoadSummary() { WorkLoadType = WorkLoadType.Task };
            return this;
        }

        public WorkLoadSummaryDetails InitializeGroupsWorkloadSummary()
        {
            GroupMember = new WorkLoadSummary() { WorkLoadType = WorkLoadType.GroupMember };
            return this;
        }

        /// <summary>
        /// Covers team members and channels; per-channel messages and files come from
        /// InitializeTeamChannelsWorkloadSummary.
        /// </summary>
        public WorkLoadSummaryDetails InitializeTeamsWorkloadSummary()
        {
            TeamMember = new WorkLoadSummary() { WorkLoadType = WorkLoadType.TeamMember };
            this.TeamChannel = new WorkLoadSummary() { WorkLoadType = WorkLoadType.TeamChannel };
            return this;
        }

        public WorkLoadSummaryDetails InitializeTeamChannelsWorkloadSummary()
        {
            TeamChannelMessages = new WorkLoadSummary() { WorkLoadType = WorkLoadType.TeamChannelMessage };
            TeamChannelFile = new WorkLoadSummary() { WorkLoadType = WorkLoadType.TeamChannelFile };
            return this;
        }

        /// <summary>
        /// Sets only the library and list slots; their files and items need the two initializers
        /// below.
        /// </summary>
        public WorkLoadSummaryDetails InitalizeSitesWorkloadSummary()
        {
            this.SiteDocumentLibrary = new WorkLoadSummary() { WorkLoadType = WorkLoadType.SiteDocumentLibrary };
            this.SiteGenericList = new WorkLoadSummary() { WorkLoadType = WorkLoadType.SiteGenericList };
            return this;
        }

        public WorkLoadSummaryDetails InitializeSiteDocumentLibWorkLoadSummary()
        {
            SiteDocumentLibraryFile = new WorkLoadSummary() { WorkLoadType = WorkLoadType.SiteDocumentLibraryFile };
            return this;
        }

        public WorkLoadSummaryDetails InitializeSiteGenericListWorkLoadSummary()
        {
            SiteGenericListItem = new WorkLoadSummary() { WorkLoadType = WorkLoadType.SiteGenericListItem };
            return this;
        }
    }
}
