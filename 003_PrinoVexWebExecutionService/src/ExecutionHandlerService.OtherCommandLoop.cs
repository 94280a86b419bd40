/*
 * Takes handler commands off a queue and runs each one as a background task. Each task loads the
 * named standard job record, marks it running, picks a worker method by job name and resource
 * kind, and then writes back the final status and error. The running tasks are kept in
 * processingRequests under their ProcessKey, and the number of entries there is the limit on how
 * many jobs run at once. When the limit is reached, the loop waits for every tracked task to
 * finish. UpdateResources is one of those workers: it fetches provider items, maps them to
 * resource records, adds their count to the job's work totals and saves both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using PrinoVex.Web.ProviderFacade;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Repositories;
using PrinoVex.Web.ExecutionHandler;
using PrinoVex.Web.ExecutionHandler.Converter;
using PrinoVex.Web.ExecutionHandler.Helper;

namespace PrinoVex.Web.ExecutionService
{
    public partial class ExecutionHandlerService : BackgroundService
    {
        /// <summary>
        /// The outer task completes once the queue has been drained. The inner task it returns
        /// finishes when the jobs still running at that moment are done, so a caller must await
        /// both to know all work has ended.
        /// </summary>
        private async Task<Task> ProcessActiveQueue()
        {
            // Cancelling the previous source only affects tasks queued with its token that have
            // not yet started, because the job body itself never checks the token.
            tokenSource?.Cancel();
            tokenSource = new CancellationTokenSource();

            // The limit is read once for the whole pass. With zero or a negative value, the check
            // before scheduling is always true, so every dequeued command is skipped.
            int jobsPerCycles = StartupInitializer.JobProcessingSetting.ParallelJobsPerCycle;

            // A null queue gives null here, which is not false, so the loop does not run at all.
            while (RequestQueue?.IsEmpty == false)
            {
                RequestQueue.TryDequeue(out HandlerCommandParams commandParameters);

                // Each finished task removes its own entry in its finally block, so after WhenAll
                // the count drops and the wait ends. The Count > 0 guard stops this from spinning
                // when the limit is zero.
                while (processingRequests.Count > 0 && processingRequests.Count >= jobsPerCycles)
                    await Task.WhenAll(processingRequests.Values.ToList()).ConfigureAwait(false);

                // The command has already been dequeued, so skipping it here means it is not run
                // in this pass.
                if (processingRequests.Count >= jobsPerCycles) continue;

                processingRequests ??= new();
                // A job with the same ProcessKey that is still running is not started again, so
                // each key is held by one tracked job at a time.
                if (processingRequests.ContainsKey(ProcessKey(commandParameters))) continue;
                // The lambda captures this iteration's own commandParameters, because the out
                // variable is declared inside the loop body.
                processingRequests.TryAdd(ProcessKey(commandParameters), Task.Run(() =>
                {
                    IRepository repository = null;
                    StandardJob job = null;
                    Web.Common.Error error = null;
                    // This is the starting value only; every exit path below overwrites it before
                    // the finally block stores it.
                    JobStatus status = JobStatus.Completed;

                    try
                    {
                        repository = new Repository(commandParameters.Project.Name);
                        job = repository.MasterRepo.StandardJobRepo.GetbyName(commandParameters.StandardJobName, commandParameters.ResourceName);


                        // Because job stays null, the finally block writes nothing to the store,
                        // so this failure shows up only in the log.
                        if (job == null)
                        {
                            status = JobStatus.Failed;
                            logger.LogError($@"Failed to get job in GetByName.");
                            return;
                        }

                        // The running state and zeroed counters are saved before any work starts.
                        // Workers then add to CompletedWork and TotalWork from zero.
                        status = job.Status = JobStatus.Running;
                        job.CompletedWork = job.TotalWork = 0;
                        job.StartedOn = job.LastUpdatedOn = DateTime.Now;
                        repository.MasterRepo.StandardJobRepo.Update(job);

                        try
                        {
                            // Any job name or resource combination not matched here does no work
                            // and falls through to the awaiting-completion status.
                            switch (commandParameters.StandardJobName)
                            {
                                case StandardJobName.FetchSourceResources:
                                    switch (commandParameters.ResourceName)
                                    {
                                        // The first argument, true, is the asSource flag, which
                                        // UpdateResources passes on to each Create…Resource
                                        // callback.
                                        case ResourceName.USER: UpdateResources<User, UserItem>
                                                (true, commandParameters, repository, job, CreateUserResource<User, UserItem>, ResourceName.USER); break;
                                        case ResourceName.SITE: UpdateResources<Site, SiteItem>
                                                (true, commandParameters, repository, job, CreateSiteResource<Site, SiteItem>, ResourceName.SITE); break;
                                        case ResourceName.TEAM: UpdateResources<Team, TeamItem>
                                                (true, commandParameters, repository, job, CreateTeamResource<Team, TeamItem>, ResourceName.TEAM); break;
                                        case ResourceName.GROUP: UpdateResources<Web.DataProvider.Model.Master.Group, GroupItem>
                                                (true, commandParameters, repository, job, CreateGroupResource<Web.DataProvider.Model.Master.Group, GroupItem>, ResourceName.GROUP); break;
                                    }
                                    break;
                                case StandardJobName.StartExecution:
                                    switch (commandParameters.ResourceName)
                                    {
                                        // Only the user migration passes a pre-processing
                                        // callback; site, team and group pass null.
                                        case ResourceName.USER: MigrateResources<User, UserItem>(commandParameters, repository, job,
                                           new ConversionWorkLoadInfo() { WorkLoadType = WorkLoadType.DestinationUserMailBoxMigration }, ResourceName.USER, PreProcessCreateUserResource); break;
                                        case ResourceName.SITE: MigrateResources<Site, SiteItem>(commandParameters, repository, job,
                                           new ConversionWorkLoadInfo() { WorkLoadType = WorkLoadType.DestinationSiteContentMigration }, ResourceName.SITE, null); break;
                                        case ResourceName.TEAM: MigrateResources<Team, TeamItem>(commandParameters, repository, job,
                                           new ConversionWorkLoadInfo() { WorkLoadType = WorkLoadType.DestinationUserMailBoxMigration, CreateChannels = true, CreateTeams = true }, ResourceName.TEAM, null); break;
                                        case ResourceName.GROUP: MigrateResources<Web.DataProvider.Model.Master.Group, GroupItem>(commandParameters, repository, job,
                                           new ConversionWorkLoadInfo() { WorkLoadType = WorkLoadType.DestinationGroupSettingMigration, CreateTeams = true }, ResourceName.GROUP, null); break;
                                    }
                                    break;
                                case StandardJobName.DiscoverUserDataSpace:
                                    switch (commandParameters.ResourceName)
                                    {
                                        case ResourceName.USER:
                                            {
                                                // The Restore, Backup and Migration project modes
                                                // use ProcessUserMailBoxFolders with 2. Every other
                                                // mode uses UpdateUserDataSpaceInternal_Old with 3.
                                                if (commandParameters.Project.ProjectMode == ProjectMode.Restore ||
                                                    commandParameters.Project.ProjectMode == ProjectMode.Backup ||
                                                    commandParameters.Project.ProjectMode == ProjectMode.Migration)
                                                    UpdateMailBoxFolderStructure<User>(commandParameters, repository, job, 2, ProcessUserMailBoxFolders<User>);
                                                else
                                                    UpdateMailBoxFolderStructure<User>(commandParameters, repository, job, 3, UpdateUserDataSpaceInternal_Old<User>);
                                            }
                                            break;
                                        case ResourceName.SITE:
                                            {
                                                UpdateSiteDocuments(commandParameters, repository, job, 3);
                                            }
                                            break;
                                        case ResourceName.TEAM:
                                            {
                                                UpdateTeamDataSpace(commandParameters, repository, job, 2);
                                            }
                                            break;
                                        case ResourceName.GROUP:
                                                // Groups reuse the mailbox folder routine with no
                                                // per-item callback.
                                                UpdateMailBoxFolderStructure<Web.DataProvider.Model.Master.Group>(commandParameters, repository, job, 2, null);
                                            break;
                                    }
                                    break;
                                case StandardJobName.ValidateResources:
                                    switch (commandParameters.ResourceName)
                                    {
                                        // Users are validated with false and 1, while sites, teams
                                        // and groups all pass true and 2 with their own result
                                        // handler.
                                        case ResourceName.USER: ValidateContent<User, UserItem>(
                                                commandParameters, repository, job, false, 1, ProcessUserValidationResult);
                                            break;
                                        case ResourceName.SITE: ValidateContent<Site, SiteItem>(
                                                commandParameters, repository, job, true, 2, ProcessSiteValidationResult);
                                            break;
                                        case ResourceName.TEAM: ValidateContent<Team, TeamItem>(
                                                commandParameters, repository, job, true, 2, ProcessTeamValidationResult);
                                            break;
                                        case ResourceName.GROUP: ValidateContent<Web.DataProvider.Model.Master.Group, GroupItem>(
                                                commandParameters, repository, job, true, 2, ProcessGroupValidationResult);
                                            break;
                                    }
                                    break;
                                case StandardJobName.ValidateMigration:
                                    {
                                        ValidateMigration(commandParameters, repository, job);
                                    }
                                    break;
                                case StandardJobName.DeleteSharePointPartialSites:
                                    {
                                        DeleteSharePointPartialSites(commandParameters, repository, job);
                                    }
                                    break;
                                case StandardJobName.BackupDirtyItems:
                                    {
                                        BackupDirtyItems(commandParameters, repository, job);
                                    }
                                    break;
                                case StandardJobName.DeleteDirtyItems:
                                    {
                                        DeleteDirtyItems(commandParameters, repository, job);
                                    }
                                    break;
                            }
                        }
                        catch (AuthenticatorException ex)
                        {
                            // Returning from inside the try still runs the outer finally, so the
                            // Failed status and the UNAUTHORIZED error are saved to the job.
                            logger.LogError($"{AuthenticatorException.FailedToAuthenticateUser}{ex}");
                            error = new(ErrorCode.UNAUTHORIZED, ex);
                            status = JobStatus.Failed;
                            return;
                        }
                        catch (NotAnAdminException ex)
                        {
                            // An admin failure is recorded with the same UNAUTHORIZED code as a
                            // failed authentication.
                            logger.LogError($"{Resources.Resources.NotAnAdminException}{ex}");
                            logger.LogError($"{AuthenticatorException.FailedToAuthenticateUser}{ex}");
                            error = new(ErrorCode.UNAUTHORIZED, ex);
                            status = JobStatus.Failed;
                            return;
                        }
                        catch (Exception ex)
                        {
                            // Any other error from a worker ends the job as Failed with
                            // INTERNAL_SERVER_ERROR, and the remaining steps of that worker are
                            // lost.
                            logger.LogError($"{Web.Resources.Resources.FailedToValidateJobExecutionPrerequisties}{ex}");
                            error = new(ErrorCode.INTERNAL_SERVER_ERROR, ex);
                            status = JobStatus.Failed;
                            return;
                        }

                        // A worker that returns normally leaves the job awaiting completion, not
                        // completed.
                        status = JobStatus.JobAwaitingCompletion;
                    }
                    catch (Exception ex)
                    {
                        // This outer catch covers failures before dispatch: building the
                        // repository, looking up the job, and the first status update.
                        error = new(ErrorCode.INTERNAL_SERVER_ERROR, ex);
                        status = JobStatus.Failed;
                        logger.LogError($"{Web.Resources.Resources.FailedToValidateJobExecutionPrerequisties}{ex}");
                    }
                    finally
                    {
                        try
                        {
                            // The final write needs a loaded job. repository can only be non-null
                            // here because it was assigned before the job lookup.
                            if (job != null)
                            {
                                job.Status = status;
                                job.LastUpdatedOn = job.CompletedOn = DateTime.Now;
                                job.Error = error;
                                repository?.MasterRepo.StandardJobRepo.Update(job);
                            }
                        }
                        finally
                        {
                            Task task;
                            // Removing by the same key frees a slot in the concurrency limit. It
                            // happens even when job is null or the status write fails.
                            processingRequests?.TryRemove(ProcessKey(commandParameters), out task);
                        }
                    }
                }, tokenSource.Token));

                // Checking again after adding means a full set of jobs is waited on before the
                // next command is dequeued.
                if (processingRequests.Count >= jobsPerCycles)
                    await Task.WhenAll(processingRequests.Values.ToList()).ConfigureAwait(false);
            }

            // WhenAll gets a snapshot of the tasks still tracked when the queue runs dry. With
            // none left, a completed task is returned.
            return processingRequests?.Count > 0 ?
                    Task.WhenAll(processingRequests.Values.ToList()) : Task.CompletedTask;
        }


        /// <summary>
        /// ProcessResourceRecord turns one provider item into a resource, or returns null to drop
        /// it. The asSource flag is passed through to it unchanged.
        /// </summary>
        private void UpdateResources<TResource, TItem>(bool asSource, HandlerCommandParams CommandParameters,
            IRepository Repository, StandardJob job, Func<IRepository, TItem, bool, TResource> ProcessResourceRecord, ResourceName resourceName)
            where TResource : Resource, new() where TItem : ProviderItem
        {
            ModuleSettings ModuleSetting = CommandParameters.GetModuleSettings();

            // SITE uses the SharePoint provider product. USER, TEAM and GROUP all use the Teams
            // provider product.
            var ConverterInvoker = Facade.CreateSourceConverterInfo().GetProviderItemConverterInvoker(resourceName == ResourceName.SITE ?
                SharepointMigrationHelper.SharePointProviderProduct : TeamsMigrationHelper.TeamsProviderProduct, ModuleSetting);

            // Cast throws if any returned item is not a TItem. A null result from GetAllResources
            // leaves ResourceItems null.
            var ResourceItems = ConverterInvoker.GetAllResources(Facade, ModuleSetting)?.Cast<TItem>()?.ToList();

            // Returning here leaves the job's counters at the values set when it started. The
            // caller then still marks the job as awaiting completion.
            if (ResourceItems == null || ResourceItems.Count == 0)
                return;

            // Any resource name that is not USER, SITE or TEAM falls back to the group repository.
            // If the repository does not implement IResourceRepository<TResource>, `as` yields
            // null.
            IResourceRepository<TResource> ResourceRepo = resourceName switch
            {
                ResourceName.USER => Repository.MasterRepo.UserRepo as IResourceRepository<TResource>,
                ResourceName.SITE => Repository.MasterRepo.SiteRepo as IResourceRepository<TResource>,
                ResourceName.TEAM => Repository.MasterRepo.TeamRepo as IResourceRepository<TResource>,
                _ => Repository.MasterRepo.GroupRepo as IResourceRepository<TResource>
            };

            List<TResource> ResourceList = new List<TResource>();

            foreach (var ResourceItem in ResourceItems)
            {
                // Items with no UserEmailID are skipped for every resource kind, not just users.
                if (ResourceItem.UserEmailID == null)
                    continue;

                TResource resource = ProcessResourceRecord.Invoke(Repository, ResourceItem, asSource);

                if (resource == null)
                    continue;

                // Each kept record is stamped with the command's project ID before saving.
                resource.ProjectID = CommandParameters.Project.ID;
                ResourceList.Add(resource);
            }

            if (resourceName == ResourceName.SITE)
            {
                // The count of stored sites whose ID matches a mapped one is taken before the save
                // below, so only new sites add to the work totals. For example, 10 mapped sites
                // with 4 already stored and CompletedWork at 0 gives 10 - 4 = 6, so TotalWork and
                // CompletedWork both become 6.
                int existingCount = ResourceRepo.Search(x => ResourceList.Exists(y => x.ID == y.ID)).Count();
                job.TotalWork = job.CompletedWork = job.CompletedWork + (ResourceList.Count - existingCount);
            }
            else
            {
                // For users, teams and groups, every mapped record counts. For example, 25 mapped
                // records added to a CompletedWork of 0 set both totals to 25. Setting TotalWork
                // equal to CompletedWork makes the job's progress read as finished.
                job.TotalWork = job.CompletedWork = job.CompletedWork + ResourceList.Count;
            }

            // All mapped records are passed to Update in one call, including sites already in the
            // store.
            ResourceRepo.Update(ResourceList);

            job.LastUpdatedOn = DateTime.Now;
            // The job's new counters and timestamp are saved only after the resources themselves
            // have been saved.
            Repository.MasterRepo.StandardJobRepo.Update(job);
        }

    }
}
