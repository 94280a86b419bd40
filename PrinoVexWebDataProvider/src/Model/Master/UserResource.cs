/*
 * Provides the shared option base and the user options. ResourceOptionBase implements
 * IResourceOption with a selection flag, two licence flags and an object-typed WorkLoadOptions
 * that each subclass fills with its own options class. UserResource puts a UserWorkLoadOptions
 * there and turns licensing on. That class creates eight work-load entries, each with fresh source
 * and destination permission objects.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    public class ResourceOptionBase : IResourceOption
    {
        public bool IsSelected { get; set; }
        /// <summary>
        /// Typed as object so one base serves group, site, team and user options alike. It is null
        /// until a subclass constructor assigns it, and readers must cast it to the matching class.
        /// </summary>
        public object WorkLoadOptions { get; set; }
        public bool IgnoreIicenseValidation { get; set; }
        public bool IsLicenseEnabled { get; set; }
    }

    public class UserResource : ResourceOptionBase
    {
        public UserResource()
        {
            WorkLoadOptions = new UserWorkLoadOptions();
            // Among the option classes in these files, only UserResource starts with
            // IsLicenseEnabled true, while the group, site and team options leave it false.
            IsLicenseEnabled = true;
        }
    }

    public class UserWorkLoadOptions
    {
        public WorkLoadOption User { get; set; }
        public WorkLoadOption UserCreation { get; set; }
        public WorkLoadOption Category { get; set; }
        public WorkLoadOption Email { get; set; }
        public WorkLoadOption Calendar { get; set; }
        public WorkLoadOption Contact { get; set; }
        public WorkLoadOption Document { get; set; }
        public WorkLoadOption Task { get; set; }

        public UserWorkLoadOptions()
        {
            // User is the only entry, here or in the group, site and team options, that is marked
            // IsDefault.
            User = new WorkLoadOption()
            {
                IsDefault = true,
                SourcePermission = new PrinoVex.Web.Common.ApiPermission(),
                DestinationPermission = new PrinoVex.Web.Common.ApiPermission()
            };
            UserCreation = new WorkLoadOption()
            {
                SourcePermission = new PrinoVex.Web.Common.ApiPermission(),
                DestinationPermission = new PrinoVex.Web.Common.ApiPermission()
            };
            Email = new WorkLoadOption()
            {
                SourcePermission = new PrinoVex.Web.Common.ApiPermission(),
                DestinationPermission = new PrinoVex.Web.Common.ApiPermission()
            };
            Calendar = new WorkLoadOption()
            {
                SourcePermission = new PrinoVex.Web.Common.ApiPermission(),
                DestinationPermission = new PrinoVex.Web.Common.ApiPermission()
            };
            Contact = new WorkLoadOption()
            {
                SourcePermission = new PrinoVex.Web.Common.ApiPermission(),
                DestinationPermission = new PrinoVex.Web.Common.ApiPermission()
            };
            Document = new WorkLoadOption()
            {
                SourcePermission = new PrinoVex.Web.Common.ApiPermission(),
                DestinationPermission = new PrinoVex.Web.Common.ApiPermission()
            };
            // Category is assigned after Document even though it is declared earlier. The entries
            // are independent, so the order of these assignments does not matter.
            Category = new WorkLoadOption()
            {
                SourcePermission = new PrinoVex.Web.Common.ApiPermission(),
                DestinationPermission = new PrinoVex.Web.Common.ApiPermission()
            };
            Task = new WorkLoadOption()
            {
                SourcePermission = new PrinoVex.Web.Common.ApiPermission(),
                DestinationPermission = new PrinoVex.Web.Common.ApiPermission()
            };
        }
    }
}
