using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.ExecutionHandler.Converter;
using Error = PrinoVex.Web.Common.Error;

namespace PrinoVex.Web.ExecutionHandler
{
    public partial class Handler<TResource, TResourceJob> : HandlerBase<TResource, TResourceJob>
        where TResource : Resource
        where TResourceJob : ResourceJob, new()
    {
#if OTHER_VERSION_FOLDER_DISCOVERY // Another version's work load completion and folder discovery callbacks, written over a model this tree does not have (work load stages and parent work loads, handler item objects, resource instructions, a searchable store of processed folders); nothing calls them, and they stay out of the build (README).
        /// <summary>
        /// Marks the job complete first and then its parent. If the parent update throws, the job's
        /// own state has already been written. The exception is logged and not rethrown.
        /// </summary>
        protected void ProcessApiComplete(ExecutionContext<TResource, TResourceJob> context)
        {
            try
            {
                context.ResourceContext.LogDebugInfo(new LogInformation() { FunctionName = "ProcessApiComplete", WorkLoadType = context.WorkLoadJob.WorkLoadType.ToString(), Message = "Processing " + context.WorkLoadJob.Stage + " content Completed" }, HandlerLogger);
                context.ResourceContext.UpdateWorkLoadJobState(context.WorkLoadJob, true, null, false);

                context.ResourceContext.UpdateWorkLoadJobState(context.WorkLoadJob.ParentWorkLoad, true, null, false);
            }
            catch (Exception ex)
            {
                context.ResourceContext.LogError(new LogInformation() { FunctionName = "ProcessApiComplete", WorkLoadType = context.WorkLoadJob.WorkLoadType.ToString(), Message = "on assigning workload state to completed" }, ex, HandlerLogger);
            }
        }

        #region Folder Workload Processing

        protected void OnGetSubfoldersCompleted(ExecutionContext<TResource, TResourceJob> context)
        {
            try
            {
                var resourceName = context.ResourceContext.Resource.ResourceObjects.UniqueResourceIdentifier;

                Logger.LogInstructionInfo(context.WorkLoadJob.WorkLoadID, context.WorkLoadJob.WorkLoadType, "OnGetSubfoldersCompleted ", context.ResourceContext.Resource.HandlerParams);

                // True only when the resource is not limited to processed items and the job's
                // ProcessDiscoveredfiles flag is false. It forces the subfolder walk below even
                // when destination folders already exist.
                bool donotprocessagain = (!context.ResourceContext.Resource.Instructions.ProcessedOnly &&
                                          context.WorkLoadJob.Instructions.ProcessDiscoveredfiles == false);

                var destinationParentFolders =
                    context.ResourceContext.Destination.GetFolders(1, resourceName,
                    HandlerHelper.GetItemDestinationName(context.WorkLoadJob.HandlerItemObject),
                    context.WorkLoadJob.HandlerItemObject.DestinationID);

                // A null folder list is counted as 0, both here and on the next line.
                context.ResourceContext.UpdateScanRecords(context.WorkLoadJob.HandlerItemObject.SourcePath, destinationParentFolders?.Count ?? 0, "Folder");

                // The explicit cast throws InvalidCastException when HandlerItemObject is not an
                // ItemContext. The outer catch then logs the error and resets the job state.
                context.ResourceContext.UpdateSourceRecordsScanning(((ItemContext)context.WorkLoadJob.HandlerItemObject).SourceItem?.ParentItemID, destinationParentFolders?.Count ?? 0);
                // Subfolders are walked when the destination has no folders under this parent, or
                // when donotprocessagain is set. Both paths need ProcessedOnly to be false, so a
                // ProcessedOnly resource never walks subfolders here.
                if ((!context.ResourceContext.Resource.Instructions.ProcessedOnly &&
                   (destinationParentFolders == null || destinationParentFolders.Count == 0)) || donotprocessagain)
                {
                    // Records the job state as false, as the error path does, before any subfolder
                    // is queued.
                    context.ResourceContext.UpdateWorkLoadJobState(context.WorkLoadJob, false, null);

                    // pwd stays empty when the source path is empty or holds only one segment.
                    // ProcessSubFolders then receives an empty parent path.
                    var pwd = "";
                    if (!string.IsNullOrEmpty(context.WorkLoadJob.HandlerItemObject.SourcePath))
                    {
                        string pwdPath = Web.Common.FilePathHelper.Replace(context.WorkLoadJob.HandlerItemObject.SourcePath,
                            Web.Common.FilePathHelper.CombinePath(new[] { context.WorkLoadJob.HandlerItemObject.ProviderItem.ItemName }), "");
                        // After trimming, the path neither starts nor ends with a separator. With
                        // '/' as the separator, "A/B" gives lastDirPos 1, parentName "B" and pwd
                        // "A". A single segment such as "B" gives -1, and pwd stays empty.
                        pwdPath = pwdPath.Trim(Web.Common.FilePathHelper.DirectorySeparatorChar);
                        var lastDirPos = pwdPath.LastIndexOf(Web.Common.FilePathHelper.DirectorySeparatorChar);
                        if (lastDirPos != -1)
                        {
                            var parentName = pwdPath.Substring(lastDirPos + 1);
                            pwd = pwdPath.Substring(0, lastDirPos);

                            if (string.IsNullOrEmpty(parentName))
                            {
                                var handlerName = context.ResourceContext.Resource.ResourceObjects.HandlerName;
                                // typeof(Handler<,>).Name carries the generic arity suffix,
                                // "Handler`2". The names match only when HandlerName is stored in
                                // that form; otherwise the handler name itself becomes the parent
                                // name.
                                if (handlerName == typeof(Handler<,>).Name)
                                {
                                    parentName = context.ResourceContext.Resource.ResourceObjects.ProviderName;
                                }
                                else
                                {
                                    parentName = handlerName;
                                }
                            }

                            // Finds the already processed parent folder by its path and name.
                            var folders = context.ResourceContext.ProcessedItems.FindFolders(new
                                    SearchCondition(FolderSearchProperties.SourcePath, pwd, SearchConditionOperator.Equal),
                                new SearchCondition(FolderSearchProperties.SourceName, parentName, SearchConditionOperator.Equal));
                            // pwd is rewritten only when a processed parent folder matches and the
                            // source formatter defines a PasswordDelimiter. If several folders
                            // match, the first one is used.
                            if (folders != null && folders.Count > 0 && !string.IsNullOrEmpty(context.ResourceContext.Source.FormatterObj.PasswordDelimiter))
                            {
                                // For example, SourcePath "A", a delimiter of '|' and parentName
                                // "B" give "A|B".
                                pwd = folders[0].SourcePath + context.ResourceContext.Source.FormatterObj.PasswordDelimiter + parentName;
                            }
                        }
                    }
                    var count = ProcessSubFolders(resourceName, null, context,
                                                context.Source.FormatterObj.PathDelimiter, pwd,
                                                context.WorkLoadJob.HandlerItemObject);


                    // Records the scan again, this time with the count returned by
                    // ProcessSubFolders and the extra true flag.
                    context.ResourceContext.UpdateScanRecords(context.WorkLoadJob.HandlerItemObject.SourcePath, count, "Folder", true);

                    context.ResourceContext.UpdateSourceRecordsScanning(((ItemContext)context.WorkLoadJob.HandlerItemObject).SourceItem?.ParentItemID, count);
                }
            }
            catch (Exception ex)
            {
                LogGetSubFoldersCompleted(context, ex);
            }
        }

        protected void ProcessDiscoveredfilesForFolders<T>(ExecutionContext<TResource, TResourceJob> context, string stage) where T : HandlerItemBase
        {
            try
            {
                context.ResourceContext.UpdateResourceState(null);
                // Selects only root-level folders that are already Processed and still have no
                // DestinationID. If none exist, the method returns before the stage or the flag is
                // changed.
                var resFolders = context.ResourceContext.ProcessedItems.FindFolders(
                    new SearchCondition(FolderSearchProperties.SourceParentID, "ROOT",
                        SearchConditionOperator.Equal), new SearchCondition(FolderSearchProperties.Status, (int)ExecutionStatus.Completed,
                        SearchConditionOperator.Equal)
                    , new SearchCondition(FolderSearchProperties.DestinationID, null,
                        SearchConditionOperator.Null));
                if (resFolders == null || resFolders.Count == 0)
                {
                    return;
                }

                // If stage is "Files", for example, the job stage becomes "Processing-Files".
                context.WorkLoadJob.Stage = $"{WorkLoadExecutionStage.Processing.ToString()}-{stage}";
                // Clearing this flag makes donotprocessagain true in OnGetSubfoldersCompleted
                // whenever the resource is not ProcessedOnly. Subfolders are then walked even if
                // the destination already holds folders under the parent.
                context.WorkLoadJob.Instructions.ProcessDiscoveredfiles = false;

                // ProcessFolderItems is called whether or not an id comes back. The stage is
                // logged only when an id is returned.
                var id = GetSubFoldersWorkLoadJob(context, new[] { "ROOT" });
                if (!string.IsNullOrEmpty(id))
                {
                    context.ResourceContext.LogDebugInfo(new LogInformation() { FunctionName = "ProcessDiscoveredfilesForFolders", WorkLoadType = context.WorkLoadJob.WorkLoadType.ToString(), Message = $"Workload stage to {context.WorkLoadJob.Stage}" }, HandlerLogger);
                    ProcessFolderItems<T>(id, context);
                }
                else
                {
                    ProcessFolderItems<T>(id, context);
                }
            }
            catch (Exception ex)
            {
                LogGetSubFoldersCompleted(context, ex);
            }
        }

        /// <summary>
        /// Shared by OnGetSubfoldersCompleted and ProcessDiscoveredfilesForFolders. It logs under
        /// the ProcessDiscoveredfilesForFolders name in both cases, then records the job state as
        /// false.
        /// </summary>
        private void LogGetSubFoldersCompleted(ExecutionContext<TResource, TResourceJob> context, Exception ex)
        {
            context.ResourceContext.LogError(new LogInformation()
            {
                FunctionName = "ProcessDiscoveredfilesForFolders",
                WorkLoadType = context.WorkLoadJob.WorkLoadType.ToString(),
                Message = "on assigning get subfolders status to completed"
            }, ex, HandlerLogger);
            context.ResourceContext.UpdateWorkLoadJobState(context.WorkLoadJob, false, null);
        }

        protected void OnProcessFolderWorkloadCompleted(ExecutionContext<TResource, TResourceJob> context)
        {
            try
            {
                // The job state is set to true before the parent's folder items are processed. If
                // that processing throws, the state stays set and the exception is only logged.
                context.ResourceContext.UpdateWorkLoadJobState(context.WorkLoadJob, true, null);

                ProcessFolderItemsForParent<HandlerItemBase>(context);
            }
            catch (Exception ex)
            {
                context.ResourceContext.LogError(new LogInformation() { FunctionName = "OnProcessFolderWorkloadCompleted", WorkLoadType = context.WorkLoadJob.WorkLoadType.ToString(), MessageID = MessageDictonary.FailedPrrocessItem }, ex, HandlerLogger);
            }
        }

        #endregion
#endif

        #region Batch Item Processing

        protected void AddBatch(WorkLoadJobExecutionContext<TResource, TResourceJob> Context, List<ProviderItem> ToProcessItems, List<ProcessedItem> ProcessedItems, Folder FolderObj, PrinoVex.Web.ExecutionHandler.Converter.ConverterParam ConverterParam, WorkLoadItemProcessing<TResource, TResourceJob> WorkLoadItemProcessing, WorkLoadMainProcessing<TResource, TResourceJob> WorkLoadMainProcessing, List<Folder> FolderList, ModuleWorkLoadOptions ModuleOptions)
        {
            List<ItemContext> ToProcessItemsContexts = null;
            try
            {
                // Processed records are stored before the batch contexts are built, so every
                // queued item already has its stored record.
                Context.ResourceContext.AddUpdateProcessedItem(ProcessedItems);

                ToProcessItemsContexts = ProcessedItems.Select(item =>
                {
                    return new ItemContext(item.SourceID, FolderObj,
                        Context.WorkLoadJob, ModuleOptions)
                    {
                        SourceItem = ToProcessItems.FirstOrDefault(p => p.ItemID == item.SourceID),
                        ProcessedItemRecord = item,
                        ConverterParam = ConverterParam
                    };
                }).ToList();
                BatchExecutionContext<TResource, TResourceJob> executioncontext =
                    new BatchExecutionContext<TResource, TResourceJob>(Context.ResourceContext, Context.ResourceContext.Source,
                    Context.ResourceContext.Destination, Context.WorkLoadJob)
                {
                    ToProcessItemsContexts = ToProcessItemsContexts,
                    FolderList = FolderList,
                    WorkLoadItemProcessingFunction = WorkLoadItemProcessing,
                    WorkLoadMainProcessingFunction = WorkLoadMainProcessing,
                    ProducerConsumer = Context.ProducerConsumer
                };

                // The completion handler is attached before the batch is enqueued. A consumer that
                // finishes the batch straight away still raises it.
                executioncontext.OnCompleted += OnProcessCategortJobBacthCompleted;

                // The count rises before AddItem, so it has already increased if the enqueue
                // throws.
                Context.WorkLoadJob.BatchsCreatedCount++;

                Context.ProducerConsumer.AddItem(executioncontext);

            }
            catch (Exception ex)
            {
                Context.ResourceContext.LogError(new LogInformation()
                {
                    WorkLoadType = Context.WorkLoadJob.WorkLoadType.ToString(),
                    Message = "AddBatch()  "
                }, ex, HandlerLogger);
            }
            finally
            {
                ToProcessItems = new List<ProviderItem>();
                ProcessedItems = new List<ProcessedItem>();
                ToProcessItemsContexts = new List<ItemContext>();
            }
        }
        #endregion

#if OTHER_VERSION_FOLDER_DISCOVERY // Another version's parent folder lookup over a store of processed folders this tree does not have; nothing calls it, and it stays out of the build (README).
        #region Parent Folder Caching

        /// <summary>
        /// Resolves the parent folder for an item context. When the folder dictionary is null or
        /// empty, only the workload's DestinationParentID is looked up through GetFolders with 1,
        /// and srcParentID is used only in the log. Otherwise the dictionary is tried by
        /// srcParentID, then GetFolders with 0.
        /// </summary>
        private void UpdateNewFolderDestinationIDInItemContext(ExecutionContext<TResource, TResourceJob> context, WorkLoadResource workloadResource, string resourceName, ItemContext itemContext, string srcParentID)
        {
            if (context.ResourceContext.ProcessedItems.FoldersDictionary == null ||
                context.ResourceContext.ProcessedItems.FoldersDictionary.Count == 0)
            {
                Folder parentFolder = context.ResourceContext.ProcessedItems.GetFolders(1,resourceName,
                    workloadResource.DestinationParentID).FirstOrDefault();
                if (parentFolder != null)
                {
                    context.ResourceContext.LogWarningInfo(parentFolder, srcParentID, "parentFolder :: " + parentFolder.DestinationID);
                    itemContext.Folder = parentFolder;
                    return;
                }
            }
            else
            {

                Folder parentFolder = null;

                var ParentfolderFound = context.ResourceContext.ProcessedItems.FoldersDictionary.TryGetValue(srcParentID, out parentFolder);
               
                if (ParentfolderFound)
                {
                    context.ResourceContext.LogWarningInfo(parentFolder, srcParentID, "parentFolder :: " + parentFolder.DestinationID);

                    itemContext.Folder = parentFolder;
                    return;
                }
                else
                {
                    Folder destinationParentFolders =
                         context.ResourceContext.ProcessedItems.GetFolders(0, resourceName,
                         workloadResource.DestinationParentID).FirstOrDefault();

                    if (destinationParentFolders != null)
                    {
                        context.ResourceContext.LogWarningInfo(destinationParentFolders, srcParentID, "parentFolder :: " + destinationParentFolders.DestinationID);
                        itemContext.Folder = destinationParentFolders;
                        return;
                    }
                }
            }
            // Reached only when no lookup found a folder. The context is cleared so that no
            // earlier folder stays attached.
            itemContext.Folder = null;
        }

        #endregion
#endif

        #region Item Processing

        /// <summary>
        /// Converts a group member and then writes it to the destination. A conversion failure
        /// updates the item state with true and returns before any write. A write failure updates
        /// it with false. On success ResultErrorObj keeps its default value. Only ConvertException
        /// and ProviderException are handled; any other exception reaches the caller without the
        /// item state being updated.
        /// </summary>
        protected PrinoVex.Web.Common.Error ProcessGroupMemberItem(ExecutionContext<TResource, TResourceJob> Context, ItemContext ItemContextObj, GroupMemberItem SourceGroupMemberItem)
        {
            var ResultErrorObj = default(PrinoVex.Web.Common.Error);

            GroupMemberItem DestinationGroupMemberItem = null;

            try
            {
                DestinationGroupMemberItem = ProviderItemConveter.Convert(SourceGroupMemberItem, ItemContextObj.ConverterParam);

                Context.ResourceContext.LogWarningInfo(DestinationGroupMemberItem, SourceGroupMemberItem.ItemID, "Group Member Convert", HandlerLogger);
            }
            catch (ConvertException ex)
            {
                ResultErrorObj = new PrinoVex.Web.Common.Error(ErrorCode.ConversionGroupMemberItem, ex);

                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);

                Context.ResourceContext.LogError(new LogInformation() { FunctionName = "ProcessGroupMemberItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.GroupMember.ToString(), Message = "Group Member Conversion failed " }, ex, HandlerLogger);

                return ResultErrorObj;
            }
            try
            {
                // The converter's parent ID is kept when it sets one. Otherwise the resolved
                // folder's DestinationID is used, which stays null when no folder was resolved.
                if (DestinationGroupMemberItem.ParentItemID == null)
                {
                    DestinationGroupMemberItem.ParentItemID = ItemContextObj.Folder?.DestinationID;
                }
                var DestinationItem = Context.Destination.WriteGroupMember(DestinationGroupMemberItem);

                ItemContextObj.DestinationItem = DestinationItem;

                // Success is recorded only after the write returns, so a failed write never leaves
                // a success state.
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false);

                Context.ResourceContext.LogWarningInfo(ItemContextObj.DestinationItem, SourceGroupMemberItem.ItemID, "Group Member Write", HandlerLogger);
            }
            catch (ProviderException ex)
            {
                ResultErrorObj = new PrinoVex.Web.Common.Error(ErrorCode.ProviderGroupMemberItem, ex);

                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, ResultErrorObj);

                Context.ResourceContext.LogError(new LogInformation() { FunctionName = "ProcessGroupMemberItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.GroupMember.ToString(), Message = "Group Member write failed " }, ex, HandlerLogger);

                return ResultErrorObj;
            }

            return ResultErrorObj;
        }

        /// <summary>
        /// Same convert-then-write flow as ProcessGroupMemberItem, for site lists. It also updates
        /// the child resource workload after a successful write.
        /// </summary>
        protected PrinoVex.Web.Common.Error ProcessSiteListItem(ExecutionContext<TResource, TResourceJob> Context, ItemContext ItemContextObj, SiteListItem SourceSiteListItem)
        {
            var ResultErrorObj = default(PrinoVex.Web.Common.Error);

            SiteListItem DestinationSiteListItem = null;

            try
            {
                DestinationSiteListItem = ProviderItemConveter.Convert(SourceSiteListItem, ItemContextObj.ConverterParam);

                Context.ResourceContext.LogWarningInfo(DestinationSiteListItem, SourceSiteListItem.ItemID, "SiteList Item Convert", HandlerLogger);
            }
            catch (ConvertException ex)
            {
                ResultErrorObj = new PrinoVex.Web.Common.Error(ErrorCode.ConversionGroupMemberItem, ex);

                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);

                Context.ResourceContext.LogError(new LogInformation() { FunctionName = "ProcessSiteListItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = ItemContextObj.WorkLoadJob.WorkLoadType.ToString(), Message = "Site List Item Conversion failed " }, ex, HandlerLogger);

                return ResultErrorObj;
            }
            try
            {
                if (DestinationSiteListItem.ParentItemID == null)
                {
                    DestinationSiteListItem.ParentItemID = ItemContextObj.Folder?.DestinationID;
                }
                var DestinationItem = Context.Destination.WriteSiteListItem(DestinationSiteListItem);

                ItemContextObj.DestinationItem = DestinationItem;

                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false);
                // Only the two resource names below update the child workload; any other name
                // skips it. This runs after success is recorded, so a ProviderException here
                // records an error on top of that success state.
                switch (ItemContextObj.ModuleWorkLoadOptions.ResourceSettings.ResourceName)
                {
                    case "SiteDocumentLibrary":
                        UpdateChildResourceWorkloadDestinationID<SiteDocumentLibrary>(Context.ResourceContext.Resource.SourceEmailID, SourceSiteListItem, DestinationItem, ItemContextObj.ModuleWorkLoadOptions);
                        break;
                    case "SiteGenericList":
                        UpdateChildResourceWorkloadDestinationID<SiteGenericList>(Context.ResourceContext.Resource.SourceEmailID, SourceSiteListItem, DestinationItem, ItemContextObj.ModuleWorkLoadOptions);
                        break;
                }
                Context.ResourceContext.LogWarningInfo(ItemContextObj.DestinationItem, SourceSiteListItem.ItemID, "Site Item Write", HandlerLogger);
            }
            catch (ProviderException ex)
            {
                ResultErrorObj = new PrinoVex.Web.Common.Error(ErrorCode.ProviderGroupMemberItem, ex);

                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, ResultErrorObj);

                Context.ResourceContext.LogError(new LogInformation() { FunctionName = "ProcessSiteListItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = ItemContextObj.WorkLoadJob.WorkLoadType.ToString(), Message = "Site item write failed " }, ex, HandlerLogger);

                return ResultErrorObj;
            }

            return ResultErrorObj;
        }

        /// <summary>
        /// Same convert-then-write flow for site list entries, written through
        /// WriteSiteGenericListItem.
        /// </summary>
        protected PrinoVex.Web.Common.Error ProcessSiteGenericListItem(ExecutionContext<TResource, TResourceJob> Context, ItemContext ItemContextObj, SiteListItemItem SourceSiteGenericListItem)
        {
            var ResultErrorObj = default(PrinoVex.Web.Common.Error);

            SiteListItemItem DestinationSiteGenericListItem = null;

            try
            {
                DestinationSiteGenericListItem = ProviderItemConveter.Convert(SourceSiteGenericListItem, ItemContextObj.ConverterParam);

                Context.ResourceContext.LogWarningInfo(DestinationSiteGenericListItem, SourceSiteGenericListItem.ItemID, "SiteGenericList Item Convert", HandlerLogger);
            }
            catch (ConvertException ex)
            {
                ResultErrorObj = new PrinoVex.Web.Common.Error(ErrorCode.ConversionGroupMemberItem, ex);

                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);

                Context.ResourceContext.LogError(new LogInformation() { FunctionName = "ProcessSiteGenericListItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = ItemContextObj.WorkLoadJob.WorkLoadType.ToString(), Message = "SiteGenericList Item Conversion failed " }, ex, HandlerLogger);

                return ResultErrorObj;
            }
            try
            {
                if (DestinationSiteGenericListItem.ParentItemID == null)
                {
                    DestinationSiteGenericListItem.ParentItemID = ItemContextObj.Folder?.DestinationID;
                }
                var DestinationItem = Context.Destination.WriteSiteGenericListItem(DestinationSiteGenericListItem);

                ItemContextObj.DestinationItem = DestinationItem;

                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false);

                Context.ResourceContext.LogWarningInfo(ItemContextObj.DestinationItem, SourceSiteGenericListItem.ItemID, "SiteGenericList Item Write", HandlerLogger);
            }
            catch (ProviderException ex)
            {
                ResultErrorObj = new PrinoVex.Web.Common.Error(ErrorCode.ProviderGroupMemberItem, ex);

                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, ResultErrorObj);

                Context.ResourceContext.LogError(new LogInformation() { FunctionName = "ProcessSiteGenericListItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = ItemContextObj.WorkLoadJob.WorkLoadType.ToString(), Message = "SiteGenericList item write failed " }, ex, HandlerLogger);

                return ResultErrorObj;
            }

            return ResultErrorObj;
        }

        /// <summary>
        /// Same convert-then-write flow for team members.
        /// </summary>
        protected PrinoVex.Web.Common.Error ProcessTeamMemberItem(ExecutionContext<TResource, TResourceJob> Context, ItemContext ItemContextObj, TeamMemberItem SourceTeamMemberItem)
        {
            var ResultErrorObj = default(PrinoVex.Web.Common.Error);

            TeamMemberItem DestinationTeamMemberItem = null;

            try
            {
                DestinationTeamMemberItem = ProviderItemConveter.Convert(SourceTeamMemberItem, ItemContextObj.ConverterParam);

                Context.ResourceContext.LogWarningInfo(DestinationTeamMemberItem, SourceTeamMemberItem.ItemID, "Team Member Convert", HandlerLogger);
            }
            catch (ConvertException ex)
            {
                ResultErrorObj = new PrinoVex.Web.Common.Error(ErrorCode.ConversionGroupMemberItem, ex);

                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);

                Context.ResourceContext.LogError(new LogInformation() { FunctionName = "ProcessTeamMemberItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.TeamMember.ToString(), Message = "Team Member Conversion failed " }, ex, HandlerLogger);

                return ResultErrorObj;
            }
            try
            {
                if (DestinationTeamMemberItem.ParentItemID == null)
                {
                    DestinationTeamMemberItem.ParentItemID = ItemContextObj.Folder?.DestinationID;
                }
                var DestinationItem = Context.Destination.WriteTeamMember(DestinationTeamMemberItem);

                ItemContextObj.DestinationItem = DestinationItem;

                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false);

                Context.ResourceContext.LogWarningInfo(ItemContextObj.DestinationItem, SourceTeamMemberItem.ItemID, "Team Member Write", HandlerLogger);
            }
            catch (ProviderException ex)
            {
                ResultErrorObj = new PrinoVex.Web.Common.Error(ErrorCode.ProviderGroupMemberItem, ex);

                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, ResultErrorObj);

                Context.ResourceContext.LogError(new LogInformation() { FunctionName = "ProcessTeamMemberItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.TeamMember.ToString(), Message = "Team Member write failed " }, ex, HandlerLogger);

                return ResultErrorObj;
            }

            return ResultErrorObj;
        }
		
		/// <summary>
		/// Same convert-then-write flow for team channels, using the team channel error codes.
		/// </summary>
		protected PrinoVex.Web.Common.Error ProcessTeamChannelItem(ExecutionContext<TResource, TResourceJob> Context, ItemContext ItemContextObj, TeamChannelItem SourceTeamChannelItem)
        {
            var ResultErrorObj = default(PrinoVex.Web.Common.Error);

            TeamChannelItem DestinationTeamChannelItem = null;

            try
            {
                DestinationTeamChannelItem = ProviderItemConveter.Convert(SourceTeamChannelItem, ItemContextObj.ConverterParam);

                Context.ResourceContext.LogWarningInfo(DestinationTeamChannelItem, SourceTeamChannelItem.ItemID, "Team Channel Convert", HandlerLogger);
            }
            catch (ConvertException ex)
            {
                ResultErrorObj = new Error(ErrorCode.ConversionTeamChannelItem, ex);

                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);

                Context.ResourceContext.LogError(new LogInformation() { FunctionName = "ProcessTeamChannelItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.TeamMember.ToString(), Message = "Team Channel Conversion failed " }, ex, HandlerLogger);

                return ResultErrorObj;
            }
            try
            {
                if (DestinationTeamChannelItem.ParentItemID == null)
                {
                    DestinationTeamChannelItem.ParentItemID = ItemContextObj.Folder?.DestinationID;
                }
                var DestinationItem = Context.Destination.WriteTeamChannel(DestinationTeamChannelItem);

                ItemContextObj.DestinationItem = DestinationItem;

                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false);

                Context.ResourceContext.LogWarningInfo(ItemContextObj.DestinationItem, SourceTeamChannelItem.ItemID, "Team Channel Write", HandlerLogger);
            }
            catch (ProviderException ex)
            {
                ResultErrorObj = new Error(ErrorCode.ProviderTeamChannelItem, ex);

                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, ResultErrorObj);

                Context.ResourceContext.LogError(new LogInformation() { FunctionName = "ProcessTeamChannelItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.TeamMember.ToString(), Message = "Team Channel write failed " }, ex, HandlerLogger);

                return ResultErrorObj;
            }

            return ResultErrorObj;
        }

        #endregion

    }
}
