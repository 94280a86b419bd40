/*
 * Describes what can be chosen for a group resource. A GroupResource stores a GroupWorkLoadOptions
 * in its object-typed WorkLoadOptions. That object holds two work-load entries, group creation and
 * group membership, and each entry starts with its own new source and destination permission
 * objects.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    public class GroupResource : ResourceOptionBase
    {
        public GroupResource()
        {
            WorkLoadOptions = new GroupWorkLoadOptions();
        }
    }

    public class GroupWorkLoadOptions
    {
        public WorkLoadOption GroupCreation { get; set; }
        public WorkLoadOption GroupMember { get; set; }

        public GroupWorkLoadOptions()
        {
            GroupCreation = new WorkLoadOption()
            {
                SourcePermission = new PrinoVex.Web.Common.ApiPermission(),
                DestinationPermission = new PrinoVex.Web.Common.ApiPermission()
            };
            GroupMember = new WorkLoadOption()
            {
                SourcePermission = new PrinoVex.Web.Common.ApiPermission(),
                DestinationPermission = new PrinoVex.Web.Common.ApiPermission()
            };
        }
    }

}
