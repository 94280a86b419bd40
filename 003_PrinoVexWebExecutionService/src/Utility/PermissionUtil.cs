/*
 * Copies validation results into the per-workload permission records of accounts, users and Team,
 * Group or Site resources, and resets those records before validation runs again. The methods walk
 * a list of option names and look each name up by reflection at run time. Names the object lacks
 * are skipped, and so are null values. In the sync methods, options that are marked for execution
 * or are default get IsRequired set and take the validated value, while the other options have
 * IsRequired cleared. Objects are changed in place and the same reference is returned, so callers
 * may ignore the return value.
 */
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model.Master;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PrinoVex.Web.ExecutionService.Utility
{
    /// <summary>
    /// Stateless helpers: there are no fields, so calls share nothing but the objects passed in.
    /// </summary>
    public static class PermissionUtil
    {
        /// <summary>
        /// Fills an account's per-workload Permission from validated results: source true takes the
        /// Read part of the matching Workload, false takes the Write part. For example, an option
        /// marked for execution whose Workload has Read.Value true and Read.IsValidationDone true
        /// ends, with source true, as required, validated and true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ProjectAuthConfig SyncProjectAuthWorkLoadOptionPermission(ProjectAuthConfig projectAuthConfig, WorkLoadPermissions workLoadPermissions, bool source)
        {
            var workLoadProps = Constants.WorkLoadOptionsProps;
            var httpWorkLoadOption = projectAuthConfig.WorkLoadOptions;
            foreach (var workLoadOption in workLoadProps)
            {
                // The option is found by name on the runtime type, so a name the options class
                // lacks gives null and is passed over rather than throwing.
                var iProperty = httpWorkLoadOption.GetType().GetProperty(workLoadOption);
                if (iProperty != null)
                {
                    var workLoadOptionValue = (ProjectAuthWorkLoadOption)iProperty.GetValue(httpWorkLoadOption);

                    // The same name must also exist on WorkLoadPermissions; the two classes are
                    // paired only by property name.
                    var iPropertyWP = workLoadPermissions.GetType().GetProperty(workLoadOption);
                    if (iPropertyWP != null && workLoadOptionValue != null)
                    {
                        // Only options that will run, or run by default, need this permission
                        // filled.
                        if (workLoadOptionValue.MarkedForExecution || workLoadOptionValue.IsDefault)
                        {
                            // npc is read without a null check, so every selected option needs a
                            // matching Workload with Read and Write set.
                            var npc = (Workload)iPropertyWP.GetValue(workLoadPermissions);
                            workLoadOptionValue.Permission.IsValidationDone = source ? npc.Read.IsValidationDone : npc.Write.IsValidationDone;
                            workLoadOptionValue.Permission.IsRequired = true;
                            workLoadOptionValue.Permission.Value = source ? npc.Read.Value : npc.Write.Value;
                        }
                        else
                        {
                            // Only IsRequired changes here; Value and IsValidationDone keep
                            // whatever they held before.
                            workLoadOptionValue.Permission.IsRequired = false;
                        }                        
                    }
                }
            }
            return projectAuthConfig;
        }

        /// <summary>
        /// Records a user's validation results on the side chosen by Source. The User and
        /// UserCreation options are marked required and validated on that side: User takes whether
        /// the user exists and UserCreation is set to true. When the user does not exist the method
        /// returns right after this, so the per-application options and ExecutionMetaData are left
        /// as they were.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static User SyncUserExecutionOptionPermissions(User user, UserMetaData userMetaData, bool Source)
        {
            string[] props = Constants.UserWorkLoadOptions;
            if (Source)
            {
                user.WorkLoadOptions.User.SourcePermission.IsValidationDone = true;
                user.WorkLoadOptions.User.SourcePermission.IsRequired = true;
                user.WorkLoadOptions.User.SourcePermission.Value = userMetaData.IsUserExists;              

                user.WorkLoadOptions.UserCreation.SourcePermission.IsValidationDone = true;
                user.WorkLoadOptions.UserCreation.SourcePermission.IsRequired = true;
                user.WorkLoadOptions.UserCreation.SourcePermission.Value = true;
            }
            else
            {
                user.WorkLoadOptions.User.DestinationPermission.IsValidationDone = true;
                user.WorkLoadOptions.User.DestinationPermission.IsRequired = true;
                user.WorkLoadOptions.User.DestinationPermission.Value = userMetaData.IsUserExists;

                user.WorkLoadOptions.UserCreation.DestinationPermission.IsValidationDone = true;
                user.WorkLoadOptions.UserCreation.DestinationPermission.IsRequired = true;
                user.WorkLoadOptions.UserCreation.DestinationPermission.Value = true;
            }
            // The application metadata is read only for an existing user.
            if (!userMetaData.IsUserExists)
            {
                return user;
            }
            UserAppMetaData userAppMetaData = userMetaData.UserAppMetaData;
            var uWol = user.WorkLoadOptions;
            // ExecutionMetaData is created when absent so the file count and folder path below
            // have somewhere to go.
            if (user.ExecutionMetaData == null)
            {
                user.ExecutionMetaData = new ExecutionMetaData();
            }
            // Only counts of zero or more are copied: FileCount 0 is stored, while -1 leaves the
            // earlier value.
            if (userMetaData.FileCount > -1)
            {
                user.ExecutionMetaData.FileCount = userMetaData.FileCount;
            }
            // A null or empty path keeps the stored one.
            if (!String.IsNullOrEmpty(userMetaData.FolderPath))
            {
                user.ExecutionMetaData.FolderPath = userMetaData.FolderPath;
            }
            // Each name in Constants.UserWorkLoadOptions must exist on both WorkLoadOptions and
            // UserAppMetaData; a name missing from either, or a null option, is skipped.
            foreach (var uWOption in props)
            {
                var uPropWol = uWol.GetType().GetProperty(uWOption);
                if (uPropWol != null)
                {
                    WorkLoadOption uWolValue = (WorkLoadOption)uPropWol.GetValue(uWol, null);
                    var uPropApp = userAppMetaData.GetType().GetProperty(uWOption);
                    if (uPropApp != null && uWolValue != null)
                    {
                        if (uWolValue.MarkedForExecution || uWolValue.IsDefault)
                        {
                            // A null AppMetaData still counts as validated, with value false;
                            // otherwise its Enabled.Value decides the permission.
                            AppMetaData uAppMeta = (AppMetaData)uPropApp.GetValue(userAppMetaData);
                            if (Source)
                            {
                                uWolValue.SourcePermission.IsValidationDone = true;
                                uWolValue.SourcePermission.IsRequired = true;
                                uWolValue.SourcePermission.Value = uAppMeta != null ? uAppMeta.Enabled.Value : false;
                            }
                            else
                            {
                                uWolValue.DestinationPermission.IsValidationDone = true;
                                uWolValue.DestinationPermission.IsRequired = true;
                                uWolValue.DestinationPermission.Value = uAppMeta != null ? uAppMeta.Enabled.Value : false;
                            }
                        }
                        else
                        {
                            // Both sides are cleared here whatever Source is, while the selected
                            // branch above touches only one side.
                            uWolValue.SourcePermission.IsRequired = false;
                            uWolValue.DestinationPermission.IsRequired = false;
                        }
                    }
                }
            }
            return user;
        }

        /// <summary>
        /// Copies MarkedForExecution from the project's option onto the resource's option of the
        /// same name. When asked, it also replaces the resource's source or destination permission,
        /// or both, with a new ApiPermission so that side is validated again. The resource is
        /// dynamic and only needs a WorkLoadOptions property that converts to WorkLoadOptions at
        /// run time.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static dynamic SyncResourceWorkLoadOptionsWithProjectOptions(dynamic resource, Project project, bool RestSourcePermission, bool RestDestinationPermission)
        {
            var props = Constants.WorkLoadOptionsProps;
            WorkLoadOptions resourceOptions = resource.WorkLoadOptions;
            WorkLoadOptions projectOptions = project.WorkLoadOptions;
            foreach (var prop in props)
            {
                var iPropertyResourceOption = resourceOptions.GetType().GetProperty(prop);
                var iPropertyProejctOption = projectOptions.GetType().GetProperty(prop);
                if (iPropertyResourceOption != null && iPropertyProejctOption != null)
                {
                    var resourceOption = (WorkLoadOption)iPropertyResourceOption.GetValue(resourceOptions);
                    var projectOption = (WorkLoadOption)iPropertyProejctOption.GetValue(projectOptions);

                    // Only the resource's option is null-checked; projectOption is read directly,
                    // so the project needs a value for each option the resource has.
                    if (resourceOption != null)
                    {
                        resourceOption.MarkedForExecution = projectOption.MarkedForExecution;
                        if (RestSourcePermission)
                        {
                            // The new object drops earlier results and carries whatever the
                            // ApiPermission constructor sets.
                            resourceOption.SourcePermission = new ApiPermission();
                        }
                        if (RestDestinationPermission)
                        {
                            resourceOption.DestinationPermission = new ApiPermission();
                        }
                    }
                }
            }
            return resource;
        }

        /// <summary>
        /// Every permission of each account is cleared and left to be validated again, whichever
        /// side the accounts are on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<ProjectAuthConfig> ResetProjectAuthWorkLoadPermissions(List<ProjectAuthConfig> projectAuthConfigs, bool Source)
        {
            // Each account goes through the single-config overload with IsValidationDone left at
            // false, and the same list is returned.
            foreach (var projectAuthConfig in projectAuthConfigs)
            {
                ResetProjectAuthWorkLoadPermissions(projectAuthConfig);                
            }
            return projectAuthConfigs;
        }

        /// <summary>
        /// Replaces the Permission of each non-null option named in Constants.WorkLoadOptionsProps
        /// with a new ApiPermission whose only field set here is IsValidationDone. Unlike the sync
        /// methods it ignores MarkedForExecution and IsDefault, so unselected options are reset
        /// too.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ProjectAuthConfig ResetProjectAuthWorkLoadPermissions(ProjectAuthConfig projectAuthConfig, bool IsValidationDone = false)
        {
            var workLoadProps = Constants.WorkLoadOptionsProps;
            var httpWorkLoadOption = projectAuthConfig.WorkLoadOptions;
            foreach (var workLoadOption in workLoadProps)
            {
                var iProperty = httpWorkLoadOption.GetType().GetProperty(workLoadOption);
                if (iProperty != null)
                {
                    var workLoadOptionValue = (ProjectAuthWorkLoadOption)iProperty.GetValue(httpWorkLoadOption);
                    if (workLoadOptionValue != null)
                    {
                        workLoadOptionValue.Permission = new ApiPermission { IsValidationDone = IsValidationDone };
                    }
                }
            }
            return projectAuthConfig;
        }

        /// <summary>
        /// Marks a Team, Group or Site resource as validated on one side and gives that side's
        /// child options the value IsValid. The parent option's permission is set to true whatever
        /// IsValid is; only the child options carry IsValid.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SyncResourceExecutionOptionPermissions(dynamic resource, bool IsSource, bool IsValid)
        {
            string[] props = null;
            ApiPermission Source = null;
            ApiPermission Destination = null;
            WorkLoadOptions rsWol = resource.WorkLoadOptions;
            // The runtime type of the dynamic resource picks both the child option names and the
            // parent option whose permissions are set.
            if (resource is Team)
            {
                props = new string[] {"TeamUser", "TeamMail", "TeamOneDrive", "TeamGoogleDrive"};
                Source = rsWol.Team.SourcePermission;
                Destination = rsWol.Team.DestinationPermission;
            }
            else if (resource is Group)
            {
                props = new string[] { "GroupMail", "GroupUser"};
                Source = rsWol.Group.SourcePermission;
                Destination = rsWol.Group.DestinationPermission;
            }
            else if (resource is Site)
            {
                props = new string[] { "SiteCollection", "DummyPoint", "ListDocumentLibrary", "Calendar", "Generic" };
                Source = rsWol.Site.SourcePermission;
                Destination = rsWol.Site.DestinationPermission;
            }
            // IsSource picks the side; the other side's parent permission is left alone.
            if (IsSource)
            {
                Source.IsRequired = true;
                Source.IsValidationDone = true;
                Source.Value = true;
            }
            else
            {
                Destination.IsRequired = true;
                Destination.IsValidationDone = true;
                Destination.Value = true;
            }
            // A child name missing from WorkLoadOptions, or holding null, is skipped.
            foreach (var prop in props)
            {
                var propInfo = rsWol.GetType().GetProperty(prop);
                if (propInfo != null)
                {
                    var rsWolValue = (WorkLoadOption)propInfo.GetValue(rsWol, null);
                    if (rsWolValue != null)
                    {
                        if (rsWolValue.MarkedForExecution || rsWolValue.IsDefault)
                        {
                            if (IsSource)
                            {
                                rsWolValue.SourcePermission.IsValidationDone = true;
                                rsWolValue.SourcePermission.IsRequired = true;
                                rsWolValue.SourcePermission.Value = IsValid;
                            }
                            else
                            {
                                rsWolValue.DestinationPermission.IsValidationDone = true;
                                rsWolValue.DestinationPermission.IsRequired = true;
                                rsWolValue.DestinationPermission.Value = IsValid;
                            }
                        }
                        else
                        {
                            // Both sides' IsRequired are cleared, whichever side was requested.
                            rsWolValue.SourcePermission.IsRequired = false;
                            rsWolValue.DestinationPermission.IsRequired = false;
                        }
                    }
                }
            }
        }
    }
}
