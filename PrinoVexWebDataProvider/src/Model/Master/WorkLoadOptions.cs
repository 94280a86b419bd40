/*
 * Bundles one WorkLoadOption per kind of workload, in four families: user items, groups, teams and
 * sites. The constructor leaves every option null. Each Initialize method fills only its own
 * family with fresh options and fresh ApiPermission objects, then returns the same instance so
 * calls can be chained. InitializeAllWorkload runs all four, while Group's constructor calls only
 * the group one.
 */
using PrinoVex.Web.Common;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    public class WorkLoadOptions
    {
        public WorkLoadOption User { get; set; }
        public WorkLoadOption UserCreation { get; set; }
        public WorkLoadOption Email { get; set; }
        public WorkLoadOption Calendar { get; set; }
        public WorkLoadOption Contact { get; set; }
        public WorkLoadOption Document { get; set; }
        public WorkLoadOption Category { get; set; }
        public WorkLoadOption Task { get; set; }
        public WorkLoadOption Group { get; set; }
        public WorkLoadOption GroupCreation { get; set; }
        public WorkLoadOption GroupMember { get; set; }
        public WorkLoadOption Team { get; set; }
        public WorkLoadOption TeamCreation { get; set; }
        public WorkLoadOption TeamMember { get; set; }
        public WorkLoadOption TeamChannel { get; set; }
        public WorkLoadOption TeamChannelMessage { get; set; }
        public WorkLoadOption TeamChannelFile { get; set; }
        public WorkLoadOption Site { get; set; }
        public WorkLoadOption SiteDocumentLibrary { get; set; }
        public WorkLoadOption SiteDocumentLibraryFile { get; set; }
        public WorkLoadOption SiteGenericList { get; set; }
        public WorkLoadOption SiteGenericListItem { get; set; }
        /// <summary>
        /// Nothing is allocated here, so reading an option before its family's Initialize method
        /// has run yields null.
        /// </summary>
        public WorkLoadOptions()
        {
        }
        /// <summary>
        /// Each initializer writes a separate set of properties, so their order does not change the
        /// result. Any option already set is replaced with a new default, losing earlier settings.
        /// </summary>
        public WorkLoadOptions InitializeAllWorkload()
        {
            InitaializeUserWorkLoad();
            InitializeGroupWorkload();
            InitializeTeamsWorkload();
            InitializeSiteWorkload();
            return this;
        }
        /// <summary>
        /// Replaces all eight user-side options, from the user itself through email, calendar,
        /// contacts, documents, categories and tasks.
        /// </summary>
        public WorkLoadOptions InitaializeUserWorkLoad()
        {
            // User is the only option in this class created with IsDefault true. Every other
            // option starts with IsDefault and MarkedForExecution false and the start date set by
            // the WorkLoadOption constructor.
            User = new WorkLoadOption() { IsDefault = true, SourcePermission = new ApiPermission(), DestinationPermission = new ApiPermission() };
            UserCreation = new WorkLoadOption() { SourcePermission = new ApiPermission(), DestinationPermission = new ApiPermission() };
            Email = new WorkLoadOption() { SourcePermission = new ApiPermission(), DestinationPermission = new ApiPermission() };
            Calendar = new WorkLoadOption() { SourcePermission = new ApiPermission(), DestinationPermission = new ApiPermission() };
            Contact = new WorkLoadOption() { SourcePermission = new ApiPermission(), DestinationPermission = new ApiPermission() };
            Document = new WorkLoadOption() { SourcePermission = new ApiPermission(), DestinationPermission = new ApiPermission() };
            Category = new WorkLoadOption() { SourcePermission = new ApiPermission(), DestinationPermission = new ApiPermission() };
            Task = new WorkLoadOption() { SourcePermission = new ApiPermission(), DestinationPermission = new ApiPermission() };
            return this;
        }
        public WorkLoadOptions InitializeGroupWorkload()
        {
            // Each option gets its own pair of ApiPermission instances, so editing the source
            // permission of Group leaves GroupCreation and GroupMember untouched.
            Group = new WorkLoadOption() { SourcePermission = new ApiPermission(), DestinationPermission = new ApiPermission() };
            GroupCreation = new WorkLoadOption() { SourcePermission = new ApiPermission(), DestinationPermission = new ApiPermission() };
            GroupMember = new WorkLoadOption() { SourcePermission = new ApiPermission(), DestinationPermission = new ApiPermission() };
            return this;
        }
        /// <summary>
        /// Creates the six team options, covering the team, its creation and members, its channels,
        /// and channel messages and files.
        /// </summary>
        public WorkLoadOptions InitializeTeamsWorkload()
        {
            Team = new WorkLoadOption() { SourcePermission = new ApiPermission(), DestinationPermission = new ApiPermission() };
            TeamCreation = new WorkLoadOption() { SourcePermission = new ApiPermission(), DestinationPermission = new ApiPermission() };
            TeamMember = new WorkLoadOption() { SourcePermission = new ApiPermission(), DestinationPermission = new ApiPermission() };
            TeamChannel = new WorkLoadOption() { SourcePermission = new ApiPermission(), DestinationPermission = new ApiPermission() };
            TeamChannelMessage = new WorkLoadOption() { SourcePermission = new ApiPermission(), DestinationPermission = new ApiPermission() };
            TeamChannelFile = new WorkLoadOption() { SourcePermission = new ApiPermission(), DestinationPermission = new ApiPermission() };
            return this;
        }
        /// <summary>
        /// Creates the five site options, covering the site, its document libraries and their
        /// files, and its generic lists and their items.
        /// </summary>
        public WorkLoadOptions InitializeSiteWorkload()
        {
            Site = new WorkLoadOption() { SourcePermission = new ApiPermission(), DestinationPermission = new ApiPermission() };
            SiteDocumentLibrary = new WorkLoadOption() { SourcePermission = new ApiPermission(), DestinationPermission = new ApiPermission() };
            SiteDocumentLibraryFile = new WorkLoadOption() { SourcePermission = new ApiPermission(), DestinationPermission = new ApiPermission() };
            SiteGenericList = new WorkLoadOption() { SourcePermission = new ApiPermission(), DestinationPermission = new ApiPermission() };
            SiteGenericListItem = new WorkLoadOption() { SourcePermission = new ApiPermission(), DestinationPermission = new ApiPermission() };
            return this;
        }
    }
}
