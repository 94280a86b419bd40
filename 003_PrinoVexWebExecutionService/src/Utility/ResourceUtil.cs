/*
 * Computes permission-validation status and selection counts for migration resources, and runs
 * source and destination validation for a single user. All of the generic methods get their
 * repository the same way: they build a ResourceDBParam for the resource type and ask the master
 * repository for a matching resource repository. Reflection matches workload option names in both
 * the project and the resource options and compares them. ValidateUser fills a user's permission
 * flags through provider facades and then calls GetResourceValidStatus to derive the final status.
 * SetResourceMarkForExecution ends by calling GetResourceCount so the caller gets fresh counts
 * after the write.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Linq;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.ExecutionService.Model;
using PrinoVex.Web.DataProvider.Repositories;
using System.Linq.Expressions;
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.Common;
using PrinoVex.Web.ProviderFacade;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Web.ExecutionService.Utility
{
    public static class ResourceUtil
    {

        /// <summary>
        /// 
        /// Checks if all the resources are validated and returns validation status and email ids
        /// for provided WorkLoadOptionsProps and project
        /// 
        /// </summary>
        public static dynamic ExecuteResourceValidationStatus<TResource>(string[] WorkLoadOptionsProps, IRepository Repository)
            where TResource : Resource
        {
            // AllValid also stops paging, so the scan ends after the first page that holds any
            // failing resource.
            bool AllValid = true;
            int SelectedCount = 0;
            int TotalCount = 0;
            List<string> EmailIDs = new List<string>();

            PagedList<TResource> list = null;
            PagingParams PagingParams = new PagingParams() { PageNumber = 1, PageSize = 500 };
            FilterParams FilterParams = new FilterParams();


            ResourceDBParam dBParam = DataProviderHelper.PrepareResourceDBParam<TResource>();

            IResourceRepository<TResource> ResourceRepo = Repository.MasterRepo.GetResourceRepo<TResource>(dBParam);
            Project project = Repository.MasterRepo.ProjectRepo.GetDefaultProject();
            WorkLoadOptions ProjectWorkLoadOptions = project.WorkLoadOptions;

            // Pages hold 500 marked resources each. For example, with 1200 marked resources and a
            // failure on page 1, only page 1 is read, so TotalCount is at most 500 and EmailIDs
            // lists only failures from that page.
            do
            {

                list = ResourceRepo.GetMarkedForExecution(project.ID, PagingParams, FilterParams);
                if (list == null)
                    break;

                foreach (TResource Resource in list.Items)
                {
                    TotalCount++;
                    // Users whose options skip license validation count as validated and skip the
                    // permission checks entirely.
                    if (Resource is User && ((Resource as User).Options.IgnoreIicenseValidation))
                    {
                        SelectedCount++; continue;
                    }

                    WorkLoadOptions ResourceWorkLoadOptions = Resource.WorkLoadOptions;

                    // Option names that are missing from either options type are skipped, because
                    // GetProperty returns null for them.
                    foreach (string WorkLoadOptionsProp in WorkLoadOptionsProps)
                    {

                        PropertyInfo ResourcePropInfo = ResourceWorkLoadOptions.GetType().GetProperty(WorkLoadOptionsProp);
                        PropertyInfo ResourceProjectPropInfo = ProjectWorkLoadOptions.GetType().GetProperty(WorkLoadOptionsProp);

                        if (ResourcePropInfo != null && ResourceProjectPropInfo != null)
                        {

                            WorkLoadOption ResourceWorkLoadOption = (WorkLoadOption)ResourcePropInfo.GetValue(ResourceWorkLoadOptions, null);
                            WorkLoadOption ProejctWorkLoadOption = (WorkLoadOption)ResourceProjectPropInfo.GetValue(ProjectWorkLoadOptions, null);

                            // Options are only checked when the project has them as default or
                            // marked for execution, and only the permissions the project requires
                            // are checked.
                            if (ProejctWorkLoadOption.IsDefault || ProejctWorkLoadOption.MarkedForExecution)
                            {
                                if (ProejctWorkLoadOption.SourcePermission.IsRequired)
                                {
                                    if (!ResourceWorkLoadOption.SourcePermission.IsValidationDone
                                        || !ResourceWorkLoadOption.SourcePermission.Value)
                                    {
                                        AllValid = false;
                                        EmailIDs.Add(Resource.SourceEmailID);
                                        // The break leaves the option loop, so a failing resource
                                        // adds its source email once and no further options are
                                        // checked for it.
                                        break;
                                    }
                                }

                                if (ProejctWorkLoadOption.DestinationPermission.IsRequired)
                                {
                                    if (!ResourceWorkLoadOption.DestinationPermission.IsValidationDone
                                        || !ResourceWorkLoadOption.DestinationPermission.Value)
                                    {
                                        AllValid = false;
                                        // Another resource with the same source email may already
                                        // be listed, so the address is only added when absent.
                                        if (EmailIDs.Contains(Resource.SourceEmailID))
                                            break;
                                        EmailIDs.Add(Resource.SourceEmailID);
                                        break;
                                    }
                                }

                            }
                        }
                    }

                }

                PagingParams.PageNumber++;
            } while (list.Pages.HasNextPage && AllValid == true);

            // This count uses the repository over all resources marked for execution, independent
            // of how far the paging loop got.
            var ResultSelectedCount = ResourceRepo.GetCount(XR => XR.MarkedForExecution == true);
            // The TotalCount field holds the repository count of marked resources, SelectedCount
            // holds how many were scanned, and ValidatedCount holds how many were skipped as
            // license-exempt.
            var ResultObj = new { TotalCount = ResultSelectedCount, SelectedCount = TotalCount, ValidatedCount = SelectedCount };

            return new { Ressult = ResultObj, BadResourcesEmailIDs = EmailIDs, AllValid = AllValid };
        }

        /// <summary>
        /// 
        /// Returns current validation status of a particular resource as per project
        /// 
        /// </summary>
        public static ResourceValidationStatus GetResourceValidStatus(string[] WorkLoadOptionsProps, WorkLoadOptions projectWorkLoadOptions, WorkLoadOptions resourceWorkLoadOptions)
        {
            // Checking stops at the first failing option. An empty name list, or names that match
            // no property, give Successfull.
            foreach (string WorkLoadOptionsProp in WorkLoadOptionsProps)
            {
                PropertyInfo ResourcePropInfo = resourceWorkLoadOptions.GetType().GetProperty(WorkLoadOptionsProp);
                PropertyInfo ResourceProjectPropInfo = projectWorkLoadOptions.GetType().GetProperty(WorkLoadOptionsProp);

                if (ResourcePropInfo != null && ResourceProjectPropInfo != null)
                {

                    WorkLoadOption ResourceWorkLoadOption = (WorkLoadOption)ResourcePropInfo.GetValue(resourceWorkLoadOptions, null);
                    WorkLoadOption ProejctWorkLoadOption = (WorkLoadOption)ResourceProjectPropInfo.GetValue(projectWorkLoadOptions, null);

                    // These are the same rules as in ExecuteResourceValidationStatus. A permission
                    // fails when the project requires it and the resource's check is either not
                    // done yet or returned false.
                    if (ProejctWorkLoadOption.IsDefault || ProejctWorkLoadOption.MarkedForExecution)
                    {
                        if (ProejctWorkLoadOption.SourcePermission.IsRequired)
                        {
                            if (!ResourceWorkLoadOption.SourcePermission.IsValidationDone
                                || !ResourceWorkLoadOption.SourcePermission.Value)
                            {
                                return ResourceValidationStatus.Failed;
                            }
                        }

                        if (ProejctWorkLoadOption.DestinationPermission.IsRequired)
                        {
                            if (!ResourceWorkLoadOption.DestinationPermission.IsValidationDone
                                || !ResourceWorkLoadOption.DestinationPermission.Value)
                            {
                                return ResourceValidationStatus.Failed;
                            }
                        }

                    }
                }
            }

            return ResourceValidationStatus.Successfull;
        }

        /// <summary>
        /// 
        /// Sets resource for migration and return current mark for execution count 
        /// 
        /// </summary>
        public static ResourceCounts SetResourceMarkForExecution<TResource>(bool MarkForExecution, FilterParams FilterParams, IRepository Repository)
            where TResource : Resource
        {
            ResourceDBParam dBParam = DataProviderHelper.PrepareResourceDBParam<TResource>();

            IResourceRepository<TResource> ResourceRepo = Repository.MasterRepo.GetResourceRepo<TResource>(dBParam);

            PagingParams PagingParams = new PagingParams() { PageNumber = 1, PageSize = 500 };
            PagedList<TResource> list = null;
            // Matching resources are gathered with their new flag first and written only after
            // every page has been read.
            List<TResource> PendingResources = new List<TResource>();
            do
            {
                list = ResourceRepo.GetAll(PagingParams, FilterParams);

                foreach (TResource Resource in list.Items)
                {
                    //team is not suppose to be selected
                    if (Resource as Team != default && (Resource as Team).ResourceStatus == ResourceStatus.TeamMember) continue;

                    // group team is not suppose to be selected
                    if (Resource as Group != default && (Resource as Group).IsTeam) continue;

                    Resource.MarkedForExecution = MarkForExecution;

                    PendingResources.Add(Resource);
                }

                PagingParams.PageNumber++;

            } while (list.Pages.HasNextPage);

            // All pages are read before any write, so the filtered set does not change while
            // paging. Writes are made in batches of 500, and the leftover is written at the end.
            List<TResource> MigratingResources = new List<TResource>();
            foreach (TResource Resource in PendingResources)
            {
                MigratingResources.Add(Resource);

                // The modulo holds because the list is cleared after each write. For example, 1203
                // pending resources give writes at 500 and 1000, then a final write of 203.
                if (MigratingResources.Count % 500 == 0)
                {
                    ResourceRepo.Update(MigratingResources);
                    MigratingResources.Clear();
                }
            }

            if (MigratingResources.Count > 0)
                ResourceRepo.Update(MigratingResources);

            // The counts are read again after the updates, so they reflect the new marks.
            return GetResourceCount<TResource>(FilterParams, Repository);

        }

        /// <summary>
        /// 
        /// Returns current migration resource count
        /// 
        /// </summary>
        public static ResourceCounts GetResourceCount<TResource>(FilterParams FilterParams, IRepository Repository)
            where TResource : Resource
        {

            ResourceDBParam dBParam = DataProviderHelper.PrepareResourceDBParam<TResource>();
            IResourceRepository<TResource> ResourceRepo = Repository.MasterRepo.GetResourceRepo<TResource>(dBParam);
            // Filters is a list of key/value pairs parsed from FilterQuery. Only the first
            // MarkedForExecution entry is taken out.
            List<KeyValuePair<string, string>> Filters = Helper.DecodeFilterString(FilterParams.FilterQuery);

            int FilterCount = 0;
            int SelectedFilterCount = 0;

            // remove marked for execution filter and calculate appropiate count
            KeyValuePair<string, string> MarkedForExeUserKeyValuePair = Filters.FirstOrDefault(Filter => Filter.Key == "MarkedForExecution");
            // A KeyValuePair with a string key defaults to a null Key, so this tests whether a
            // MarkedForExecution filter was found.
            if (MarkedForExeUserKeyValuePair.Key != default)
            {
                Filters.Remove(MarkedForExeUserKeyValuePair);
                StringBuilder FilterBuilder = new StringBuilder(1024);
                // The remaining filters are rebuilt as Key==Value joined by semicolons. For
                // example, "Name==a;MarkedForExecution==true" becomes "Name==a", so both filtered
                // counts ignore the selection state.
                foreach (var Filter in Filters)
                    if (FilterBuilder.Length == 0)
                        FilterBuilder.Append(Filter.Key + "==" + Filter.Value);
                    else
                        FilterBuilder.Append(";" + Filter.Key + "==" + Filter.Value);
                FilterParams UpdatedFilterParam = new FilterParams() { FilterQuery = FilterBuilder.ToString() };

                SelectedFilterCount = ResourceRepo.GetCount(XR => XR.MarkedForExecution == true, UpdatedFilterParam);
                // Passing null as the predicate counts every resource that matches the filter, not
                // only the selected ones.
                FilterCount = ResourceRepo.GetCount(null, UpdatedFilterParam);
            }
            else
            {
                SelectedFilterCount = ResourceRepo.GetCount(XR => XR.MarkedForExecution == true, FilterParams);
                FilterCount = ResourceRepo.GetCount(null, FilterParams);
            }

            // TotalResources and SelectedResources ignore the filter and count across the whole
            // repository.
            return new ResourceCounts()
            {
                TotalResources = ResourceRepo.GetCount(),
                SelectedResources = ResourceRepo.GetCount(XR => XR.MarkedForExecution == true),

                TotalResourcesForFilter = FilterCount,
                SelectedResourcesForFilter = SelectedFilterCount
            };
        }

        /// <summary>
        /// 
        /// Execute user validation for projects
        /// 
        /// </summary>
        public static void ValidateUser(ResourceValidateContext<User, UserItem> Context, ILogger Logger)
        {

            // Any exception is logged and swallowed, so callers get no failure signal and the user
            // keeps whatever state it had reached.
            try
            {


                User User = Context.Resource;
                UserMetaData MetaData = null;

                // apply default worload first and bind respective project workload later
                User.WorkLoadOptions = new WorkLoadOptions().InitaializeUserWorkLoad();
                User = PermissionUtil.SyncResourceWorkLoadOptionsWithProjectOptions(User, Context.Project, false, false);

                if (Context.DestinationEmailIDSameAsSource)
                {
                    User.DestinationEmailID = User.SourceEmailID;
                }


                #region Source validation
                IProviderFacade SourceFacade = Context.SourceFacade;
                // The mailbox mode must be set on the facade before the metadata lookup that uses
                // it.
                SetProviderResourceContext(SourceFacade, Context.Project.SourceType);

                MetaData = ProviderFacadesUtil.GetUserMetaData(SourceFacade, User.SourceEmailID, User.SourcePassword, User);

                // A null metadata result means the source check failed. The permission is recorded
                // as done, required and false, so GetResourceValidStatus reports Failed when the
                // project requires it.
                if (MetaData == null)
                {
                    Logger.LogError(@"Source permission failed for email ");
                    User.WorkLoadOptions.User.SourcePermission.IsValidationDone = true;
                    User.WorkLoadOptions.User.SourcePermission.IsRequired = true;
                    User.WorkLoadOptions.User.SourcePermission.Value = false;
                }
                else
                {
                    // Update source internal id seperately before we make any changes
                    if (MetaData.IsUserExists)
                        User.SourceInternalID = SourceFacade
                            .ReadUser(new ProviderSelect(User.SourceEmailID))
                            ?.UserInternalID;

                    // This takes the first auth config, so the project needs at least one. The ID
                    // is only copied when UserInternalID is the empty string; a null value does
                    // not match.
                    if (Context.Project.SourceAuthConfigs[0].AuthConfig.IsLiveMailbox && User.UserInternalID == "")
                    {
                        User.UserInternalID = User.SourceInternalID;
                    }

                    User = PermissionUtil.SyncUserExecutionOptionPermissions(User, MetaData, true);
                }
                // Source results are saved here, before destination validation starts.
                Context.Repository.MasterRepo.UserRepo.Update(User);

                #endregion

                #region Destination Validation

                IProviderFacade DestinationFacade = Context.DestinationFacade;
                SetProviderResourceContext(DestinationFacade, Context.Project.DestinationType);

                // The destination lookup uses DestinationEmailID, which the step above may have
                // set to the source address.
                MetaData = ProviderFacadesUtil.GetUserMetaData(DestinationFacade, User.DestinationEmailID, User.DestinationPassword, User);

                if (MetaData == null)
                {
                    Logger.LogError(@"Destination permission failed for email ");
                    User.WorkLoadOptions.User.DestinationPermission.IsValidationDone = true;
                    User.WorkLoadOptions.User.DestinationPermission.IsRequired = true;
                    User.WorkLoadOptions.User.DestinationPermission.Value = false;
                }
                else
                {

                    if (MetaData.IsUserExists)
                    {
                        User.DestinationInternalID = DestinationFacade
                            .ReadUser(new ProviderSelect(User.DestinationEmailID))
                            ?.UserInternalID;

                        // An existing destination user is reset to Unmigrated unless a migration
                        // is already in progress.
                        if (User.ResourceStatus != ResourceStatus.Migrating)
                            User.ResourceStatus = ResourceStatus.Unmigrated;
                    }


                    User = PermissionUtil.SyncUserExecutionOptionPermissions(User, MetaData, false);
                }

                #endregion


                // The final status is derived from the project's user workload options against the
                // permissions filled in above.
                User.ResourceValidationStatus = GetResourceValidStatus(
                                                        Constants.UserWorkLoadOptions,
                                                        Context.Project.WorkLoadOptions,
                                                        User.WorkLoadOptions);
            }
            catch (Exception e)
            {
                Logger.LogError(@"User validation failed " + e);
            }


        }

        /// <summary>
        /// 
        /// Sets mailbox mode of the provider facade as per provider type
        /// 
        /// </summary>
        private static void SetProviderResourceContext(IProviderFacade Facade, ProviderType FacadeType)
        {
            // ExchangeAdminAPI facades work on the online archive mailbox. Every other provider
            // type gets the primary mailbox.
            if (Facade != default && FacadeType == ProviderType.ExchangeAdminAPI)
            {
                Facade.SetUserProviderResourceContext(
                        new ProviderResourceContext()
                        {
                            MailboxMode = MailboxMode.OnlineArchive
                        }
                    );
                return;
            }

            Facade.SetUserProviderResourceContext(
                    new ProviderResourceContext()
                    {
                        MailboxMode = MailboxMode.Primary
                    }
                );
        }

    }
}
