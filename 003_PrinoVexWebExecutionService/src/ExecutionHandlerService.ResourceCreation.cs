using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.DataProvider.Repositories;
using PrinoVex.Web.ProviderFacade;
using PrinoVex.Web.Common;
using PrinoVex.Web.ExecutionHandler;
using PrinoVex.Web.ExecutionHandler.Converter;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Reflection;
using System.Net.Http.Headers;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Configuration;

namespace PrinoVex.Web.ExecutionService
{
    public partial class ExecutionHandlerService : BackgroundService
    {
#if OTHER_QUEUE_LOOP
        // Another version of the command loop, kept out of the build: the loop built is the one in
        // ExecutionHandlerService.cs.
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            await ProcessCommands(stoppingToken);
        }

        private async Task ProcessCommands(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // GetControlCommand runs on a thread-pool thread so this loop awaits it
                    // instead of blocking on it.
                    var commandParameters = await Task.Run(() => _handler.GetControlCommand());
                    if (commandParameters == null)
                    {
                        _logger.LogError("Not able to read command");
                        // A null command logs the error and goes straight to the next poll.
                        continue;
                    }

                    Task JobQueueTask = null;
                    switch (commandParameters.Command)
                    {
                        case Commands.ExecuteStandardJob:
                            if (commandParameters.Parameters.StandardJobName.HasValue)
                            {
                                lock (_StaticLock)
                                {
                                    if (_blockingTask.TryGetValue(BuildKey(commandParameters.Parameters), out var Execution))
                                    {
                                        _logger.LogInformation($"Job in progress - Remove completed tasks");
                                        // This continue leaves the lock and starts the next poll,
                                        // so a job whose key is already in _blockingTask is
                                        // neither started nor added again.
                                        continue;
                                    }
                                }
                            }
                            JobQueueTask = ProcessStandardJob(commandParameters.Parameters);
                            break;
                        default:
                            break;
                    }
                    // TryAdd keeps an entry that is already there for the key. For commands other
                    // than ExecuteStandardJob, JobQueueTask is still null when it is stored.
                    lock (_StaticLock)
                    {
                        _blockingTask?.TryAdd(BuildKey(commandParameters.Parameters), JobQueueTask);
                    }
                }
                catch (Exception Ex)
                {
                    _logger.LogError(Ex, $"Error while executing command {Ex.Message}");
                }
            }
        }
#endif

        /// <summary>
        /// Handles one page of resources. Each resource is either rejected, matched to an existing
        /// target item, or read, converted and written. All results are then saved in one batch,
        /// and the job's progress is recorded.
        /// </summary>
        private void Process<TResource, TResourceItem>(PagedList<TResource> ResourceList, List<TResourceItem> DestinationResourceItemList, bool UseInternalID, MethodInfo ReadSingleMethod, IProviderFacade SourceFacade, ResourceItemMapper<TResource, TResourceItem> PreProcessCreateResource, ConverterInfo ConvertorInfo, IProviderItemConveter ProviderItemConveter, MethodInfo ConvertMethod, ModuleSettings ModuleSettings, MethodInfo WriteSingleMethod, IProviderFacade DestinationFacade, IRepository repository, ResourceName ResourceName, StandardJob job, IResourceRepository<TResource> ResourceRepo)
            where TResource : Resource
            where TResourceItem : ProviderItem
        {
            List<TResource> DestinationResourceList = new List<TResource>();
            foreach (var SourceResource in ResourceList.Items)
            {
                try
                {
                    // Team resources skip the destination address check. Every other resource type
                    // must have a non-empty, valid destination address.
                    if (!typeof(Team).IsAssignableFrom(typeof(TResource)))
                    {

                        if (string.IsNullOrEmpty(SourceResource.DestinationEmailID) || !PrinoVex.Web.Common.Helper.ValidateEmailAddress(SourceResource.DestinationEmailID))
                        {
                            SourceResource.ResourceStatus = ResourceStatus.CreationFailed;
                            SourceResource.Error = new Error(ErrorCode.AccountWithDestinationEmailDoesNotExist, new Exception("Migration Failed"));
                            DestinationResourceList.Add(SourceResource);
                            continue;
                        }
                    }

                    TResourceItem DestinationResourceItem = DestinationResourceItemList.FirstOrDefault(grp => grp.UserEmailID == SourceResource.DestinationEmailID);
                    if (DestinationResourceItem != null)
                    {
                        if (typeof(Team).IsAssignableFrom(typeof(TResource)))
                        {
                            SourceResource.ResourceStatus = ResourceStatus.ExecutedTeamWithChannel;
                        }
                        else
                        {
                            // A resource already marked Executed keeps that status when it is
                            // matched again. Otherwise it becomes Matched.
                            SourceResource.ResourceStatus = SourceResource.ResourceStatus == ResourceStatus.CreationSucessful ? ResourceStatus.CreationSucessful : ResourceStatus.AlreadyExsist;
                        }
                        SourceResource.DestinationInternalID = DestinationResourceItem.ItemID;
                        DestinationResourceList.Add(SourceResource);
                        continue;
                    }

                    TResourceItem SourceResourceItem = default;
                    TResourceItem preparedTeamItem = default;
                    TResourceItem UploadedItem = default;
                    try
                    {
                        // The source is read by internal ID only when the caller asks for it and
                        // the resource has one. Otherwise it is read by source email.
                        bool UseResourceInternalID = UseInternalID && !string.IsNullOrEmpty(SourceResource.SourceInternalID);
                        SourceResourceItem = (TResourceItem)ReadSingleMethod?.Invoke(SourceFacade, new object[] { new ProviderSelect(UseResourceInternalID ? SourceResource.SourceInternalID : SourceResource.SourceEmailID) });
                        if (SourceResourceItem == null)
                        {
                            SourceResource.ResourceStatus = ResourceStatus.CreationFailed;
                        }
                        else
                        {
                            PreProcessCreateResource?.Invoke(SourceResource, SourceResourceItem);

                            if (!UseResourceInternalID && ConvertorInfo.UserGeneric)
                            {
                                // Team collection entries with the same source email receive the
                                // item ID that was just read.
                                ProviderItemConveter.TeamCollection.Where(grp => grp.SourceEmailID == SourceResource.SourceEmailID).ToList()
                                    .ForEach(x => x.SourceInternalID = SourceResourceItem.ItemID);
                            }

                            preparedTeamItem = (TResourceItem)ConvertMethod?.Invoke(ProviderItemConveter, new object[] { SourceResourceItem, new ConverterParam(SourceResource.DestinationEmailID, ConvertorInfo.Expression, ModuleSettings) });

                            UploadedItem = (TResourceItem)WriteSingleMethod?.Invoke(DestinationFacade, new object[] { preparedTeamItem });
                        }
                    }
                    catch (Exception Ex)
                    {
                        SourceResource.ResourceStatus = ResourceStatus.CreationFailed;
                        // The rethrow sends control to the outer catch, which records the error
                        // and still counts and saves the resource.
                        throw;
                    }

                    // UploadedItem is also null when the source read returned null or the write
                    // method is null, so those cases end up as Error too.
                    if (UploadedItem == null)
                    {
                        SourceResource.ResourceStatus = ResourceStatus.CreationFailed;
                    }
                    else
                    {
                        SourceResource.DestinationInternalID = UploadedItem.ItemID;
                        // The destination address is replaced with the one the target returned.
                        SourceResource.DestinationEmailID = UploadedItem.UserEmailID;

                        if (typeof(Team).IsAssignableFrom(typeof(TResource)))
                        {
                            SourceResource.ResourceStatus = ResourceStatus.ExecutedTeamWithChannel;
                            CreateGroupAfterTeamCreation((Team)Convert.ChangeType(SourceResource, typeof(Team)), repository);
                        }
                        else
                        {
                            SourceResource.ResourceStatus = ResourceStatus.CreationSucessful;
                        }

                        // Adding the uploaded item lets a later resource in this page with the
                        // same destination address match it instead of writing it again.
                        DestinationResourceItemList.Add(UploadedItem);
                    }
                }
                catch (Exception Ex)
                {
                    // Any exception that reaches this point gets the ExchangeConnectionInitFail
                    // code, whatever the cause.
                    SourceResource.Error = new Error(ErrorCode.ExchangeConnectionInitFail, Ex);
                    _logger.LogError(Ex, $"Error occured while {ResourceName} execution of source {SourceResource.SourceEmailID}", SourceResource.Error);
                }
                finally
                {
                    // This runs on every path, including the early continue statements and caught
                    // exceptions, so CompletedWork grows by exactly one per resource in the page.
                    job.CompletedWork++;
                }
                // Only resources that reach the end of the try or the outer catch are added here.
                // The continue paths have already added themselves, so no resource is added twice.
                DestinationResourceList.Add(SourceResource);
            }
            // Statuses are saved once per page, after the whole page has been processed.
            ResourceRepo.Update(DestinationResourceList);
            job.LastUpdatedOn = DateTime.Now;
            repository.MasterRepo.StandardJobRepo.Update(job);
        }
    }
}
