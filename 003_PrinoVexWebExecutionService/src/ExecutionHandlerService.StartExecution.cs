/*
 * Runs one scheduled job for a project: it marks the project as in progress, reuses or builds a
 * resource handler, records a project job, and then starts the handler with options read from the
 * job's configuration. Handlers are cached in _instancesClassHolder under a key made of the
 * project name, the background-task subfolder and the job's resource name. In this code, both the
 * lookup and the insert take _SyncRoot. The handler is held as dynamic, so Initialize,
 * ReloadSettings, SetHandlerContext and Start are bound at run time. Whether start succeeds or
 * throws, the project ends in the ExecutionCompleted state.
 */
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;
using Quartz.Impl;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Repositories;
using PrinoVex.Web.EmbeddedContent.Service;
using PrinoVex.Web.ExecutionHandler;
using PrinoVex.Web.ExecutionService.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using DataModel = PrinoVex.Web.DataProvider.Model;

namespace PrinoVex.Web.ExecutionService
{
    public partial class ExecutionHandlerService : BackgroundService
    {
        /// <summary>
        /// NoInlining keeps this method as its own frame in stack traces rather than letting it be
        /// merged into its caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartProcessing(HandlerCommandParams commandParameters, IRepository iRepository, StandardJob job)
        {
            var project = commandParameters.Project;
            // The in-progress state is saved before any handler work, so the project shows as
            // running while the handler is built and started; both exit paths below overwrite it
            // with ExecutionCompleted.
            project.State = DataModel.ProjectState.ExecutionInprogress;
            iRepository.MasterRepo.ProjectRepo.Update(project);
            try
            {
                //Check for specific process handler path
                var pathKey = project.Name + EmbeddedProcessHandlerFactory.BackGroundTaskSubFolder() + job.ResourceName.ToString();
                // A hit means a handler for this key is left from an earlier run; the miss branch
                // builds and caches a new one, while the hit branch only reloads its settings.
                dynamic processPackageInfo = GetProcessHandlerPackageInfoForKey(pathKey);
                    //Do the processing
                    if (processPackageInfo == null)
                {
                    // Facades are built only for a new handler, from the project's default auth
                    // configs and its source and destination types; this code gives a cached
                    // handler no new facades.
                    var sourceProviderFacade = ProviderFacadesUtil.GetInitializedProviderFacade(commandParameters.Project.GetDefaultSourceAuthConfig(), commandParameters.Project.SourceType);
                    var destinationProviderFacade = ProviderFacadesUtil.GetInitializedProviderFacade(commandParameters.Project.GetDefaultDestinationAuthConfig(), commandParameters.Project.DestinationType);
                    switch (project.ProjectMode)
                    {
                        // GVaultDownloader mode ignores the resource name and uses the Google
                        // Vault handler with user types.
                        case DataModel.ProjectMode.GVaultDownloader:
                            processPackageInfo = new GoogleVaultHandler<User, UserJob>((int)commandParameters.Project.ID, sourceProviderFacade, destinationProviderFacade, iRepository);
                            break;
                        default:
                            // Other modes pick the handler's entity and job types from the
                            // command's resource name.
                            switch (commandParameters.ResourceName)
                            {
                                case Common.ResourceName.User:
                                    // User projects in REVIEW UI mode get the live-processing
                                    // handler; any other UI mode gets the plain handler with a
                                    // null last argument.
                                    if (project.ProjectUIMode == DataModel.ProjectUIMode.REVIEW)
                                    {
                                        processPackageInfo = new LiveProcessingHandler<User, UserJob>((int)commandParameters.Project.ID, sourceProviderFacade, destinationProviderFacade, iRepository);
                                    }
                                    else
                                    {
                                        processPackageInfo = new Handler<User, UserJob>((int)commandParameters.Project.ID, sourceProviderFacade, destinationProviderFacade, iRepository, null);
                                    }
                                    break;
                                case Common.ResourceName.Site:
                                    processPackageInfo = new Handler<Site, SiteJob>((int)commandParameters.Project.ID, sourceProviderFacade, destinationProviderFacade, iRepository, null);
                                    break;
                                case Common.ResourceName.Team:
                                    processPackageInfo = new Handler<Team, TeamJob>((int)commandParameters.Project.ID, sourceProviderFacade, destinationProviderFacade, iRepository, null);
                                    break;
                                case Common.ResourceName.Group:
                                    processPackageInfo = new Handler<Group, GroupJob>((int)commandParameters.Project.ID, sourceProviderFacade, destinationProviderFacade, iRepository, null);
                                    break;
                                default:
                                    break;
                            }
                            break;
                    }

                    // Initialize runs once, before the handler is cached, so later runs that find
                    // it take the else branch and call ReloadSettings instead.
                    processPackageInfo.Initialize();
                    lock (_SyncRoot) _instancesClassHolder.Add(pathKey, processPackageInfo);
                }
                else
                {
                    // A reused handler reloads its project settings before it is given a new
                    // context and started again.
                    processPackageInfo.ReloadSettings();
                }

                    // When the command has no context, SetHandlerContext is skipped and this code
                    // leaves the handler's context as it was.
                    if (commandParameters.Context != null)
                    {
                        processPackageInfo.SetHandlerContext(commandParameters.Context);
                    }

                    // Read before the active job is found or inserted, so it is the last job from
                    // earlier runs in the order Search returns; only the default execution type
                    // uses it.
                    var lastJob = iRepository.MasterRepo.ProjectJobRepo.Search(item => item.ProjectID == commandParameters.Project.ID).LastOrDefault();
                    //Update the job to support single process

                    var processJob = iRepository.MasterRepo.ProjectJobRepo.Get(item => item.ProjectID == commandParameters.Project.ID
                        && item.Status != DataModel.ExecutionStatus.Stopped
                        && item.Status != DataModel.ExecutionStatus.Error
                        && item.Status != DataModel.ExecutionStatus.Completed);
                    // An active job is one not Stopped, Error or Completed. If one exists, it is
                    // resumed with a new start time and context; otherwise a new Inprogress job is
                    // inserted, spanning the project's From up to now.
                    if (processJob == null)
                    {
                        processJob = new ProjectJob()
                        {
                            ProjectID = commandParameters.Project.ID,
                            From = commandParameters.Project.From,
                            To = DateTime.Now,
                            Status = DataModel.ExecutionStatus.Inprogress,
                            StartedOn = DateTime.Now,
                            HandlerContext = commandParameters.Context
                        };
                        iRepository.MasterRepo.ProjectJobRepo.Insert(processJob);
                    }
                    else
                    {
                        processJob.StartedOn = DateTime.Now;
                        processJob.HandlerContext = commandParameters.Context;
                        iRepository.MasterRepo.ProjectJobRepo.Update(processJob);
                    }

                    // processJob.ID is read here after the Insert or Update above, so the handler
                    // is started against the job just recorded.
                    HandlerStartParams startParams = new HandlerStartParams
                    {
                        ProjectID = (int)commandParameters.Project.ID,
                        ProjectJobID = (int)processJob.ID
                    };
                    // An empty or null configuration leaves only the two IDs set, so the handler
                    // starts with no resource list and no flags.
                    if (!string.IsNullOrEmpty(job.JobConfiguration))
                    {
                        dynamic jobConfigurationJson = JObject.Parse(job.JobConfiguration);
                        // Through dynamic, the ExecutionType token is converted to the enum at run
                        // time; ResourceIDList is read for every type, including the default case
                        // that does not use it.
                        DataModel.ExecutionType executionType = jobConfigurationJson.ExecutionType;
                        List<long> resourceProcessID = jobConfigurationJson.ResourceIDList.ToObject<List<long>>();
                        switch (executionType)
                        {
                            // For example, ExecutionType ReRunFailed with ResourceIDList [4, 7]
                            // gives FailedItemsRetry true and ResourceIDList {4, 7}.
                            case DataModel.ExecutionType.ReRunFailed:
                                startParams.FailedItemsRetry = true;
                                startParams.ResourceIDList = resourceProcessID.ToArray();
                                break;
                            case DataModel.ExecutionType.SELECTED_ITEMS_RESTART:
                                // SELECTED_ITEMS_RESTART differs from SELECTED_ITEMS_RUN only by
                                // also ignoring the start date offset.
                                startParams.IgnoreStartDateOffSet = true;
                                startParams.ResourceIDList = resourceProcessID.ToArray();
                                break;
                            case DataModel.ExecutionType.SELECTED_ITEMS_RUN:
                                startParams.ResourceIDList = resourceProcessID.ToArray();
                                break;
                            default:
                                // For any other type, the start date offset is ignored only when
                                // the previous job ended Completed; for example, a previous job in
                                // Error keeps the offset.
                                if (lastJob != null && lastJob.Status == DataModel.ExecutionStatus.Completed)
                                {
                                    startParams.IgnoreStartDateOffSet = true;
                                }
                                break;
                        }
                    }
                    processPackageInfo.Start(startParams);                    
                    // ExecutionCompleted is saved once Start returns.
                    project.State = DataModel.ProjectState.ExecutionCompleted;
                    iRepository.MasterRepo.ProjectRepo.Update(project);
            }
            catch (Exception)
            {
                // The failure path saves the same ExecutionCompleted state so the project is not
                // left in progress, then rethrows with the original stack trace.
                if (project != null)
                {
                    project.State = DataModel.ProjectState.ExecutionCompleted;
                    iRepository.MasterRepo.ProjectRepo.Update(project);
                }
                throw;
            }
        }

        /// <summary>
        /// The handler built earlier for this project, task folder and resource, or null.
        /// </summary>
        private object GetProcessHandlerPackageInfoForKey(string pathKey)
        {
            // Returns null on a miss; the lookup takes the same _SyncRoot lock as the insert in
            // StartProcessing.
            lock (_SyncRoot) return _instancesClassHolder.TryGetValue(pathKey, out var handler) ? handler : null;
        }
    }
}
