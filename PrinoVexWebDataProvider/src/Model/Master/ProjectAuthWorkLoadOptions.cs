/*
 * Holds one settings object for each of twenty-two workloads. Each setting is a
 * ProjectAuthWorkLoadOption that carries two flags and an ApiPermission. The constructor fills
 * every property with a new option and a new permission, so no property is null right after
 * construction. Only User and UserCreation start with IsDefault set to true. The other twenty
 * start with both flags false.
 */
using System.Threading.Tasks;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    public class ProjectAuthWorkLoadOptions
    {
        public ProjectAuthWorkLoadOptions()
        {

            // User and UserCreation are the only two options built with IsDefault true. Each
            // option gets its own ApiPermission instance, so changing one workload's permission
            // leaves the others unchanged.
            User = new ProjectAuthWorkLoadOption() { IsDefault = true, Permission = new Common.ApiPermission() };
            UserCreation = new ProjectAuthWorkLoadOption() { IsDefault = true, Permission = new Common.ApiPermission() };
            // From here on IsDefault is left out, so these options keep the false value set by the
            // property initializer.
            Email = new ProjectAuthWorkLoadOption() { Permission = new Common.ApiPermission() };
            Calendar = new ProjectAuthWorkLoadOption() { Permission = new Common.ApiPermission() };
            Contact = new ProjectAuthWorkLoadOption() { Permission = new Common.ApiPermission() };
            Document = new ProjectAuthWorkLoadOption() { Permission = new Common.ApiPermission() };
            Category = new ProjectAuthWorkLoadOption() { Permission = new Common.ApiPermission() };
            Task = new ProjectAuthWorkLoadOption() { Permission = new Common.ApiPermission() };
            Group = new ProjectAuthWorkLoadOption() { Permission = new Common.ApiPermission() };
            GroupCreation = new ProjectAuthWorkLoadOption() { Permission = new Common.ApiPermission() };
            GroupMember = new ProjectAuthWorkLoadOption() { Permission = new Common.ApiPermission() };
            Team = new ProjectAuthWorkLoadOption() { Permission = new Common.ApiPermission() };
            TeamCreation = new ProjectAuthWorkLoadOption() { Permission = new Common.ApiPermission() };
            TeamMember = new ProjectAuthWorkLoadOption() { Permission = new Common.ApiPermission() };
            TeamChannel = new ProjectAuthWorkLoadOption() { Permission = new Common.ApiPermission() };
            TeamChannelMessage = new ProjectAuthWorkLoadOption() { Permission = new Common.ApiPermission() };
            TeamChannelFile = new ProjectAuthWorkLoadOption() { Permission = new Common.ApiPermission() };
            Site = new ProjectAuthWorkLoadOption() { Permission = new Common.ApiPermission() };
            SiteDocumentLibrary = new ProjectAuthWorkLoadOption() { Permission = new Common.ApiPermission() };
            SiteDocumentLibraryFile = new ProjectAuthWorkLoadOption() { Permission = new Common.ApiPermission() };
            SiteGenericList = new ProjectAuthWorkLoadOption() { Permission = new Common.ApiPermission() };
            SiteGenericListItem = new ProjectAuthWorkLoadOption() { Permission = new Common.ApiPermission() };
        }

        /// <summary>
        /// The setters are public, so a caller or a deserializer can replace any option after
        /// construction, including with null.
        /// </summary>
        public ProjectAuthWorkLoadOption User { get; set; }
        public ProjectAuthWorkLoadOption UserCreation { get; set; }
        public ProjectAuthWorkLoadOption Email { get; set; }
        public ProjectAuthWorkLoadOption Calendar { get; set; }
        public ProjectAuthWorkLoadOption Contact { get; set; }
        public ProjectAuthWorkLoadOption Document { get; set; }
        public ProjectAuthWorkLoadOption Category { get; set; }
        public ProjectAuthWorkLoadOption Task { get; set; }
        public ProjectAuthWorkLoadOption Group { get; set; }
        public ProjectAuthWorkLoadOption GroupCreation { get; set; }
        public ProjectAuthWorkLoadOption GroupMember { get; set; }
        public ProjectAuthWorkLoadOption Team { get; set; }
        public ProjectAuthWorkLoadOption TeamCreation { get; set; }
        public ProjectAuthWorkLoadOption TeamMember { get; set; }
        public ProjectAuthWorkLoadOption TeamChannel { get; set; }
        public ProjectAuthWorkLoadOption TeamChannelMessage { get; set; }
        public ProjectAuthWorkLoadOption TeamChannelFile { get; set; }
        public ProjectAuthWorkLoadOption Site { get; set; }
        public ProjectAuthWorkLoadOption SiteDocumentLibrary { get; set; }
        public ProjectAuthWorkLoadOption SiteDocumentLibraryFile { get; set; }
        public ProjectAuthWorkLoadOption SiteGenericList { get; set; }
        public ProjectAuthWorkLoadOption SiteGenericListItem { get; set; }
    }

    /// <summary>
    /// Holds the flags and permission for a single workload. It is used once for each property of
    /// ProjectAuthWorkLoadOptions.
    /// </summary>
    public class ProjectAuthWorkLoadOption
    {
        /// <summary>
        /// Starts false. The ProjectAuthWorkLoadOptions constructor sets it to true only for User
        /// and UserCreation.
        /// </summary>
        public bool IsDefault { get; set; } = false;
        /// <summary>
        /// Starts false for every option the ProjectAuthWorkLoadOptions constructor builds.
        /// </summary>
        public bool MarkedForExecution { get; set; } = false;
        /// <summary>
        /// This property has no initializer. An option created directly keeps a null Permission
        /// until one is assigned, and only options built by the ProjectAuthWorkLoadOptions
        /// constructor get a permission at once.
        /// </summary>
        public Common.ApiPermission Permission { get; set; }
    }

}
