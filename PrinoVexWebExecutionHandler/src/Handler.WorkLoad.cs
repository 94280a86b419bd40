using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.ExecutionHandler.Converter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Folder = PrinoVex.Web.DataProvider.Model.Resource.Folder;

namespace PrinoVex.Web.ExecutionHandler
{
    /// <summary>
    /// The steps HandlerBase runs for each work load job: the folders of a workload, the items of
    /// a job read page by page into batches, each batch's items, and the retry of failed items.
    /// </summary>
    public partial class Handler<TResource, TResourceJob> : HandlerBase<TResource, TResourceJob>
        where TResource : Resource
        where TResourceJob : ResourceJob, new()
    {
        /// <summary>
        /// The job being cut into batches.
        /// </summary>
        private sealed class MainProcessingState
        {
            public WorkLoadJobExecutionContext<TResource, TResourceJob> Context;
        }

        /// <summary>
        /// The batch being filled, and what each of its items is run with.
        /// </summary>
        private sealed class BatchProcessingState
        {
            public List<Folder> FolderList;
            public List<ProcessedItem> ProcessedItems = new List<ProcessedItem>();
            public List<ItemContext> ToProcessItemsContexts = new List<ItemContext>();
            public WorkLoadItemProcessing<TResource, TResourceJob> WorkLoadItemProcessing;
            public WorkLoadMainProcessing<TResource, TResourceJob> WorkLoadMainProcessing;
        }

        /// <summary>
        /// Mail, calendar, contact, task and document workloads copy the resource's folder tree
        /// through the matching folder reader and writer; the workloads whose items sit under the
        /// resource itself (members, channels, lists) record the resource as their one folder.
        /// Categories have no folders.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Error ProcessWorkLoadFolders(WorkLoadJobExecutionContext<TResource, TResourceJob> Context)
        {
            var Source = Context.Source;
            var Destination = Context.Destination;
            switch (Context.WorkLoadJob.WorkLoadType)
            {
                case WorkLoadType.Email:
                    return ProcessWorkLoadFolders(Context, Source.ReadEmailFolder, Destination.WriteEmailFolder, null);
                case WorkLoadType.Calendar:
                    return ProcessWorkLoadFolders(Context, Source.ReadCalendarFolder, Destination.WriteCalendarFolder, null);
                case WorkLoadType.Contact:
                    return ProcessWorkLoadFolders(Context, Source.ReadContactFolder, Destination.WriteContactFolder, null);
                case WorkLoadType.Task:
                    return ProcessWorkLoadFolders(Context, Source.ReadTaskFolder, Destination.WriteTaskFolder, null);
                case WorkLoadType.Document:
                case WorkLoadType.SiteDocumentLibraryFile:
                case WorkLoadType.TeamChannelFile:
                    return ProcessWorkLoadFolders(Context, Source.ReadDocumentFolder, Destination.WriteDocumentFolder, null);
                case WorkLoadType.Category:
                    return null;
                default:
                    return ProcessWorkLoadFolders(Context, new List<TResource>() { Context.ResourceContext.Resource });
            }
        }

        /// <summary>
        /// Reads the job's items folder by folder (the job's own folder for a job split by
        /// folder, otherwise every folder marked for execution), within the job's date range. Items
        /// already completed are passed over; the others get a processed item record and are queued
        /// one page to a batch.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Error ProcessWorkLoadInBatchs<T>(WorkLoadJobExecutionContext<TResource, TResourceJob> Context)
        {
            var WorkLoadJob = Context.WorkLoadJob;
            var WorkLoadType = WorkLoadJob.WorkLoadType;
            Error ResultErrorObj = null;
            try
            {
                GetWorkLoadJobExecutionFunction(WorkLoadType, out var ItemProcessing, out var MainProcessing);
                if (ItemProcessing == null)
                {
                    return new Error(ErrorCode.Handler_SomethingWentWrong, new Exception($"No item processing for workload {WorkLoadType}"));
                }
                var ModuleOptions = HandlerHelper.GetModuleWorkLoadOptions(WorkLoadType, ModuleSettings);
                var AllFolders = Context.ResourceContext.GetFolderItems(WorkLoadType);
                var Folders = Context.ResourceContext.GetFolderItemsForExecution(WorkLoadType);
                if (WorkLoadJob.ParentID != 0)
                {
                    Folders = Folders.FindAll(FolderObj => FolderObj.ID == WorkLoadJob.ParentID);
                }
                var MainState = new MainProcessingState() { Context = Context };
                var BatchState = new BatchProcessingState()
                {
                    FolderList = AllFolders,
                    WorkLoadItemProcessing = ItemProcessing,
                    WorkLoadMainProcessing = MainProcessing
                };

                foreach (var FolderObj in Folders)
                {
                    if (CancellationToken.IsCancellationRequested) break;
                    var ConverterParamObj = new ConverterParam(Context.Destination.ResourceID, WorkLoadType, ModuleSettings)
                    {
                        Folders = AllFolders,
                        ResourceContext = Context.ResourceContext.Resource
                    };
                    var Query = new ProviderQuery()
                    {
                        ParentID = FolderObj.SourceID,
                        From = WorkLoadJob.From,
                        To = WorkLoadJob.To,
                        PageSize = ModuleOptions.ListPageSize,
                        Filter = ModuleOptions.QueryFilter ?? new Filter()
                    };
                    try
                    {
                        foreach (List<ProviderItem> Page in ReadItems(Context, WorkLoadType, Query))
                        {
                            if (CancellationToken.IsCancellationRequested) break;
                            foreach (ProviderItem SourceItem in Page)
                            {
                                var ProcessedItemRecord = Context.ResourceContext.GetProcessedItem(SourceItem.ItemID, WorkLoadType);
                                if (ProcessedItemRecord != null && ProcessedItemRecord.Status == ExecutionStatus.Completed)
                                {
                                    continue;
                                }
                                if (ProcessedItemRecord == null)
                                {
                                    ProcessedItemRecord = new ProcessedItem()
                                    {
                                        WorkLoadType = WorkLoadType,
                                        SourceID = SourceItem.ItemID,
                                        SourceParentID = FolderObj.SourceID,
                                        SourceName = SourceItem.ItemName,
                                        SourcePath = FolderObj.SourcePath,
                                        IsMakedForExecution = true
                                    };
                                }
                                else
                                {
                                    ProcessedItemRecord.RunCount++;
                                }
                                ProcessedItemRecord.WorkLoadJobID = WorkLoadJob.ID;
                                ProcessedItemRecord.ResourceJobID = Context.ResourceContext.ResourceJob.ID;
                                ProcessedItemRecord.ItemDateTime = SourceItem.ItemDateTime;
                                ProcessedItemRecord.Size = SourceItem.SizeEstimate;
                                ProcessedItemRecord.Status = ExecutionStatus.Pending;
                                BatchState.ProcessedItems.Add(ProcessedItemRecord);
                                BatchState.ToProcessItemsContexts.Add(new ItemContext(SourceItem.ItemID, FolderObj, WorkLoadJob, ModuleOptions)
                                {
                                    SourceItem = SourceItem,
                                    ProcessedItemRecord = ProcessedItemRecord,
                                    ConverterParam = ConverterParamObj
                                });
                            }
                            if (BatchState.ToProcessItemsContexts.Count > 0)
                            {
                                QueueProcessingBatch(ref MainState, ref BatchState);
                            }
                        }
                    }
                    catch (ProviderException PEx)
                    {
                        ResultErrorObj = new Error(ErrorCode.ProviderError, PEx);
                        Context.ResourceContext.LogError(new LogInformation()
                        {
                            FunctionName = nameof(ProcessWorkLoadInBatchs),
                            WorkLoadType = WorkLoadType.ToString(),
                            Message = "Item list read failed for folder " + FolderObj.SourcePath
                        }, PEx, HandlerLogger);
                    }
                }
            }
            catch (Exception ex)
            {
                ResultErrorObj = new Error(ErrorCode.Handler_SomethingWentWrong, ex);
                Context.ResourceContext.LogError(new LogInformation()
                {
                    FunctionName = nameof(ProcessWorkLoadInBatchs),
                    WorkLoadType = WorkLoadType.ToString(),
                    Message = "Error creating the batches"
                }, ex, HandlerLogger);
            }
            finally
            {
                WorkLoadJob.BatchsCreationCompleted = true;
                Context.ResourceContext.UpdateWorkLoadJob(WorkLoadJob);
            }
            return ResultErrorObj;
        }

        /// <summary>
        /// Runs the batch's items in turn: each item is read while the write of the one before
        /// runs. Errors the items return are kept on the batch, so its job ends CompletedWithError;
        /// the batch reports its completion in every case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Error ProcessWorkLoadMain(BatchExecutionContext<TResource, TResourceJob> Context)
        {
            Error ResultErrorObj = null;
            Task<Error> WriteTask = null;
            try
            {
                foreach (var ItemContextObj in Context.ToProcessItemsContexts)
                {
                    if (CancellationToken.IsCancellationRequested) break;
                    ManualResetEventObj.WaitOne();
                    var ItemError = Context.WorkLoadItemProcessingFunction(ItemContextObj, Context, ref WriteTask);
                    if (ItemError != null)
                    {
                        Context.ErrorQueue.Enqueue(ItemError);
                        ResultErrorObj = ResultErrorObj ?? ItemError;
                    }
                }
                if (WriteTask != null)
                {
                    WriteTask.Wait();
                    if (WriteTask.Result != null)
                    {
                        Context.ErrorQueue.Enqueue(WriteTask.Result);
                        ResultErrorObj = ResultErrorObj ?? WriteTask.Result;
                    }
                }
                Context.ResourceContext.UpdateResourceJobSummaryAsync();
            }
            catch (Exception ex)
            {
                ResultErrorObj = new Error(ErrorCode.Handler_SomethingWentWrong, ex);
                Context.ErrorQueue.Enqueue(ResultErrorObj);
                Context.ResourceContext.LogError(new LogInformation()
                {
                    FunctionName = nameof(ProcessWorkLoadMain),
                    WorkLoadType = Context.WorkLoadJob.WorkLoadType.ToString(),
                    Message = "Error processing a batch"
                }, ex, HandlerLogger);
            }
            finally
            {
                Context.RaiseOnCompletedEvent();
            }
            return ResultErrorObj;
        }

        /// <summary>
        /// Queues again, one page size to a batch, the items of this resource job that failed or
        /// were left pending; each is read afresh from the source by its ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Error ProcessWorkLoadRetryInBatchs(WorkLoadJobExecutionContext<TResource, TResourceJob> Context)
        {
            var WorkLoadJob = Context.WorkLoadJob;
            var WorkLoadType = WorkLoadJob.WorkLoadType;
            Error ResultErrorObj = null;
            try
            {
                GetWorkLoadJobExecutionFunction(WorkLoadType, out var ItemProcessing, out var MainProcessing);
                if (ItemProcessing == null)
                {
                    return null;
                }
                var ModuleOptions = HandlerHelper.GetModuleWorkLoadOptions(WorkLoadType, ModuleSettings);
                var AllFolders = Context.ResourceContext.GetFolderItems(WorkLoadType);
                var MainState = new MainProcessingState() { Context = Context };
                var BatchState = new BatchProcessingState()
                {
                    FolderList = AllFolders,
                    WorkLoadItemProcessing = ItemProcessing,
                    WorkLoadMainProcessing = MainProcessing
                };
                var ConverterParamObj = new ConverterParam(Context.Destination.ResourceID, WorkLoadType, ModuleSettings)
                {
                    Folders = AllFolders,
                    ResourceContext = Context.ResourceContext.Resource
                };
                foreach (var ProcessedItemRecord in Context.ResourceContext.GetItemsRetry(WorkLoadType))
                {
                    if (CancellationToken.IsCancellationRequested) break;
                    var FolderObj = AllFolders.FirstOrDefault(FolderItem => FolderItem.SourceID == ProcessedItemRecord.SourceParentID);
                    ProcessedItemRecord.RunCount++;
                    ProcessedItemRecord.WorkLoadJobID = WorkLoadJob.ID;
                    BatchState.ProcessedItems.Add(ProcessedItemRecord);
                    BatchState.ToProcessItemsContexts.Add(new ItemContext(ProcessedItemRecord.SourceID, FolderObj, WorkLoadJob, ModuleOptions)
                    {
                        ProcessedItemRecord = ProcessedItemRecord,
                        ConverterParam = ConverterParamObj
                    });
                    if (BatchState.ToProcessItemsContexts.Count >= ModuleOptions.ListPageSize)
                    {
                        QueueProcessingBatch(ref MainState, ref BatchState);
                    }
                }
                if (BatchState.ToProcessItemsContexts.Count > 0)
                {
                    QueueProcessingBatch(ref MainState, ref BatchState);
                }
            }
            catch (Exception ex)
            {
                ResultErrorObj = new Error(ErrorCode.Handler_SomethingWentWrong, ex);
                Context.ResourceContext.LogError(new LogInformation()
                {
                    FunctionName = nameof(ProcessWorkLoadRetryInBatchs),
                    WorkLoadType = WorkLoadType.ToString(),
                    Message = "Error queuing the failed items"
                }, ex, HandlerLogger);
            }
            finally
            {
                WorkLoadJob.BatchsCreationCompleted = true;
            }
            return ResultErrorObj;
        }

        /// <summary>
        /// The pages of the source's item list of one workload for the query.
        /// </summary>
        private static IEnumerable<List<ProviderItem>> ReadItems(WorkLoadJobExecutionContext<TResource, TResourceJob> Context, WorkLoadType WorkLoadType, ProviderQuery Query)
        {
            switch (WorkLoadType)
            {
                case WorkLoadType.Email: return Pages(Context.Source.ReadEmails(Query));
                case WorkLoadType.Calendar: return Pages(Context.Source.ReadCalendars(Query));
                case WorkLoadType.Contact: return Pages(Context.Source.ReadContact(Query));
                case WorkLoadType.Task: return Pages(Context.Source.ReadTasks(Query));
                case WorkLoadType.Category: return Pages(Context.Source.ReadCategory(Query));
                case WorkLoadType.GroupMember: return Pages(Context.Source.ReadGroupMembers(Query));
                case WorkLoadType.TeamMember: return Pages(Context.Source.ReadTeamMembers(Query));
                case WorkLoadType.TeamChannel: return Pages(Context.Source.ReadTeamChannels(Query));
                case WorkLoadType.TeamChannelMessage: return Pages(Context.Source.ReadTeamChannelMessages(Query));
                case WorkLoadType.SiteDocumentLibrary:
                case WorkLoadType.SiteGenericList: return Pages(Context.Source.ReadSiteListItem(Query));
                case WorkLoadType.SiteGenericListItem: return Pages(Context.Source.ReadSiteGenericListItem(Query));
                default: return Pages(Context.Source.ReadDocuments(Query));
            }
        }

        private static IEnumerable<List<ProviderItem>> Pages<TItem>(IPageIterator<TItem> Iterator) where TItem : ProviderItem
        {
            if (Iterator == null) yield break;
            do
            {
                yield return (Iterator.GetPageData() ?? new List<TItem>()).Cast<ProviderItem>().ToList();
            } while (Iterator.HasNextPage());
        }

        /// <summary>
        /// Marks a folder that could not be read, converted or written as failed, with the error,
        /// so that a later run takes it again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateFolderRecordToFailed(string Message, Exception ExceptionObj, Folder FolderRecord, FolderItem SourceFolderItem,
                                                WorkLoadType WorkLoadType, ResourceContext<TResource, TResourceJob> ResourceContextObj)
        {
            if (FolderRecord == null)
            {
                FolderRecord = new Folder()
                {
                    WorkLoadType = WorkLoadType,
                    SourceID = SourceFolderItem?.ItemID,
                    SourceParentID = SourceFolderItem?.ParentItemID,
                    SourceName = SourceFolderItem?.ItemName,
                    SourcePath = SourceFolderItem?.Path,
                    IsMakedForExecution = SourceFolderItem?.IsMakedForExecution ?? false
                };
            }
            FolderRecord.Status = ExecutionStatus.Error;
            FolderRecord.Error = (ExceptionObj as ProviderException)?.Error ?? new Error(ErrorCode.Handler_SomethingWentWrong, ExceptionObj);
            FolderRecord.CompletedOn = DateTime.Now;
            ResourceContextObj.AddUpdateFolderItem(FolderRecord);
            ResourceContextObj.LogError(new LogInformation()
            {
                FunctionName = nameof(ProcessWorkLoadFolders),
                ItemID = SourceFolderItem?.ItemID,
                WorkLoadType = WorkLoadType.ToString(),
                Message = Message
            }, ExceptionObj, HandlerLogger);
        }

        /// <summary>
        /// Gives the target folder a counter suffix while a folder already processed under the
        /// same destination parent has its name, compared without case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetUniqueFolderName(List<Folder> ProcessedFolders, FolderItem TargetFolderItem)
        {
            if (TargetFolderItem?.ItemName == null) return;
            var Siblings = ProcessedFolders.Where(FolderObj => FolderObj.DestinationParentID == TargetFolderItem.ParentItemID)
                                           .Select(FolderObj => HandlerHelper.GetItemDestinationName(FolderObj)?.ToLower())
                                           .ToList();
            string Name = TargetFolderItem.ItemName;
            int Counter = 1;
            while (Siblings.Contains(Name.ToLower()))
            {
                Name = Helper.PrepareFileFolderNameWithCounter(TargetFolderItem.ItemName, Counter++);
            }
            TargetFolderItem.ItemName = Name;
        }
    }
}
