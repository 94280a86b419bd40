/*
 * Moves team members, team channels, channel messages and emails to a destination. Each item is
 * read, or taken from the item context, on the calling thread, and the destination work is put
 * into a cold Task that goes back to the caller through a ref parameter. Before a new task is
 * created, the previous task held in that ref variable is waited on through WaitForAsyncTask, so
 * each ref variable holds at most one write in flight. Child resource records for sites, lists and
 * channels are stored in a repository under a path built from the workload options, with
 * serialized source and destination metadata. Email writes run from EmailWriteState, which
 * converts the item, maps threads and falls back to a drive upload on some write errors. Finished
 * batches are saved as processed items and queued on a producer-consumer.
 */
using PrinoVex.Forensic.IndexerItems;
using Newtonsoft.Json;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.DataProvider.Repositories;
using PrinoVex.Web.ExecutionHandler.Converter;
using PrinoVex.Web.ProviderFacade;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Aspose.Email.Mime;
using Image = System.Drawing.Image;
using CalendarItem = PrinoVex.Web.Common.CalendarItem;

namespace PrinoVex.Web.ExecutionHandler
{
    public partial class Handler<TResource, TResourceJob> : HandlerBase<TResource, TResourceJob>
       where TResource : Resource
       where TResourceJob : ResourceJob, new()
    {
        /// <summary>
        /// Shape serialized into a channel resource's source and destination metadata; FolderID
        /// carries the channel folder so a later run can locate the channel's files.
        /// </summary>
        private class TeamData
        {
            /// <summary>
            /// Filled from the item's ParentItemID, not from the channel's own ID, when the channel
            /// record is updated.
            /// </summary>
            public string RootId { get; set; }
            /// <summary>
            /// Filled from the item's DriveID for both source and destination.
            /// </summary>
            public string DriveId { get; set; }
            public string FolderID { get; set; }
        }

        /// <summary>
        /// Upserts the child resource record for a site or list: finds it by source ID, creates it
        /// marked for execution when absent, then overwrites both metadata blobs and the
        /// destination ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateChildResourceWorkloadDestinationID<T>(string ResourceParent, SiteListItem Source, SiteListItem Destination, ModuleWorkLoadOptions ModuleWorkLoadOptions) where T : Resource, new()
        {
            // Child resources live under the parent's database path, one level per ResourceParent,
            // e.g. "base/Channel".
            var Param = new ResourceDBParam
            {
                DBRelativePath = $"{ModuleWorkLoadOptions.ResourceSettings.DBRelativePath}/{ResourceParent}",
                ResourceName = ModuleWorkLoadOptions.ResourceSettings.ResourceName
            };
            // Gets the repository for T under the combined path and resource name; the lookup
            // below uses the source item's ID as the key.
            var repo = Repository.MasterRepo.GetResourceRepo<T>(Param);
            // A null result here is what sends the method down the create branch.
            var resource = repo.GetBySourceID(Source.ItemID);
            // A new record is created only when no record exists for this source ID, so repeated
            // runs update the same row rather than adding duplicates.
            if (resource == null)
            {
                // The new() constraint on T allows this construction. Source ID, name and the
                // execution flag are set only here, so an existing record keeps its stored name
                // and MarkedForExecution value.
                resource = new T();
                resource.SourceEmailID = Source.ItemID;
                resource.MarkedForExecution = true;
                resource.Name = Source.ItemName;
            }

            // The metadata container is created when missing so the two assignments below never
            // dereference null.
            if (resource.ResourceMetaData == null)
                resource.ResourceMetaData = new ResourceMetaData();
            // Both blobs are replaced outright and not merged, so any earlier metadata fields that
            // SiteData does not carry are dropped on every call.
            resource.ResourceMetaData.Source = HandlerHelper.SerializeResourceData(new SiteData { RootId = Source.ParentItemID, DriveId = Source.DriveID, Columns = Source.Columns });
            resource.ResourceMetaData.Destination = HandlerHelper.SerializeResourceData(new SiteData { RootId = Destination.ParentItemID, DriveId = Destination.DriveID, Columns = Destination.Columns });
            // DestinationEmailID holds the destination item's ID even though the item is a site or
            // list.
            resource.DestinationEmailID = Destination.ItemID;
            // ID 0 means the record has not been stored yet; anything else is updated in place.
            if (resource.ID == 0)
                repo.Insert(resource);
            else
                repo.Update(resource);
        }

        /// <summary>
        /// Reads the team member synchronously, then queues the destination work as a task so the
        /// next item's read overlaps with this item's write. Returns null when cancelled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Error ProcessTeamMemberItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref Task<Error> WriteTeamMemberTask)
        {
            // This is the method's own return value. On success it stays null, and the item's real
            // outcome comes from the queued task's result.
            Error ResultErrorObj = null;
            TeamMemberItem SourceTeamMemberItem = null;
            try
            {
                // Cancellation returns null, the same value a successful queueing returns, and
                // leaves WriteTeamMemberTask untouched.
                if (CancellationToken.IsCancellationRequested)
                    return null;
                try
                {
                    // Unlike the channel and message handlers, no re-read happens here, so the
                    // member must come from the enumeration.
                    if (ItemContextObj.SourceItem != null)
                    {
                        // A SourceItem of another type throws InvalidCastException. The inner
                        // catch takes only ProviderException, so the outer catch handles it as
                        // FilteringFailedInProvider.
                        SourceTeamMemberItem = (TeamMemberItem)ItemContextObj.SourceItem;
                    }
                    
                    // If no source item was supplied, this stores null, and the source path step
                    // inside the task is skipped.
                    ItemContextObj.SourceItem = SourceTeamMemberItem;
                    Context.ResourceContext.LogWarningInfo(ItemContextObj.SourceItem, null, "Team Member Read", HandlerLogger);
                }
                catch (ProviderException pex)
                {
                    // A provider failure during the read marks the item failed and returns before
                    // any task is created, so the previous write task is not waited on in this
                    // call.
                    ResultErrorObj = new Error(ErrorCode.FilteringFailedInProvider, pex);
                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                    Context.ResourceContext.LogError(new LogInformation { FunctionName = "ProcessTeamMemberItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.TeamMember.ToString(), Message = $@"TeamMember read failed " }, pex, HandlerLogger);
                    return ResultErrorObj;
                }
                // Only one write task per workload runs at a time: the previous one must finish
                // before the next is created, and its error, if any, ends this item.
                if (WriteTeamMemberTask != null)
                {
                    if (WaitForAsyncTask(Context, WorkLoadType.TeamMember, WriteTeamMemberTask, out ResultErrorObj))
                        return ResultErrorObj;
                }

                // The task is created cold and started explicitly below, after the ref variable is
                // assigned, so the caller always holds the running task.
                WriteTeamMemberTask = new Task<Error>(() =>
                {
                    // TaskErrorObj controls every later step. Once any step sets it, the remaining
                    // steps are skipped and it becomes the task's result.
                    Error TaskErrorObj = null;
                    try
                    {

                        try
                        {
                            // Recording the parent path is best effort; a failure is logged and
                            // does not stop the item.
                            if(TaskErrorObj==null && SourceTeamMemberItem!=null)
                                ItemContextObj.ProcessedItemRecord.SourcePath = SourceTeamMemberItem.Properties.OemEmailAddress;
                        }
                        catch (Exception ex)
                        {
                            Context.ResourceContext.LogError(new LogInformation { FunctionName = "Processing TeamMember Status", Message = $@"Failed to Add source parent path" }, ex, HandlerLogger);
                        }

                        try
                        {
                            // Post-processing takes the error by ref so it can report a failure
                            // without throwing. A non-null error afterwards skips group creation,
                            // the master lookup and the alias update.
                            if (TaskErrorObj == null)
                                SourceTeamMemberItem = UserItemPostProcessing(Context, SourceTeamMemberItem, ref TaskErrorObj);
                        }
                        catch (ProviderException pex)
                        {
                            // Writes the current member back to the context before marking it
                            // failed. The error is returned as the task's result.
                            ItemContextObj.SourceItem = SourceTeamMemberItem;
                            ResultErrorObj = new Error(ErrorCode.FilteringFailedInProvider, pex);
                            Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                            Context.ResourceContext.LogError(new LogInformation { FunctionName = "ProcessTeamMemberItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.TeamMember.ToString(), Message = $@"TeamMemberpostprocessing failed " }, pex, HandlerLogger);
                            return ResultErrorObj;
                        }
                        if (TaskErrorObj == null)
                        {
                            try
                            {
                                // Exceptions in this block are only logged. TaskErrorObj is not
                                // set by a caught exception, so the master and alias steps still
                                // run after one.
                                var TeamMemberItem = (TeamMemberItem)ItemContextObj.SourceItem;

                                // Creating the member group on the destination runs only when
                                // permissions are written using the source master; its failure is
                                // logged but still returned as the task's error.
                                if (TaskErrorObj == null && ItemContextObj.ModuleWorkLoadOptions.permissionConfigurations.WritePermissionUsingSourceMaster == true)
                                {
                                    try
                                    {
                                        // Passes the member's GroupName with the team-member
                                        // predefined group kind. A returned error is wrapped in an
                                        // Exception only so it can be logged.
                                        TaskErrorObj = CreateUserGroupProcessByPass(Context, TeamMemberItem.Properties.GroupName, WellKnownPredefinedGroup.TeamMemberGroup, HandlerLogger);
                                        if (TaskErrorObj != null)
                                            Context.ResourceContext.LogError(new LogInformation { FunctionName = "Processing TeamMember Status", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = ItemContextObj.WorkLoadType.ToString(), Message = $@"Failed to Add User Group on Destination" }, new Exception(TaskErrorObj.Message), HandlerLogger);
                                    }
                                    catch (Exception ex)
                                    {
                                        Context.ResourceContext.LogError(new LogInformation { FunctionName = "Processing TeamMember Status", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = ItemContextObj.WorkLoadType.ToString(), Message = $@"Failed to Add User Group on Destination" }, ex, HandlerLogger);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Context.ResourceContext.LogError(new LogInformation { FunctionName = "Processing Resource Status", Message = $@"Failed Update List of process page on resource parameter" }, ex, HandlerLogger);
                            }
                        }

                        // Declared outside the try so the alias step after it can read them even
                        // when loading the configuration threw.
                        PrinoVex.Web.Common.ISourceMaster MasterConfiguration = null;
                        bool IsSourceMasterAliasEnabled = false;
                        try
                        {
                            // InitializeSourceMasterSetting reports failure through the ref error.
                            // A null configuration with no error leaves alias handling off and the
                            // task succeeds.
                            if (TaskErrorObj == null)
                                MasterConfiguration = InitializeSourceMasterSetting(ref TaskErrorObj, Context, ItemContextObj);
                            // Alias handling applies only to a source master of type USER_LIST;
                            // any other type yields SourceMasterMisMatch and turns alias handling
                            // off for this item.
                            if (TaskErrorObj == null && MasterConfiguration != null && MasterConfiguration.AliasEnabled)
                            {
                                IsSourceMasterAliasEnabled = true;

                                if (MasterConfiguration.MasterType != "USER_LIST")
                                {
                                    TaskErrorObj = new Error(ErrorCode.SourceMasterMisMatch, $@"Expected source master type {WellKnownSourceMaster.USER_LIST.ToString()}, found source master type {MasterConfiguration.MasterType}");
                                    Context.ResourceContext.LogError(new LogInformation { FunctionName = "ProcessUserItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.User.ToString(), Message = $@"Source master configuration mismatch" }, new Exception(TaskErrorObj.Message), HandlerLogger);
                                    MasterConfiguration = null;
                                    IsSourceMasterAliasEnabled = false;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Context.ResourceContext.LogError(new LogInformation { FunctionName = "Processing TeamMember Status", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = ItemContextObj.WorkLoadType.ToString(), Message = $@"Failed to Get Source Master Configuration" }, ex, HandlerLogger);
                        }

                        // The alias update needs the destination address, so it runs only after a
                        // matching master configuration was found.
                        if (TaskErrorObj == null && IsSourceMasterAliasEnabled == true)
                        {
                            // The destination address is taken from whatever
                            // ItemContextObj.DestinationItem holds when the task runs, not when it
                            // was queued.
                            CheckAddressProperties(ItemContextObj.DestinationItem, null, out string destination, out bool isValidDestination);
                            try
                            {
                                // An error returned by the alias update becomes the task result.
                                // An exception is only logged and leaves the result as it was.
                                TaskErrorObj = UpdateUserListAlias(Context, MasterConfiguration.AliasName, destination, HandlerLogger);
                            }
                            catch (Exception ex)
                            {
                                Context.ResourceContext.LogError(new LogInformation { FunctionName = "Processing TeamMember Status", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = ItemContextObj.WorkLoadType.ToString(), Message = $@"Failed to Update Group Alias for Source master on Destination" }, ex, HandlerLogger);
                            }
                        }
                        // Returns the error from the first failing step, or null when every step
                        // succeeded or failed only with a logged exception.
                        return TaskErrorObj;
                    }
                    catch (ThreadInterruptedException ex)
                    {
                        // Rethrowing, instead of converting to an Error, makes an interrupted
                        // worker fault the task rather than report an item failure.
                        throw ex;
                    }
                    catch (Exception ex)
                    {
                        // Any other unexpected exception marks the item failed with GenericFailure
                        // and becomes the task's result instead of faulting the task.
                        TaskErrorObj = new Error(ErrorCode.GenericFailure, ex);
                        Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, TaskErrorObj);
                        Context.ResourceContext.LogError(new LogInformation { FunctionName = "ProcessTeamMemberItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.TeamMember.ToString(), Message = $@"Team Member read failed " }, ex, HandlerLogger);
                        return TaskErrorObj;
                    }
                });
                // Task.Start schedules on TaskScheduler.Current. The member's write begins only
                // here, after the ref variable already holds the task.
                WriteTeamMemberTask.Start();
            }
            catch (Exception ex)
            {
                // Catches anything outside the read handler, such as an exception from
                // WaitForAsyncTask or from the cast above, and records it as
                // FilteringFailedInProvider.
                ResultErrorObj = new Error(ErrorCode.FilteringFailedInProvider, ex);
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                Context.ResourceContext.LogError(new LogInformation { FunctionName = "ProcessTeamMembertItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.TeamMember.ToString(), Message = $@"Team Member read failed " }, ex, HandlerLogger);
                return ResultErrorObj;
            }
            // Null here means the item was queued. Its result is known only when the task finishes
            // and the next call waits on it.
            return ResultErrorObj;
        }

        
        /// <summary>
        /// Same read-then-queue pattern as team members, but skips channels whose child resource is
        /// not marked for execution.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Error ProcessTeamChannelItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref Task<Error> WriteChannelTask)
        {
            Error ResultErrorObj = null;
            TeamChannelItem SourceTeamChannelItem = null;
            try
            {
                if (CancellationToken.IsCancellationRequested)
                    return null;

                // A channel whose child resource is not marked for execution returns null before
                // any read. No task is queued, and the previous channel task is not waited on.
                if (!IsChildResourceMarkedForExecution(Context.ResourceContext.Resource.SourceEmailID, ItemContextObj.SourceID, ItemContextObj.ModuleWorkLoadOptions))
                    return null;

                try
                {
                    if (ItemContextObj.SourceItem != null)
                    {
                        SourceTeamChannelItem = (TeamChannelItem)ItemContextObj.SourceItem;
                    }

                    // Partial data from the enumeration is not enough to write, so the full
                    // channel is read again from the source.
                    if (SourceTeamChannelItem == null || (SourceTeamChannelItem != null && SourceTeamChannelItem.IsPartialData))
                    {
                        // Reads by the item's SourceID, with the enclosing folder's SourceID as
                        // ParentID. When the context has no folder, ParentID is null.
                        SourceTeamChannelItem = Context.Source.ReadTeamChannel(new ProviderSelect(ItemContextObj.SourceID)
                        {
                            ParentID = ItemContextObj.Folder?.SourceID,
                        }
                        );
                    }
                    // The context now holds the full channel, so error logs and later steps see
                    // the re-read item rather than the partial one.
                    ItemContextObj.SourceItem = SourceTeamChannelItem;
                    Context.ResourceContext.LogWarningInfo(ItemContextObj.SourceItem, null, "Team Channel Read", HandlerLogger);
                }
                catch (ProviderException pex)
                {
                    ResultErrorObj = new Error(ErrorCode.FilteringFailedInProvider, pex);
                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                    Context.ResourceContext.LogError(new LogInformation { FunctionName = "ProcessChannelItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.TeamChannel.ToString(), Message = $@"Team Channel read failed " }, pex, HandlerLogger);
                    return ResultErrorObj;
                }

                if (WriteChannelTask != null)
                {
                    // As with members, a channel is queued only after the previous channel task
                    // has finished without an error that ends this item.
                    if (WaitForAsyncTask(Context, WorkLoadType.TeamChannel, WriteChannelTask, out ResultErrorObj))
                        return ResultErrorObj;
                }

                WriteChannelTask = new Task<Error>(() =>
                {
                    // Post-processing takes the channel by ref and may replace it. A non-null
                    // error fails the item and ends the task before any record update.
                    var TaskErrorObj = ItemPostProcessing(Context, ref SourceTeamChannelItem, ProviderItemType.Channel);
                    if (TaskErrorObj != null)
                    {
                        ItemContextObj.SourceItem = SourceTeamChannelItem;
                        Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, TaskErrorObj);
                        Context.ResourceContext.LogError(new LogInformation { FunctionName = "ProcessTeamChannelItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.TeamChannel.ToString(), Message = $@"Team channel postprocessing failed " }, new Exception(TaskErrorObj.Message), HandlerLogger);
                        return TaskErrorObj;
                    }

                    // Storing the destination ID on the child resource is best effort; failure is
                    // logged and the channel still counts as processed.
                    if (SourceTeamChannelItem != null && (SourceTeamChannelItem is TeamChannelItem))
                    {
                        try
                        {
                            // The destination channel is the one already stored in
                            // ItemContextObj.DestinationItem, and this task writes nothing to the
                            // destination itself. The path adds the workload type name, so a
                            // DBRelativePath of "r1" with workload TeamChannel gives
                            // "r1/TeamChannel". Overload resolution picks the non-generic
                            // TeamChannelItem version, which updates an existing record only.
                            UpdateChildResourceWorkloadDestinationID(ItemContextObj.WorkLoadType.ToString(), SourceTeamChannelItem, (TeamChannelItem)ItemContextObj.DestinationItem, ItemContextObj.ModuleWorkLoadOptions);
                        }
                        catch (Exception ex)
                        {
                            Context.ResourceContext.LogError(new LogInformation { FunctionName = "ProcessTeamChannelItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.TeamChannel.ToString(), Message = "UpdateChildResourceWorkloadDestinationID failed " }, ex, HandlerLogger);
                        }
                    }

                    try
                    {
                        // The destination item must be a TeamItemBase. A wrong type throws here
                        // and is only logged by the catch below.
                        var TeamItem = (TeamItemBase)ItemContextObj.DestinationItem;
                        // Any lock held from a previous item is released before a new one is
                        // taken, so each item holds at most one devices security group lock.
                        if (ItemContextObj.ModuleWorkLoadOptions.destinationMailboxAttributes != null && !ItemContextObj.ModuleWorkLoadOptions.destinationMailboxAttributes.IsDevicesSecurityGroupAssigned)
                        {
                            if (ItemContextObj.CurrLockDetails != null)
                                GenericConcurrentDictionaryOprations<string, byte>.TryRemove(ItemContextObj.CurrLockDetails.lockDictionary, ItemContextObj.CurrLockDetails.key, out byte value);

                            // The lock is requested for the devices security group's unique name
                            // and the team's member group. The returned details stay on the item
                            // context so the next item can remove them.
                            ItemContextObj.CurrLockDetails = GetTeamAndGroupDevicesSecurityGroupLock(
                                Context,
                                ItemContextObj.ModuleWorkLoadOptions.destinationMailboxAttributes.SecurityGroupUniqueName, TeamItem.MemberGroupUniqueName);
                        }
                    }
                    catch (Exception ex)
                    {
                        Context.ResourceContext.LogError(new LogInformation { FunctionName = "ProcessTeamItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = ItemContextObj.WorkLoadType.ToString(), Message = "call to GetTeamAndGroupDevicesSecurityGroupLock failed " }, ex, HandlerLogger);
                    }
                    // Always null at this point, because a post-processing error already returned
                    // above.
                    return TaskErrorObj;
                });
                WriteChannelTask.Start();
            }
            catch (Exception ex)
            {
                ResultErrorObj = new Error(ErrorCode.FilteringFailedInProvider, ex);
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                Context.ResourceContext.LogError(new LogInformation { FunctionName = "ProcessTeamChannelItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.TeamChannel.ToString(), Message = $@"Channel read failed " }, ex, HandlerLogger);
                return ResultErrorObj;
            }
            return ResultErrorObj;
        }

        /// <summary>
        /// Reads a channel message, resolving a reply's parent, then queues text extraction and the
        /// destination write as a task.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Error ProcessTeamChannelMessageItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref Task<Error> WriteChannelMessageTask)
        {
            Error ResultErrorObj = null;
            TeamChannelMessagesItem SourceTeamChannelMessageItem = null;
            // Set only for a reply that had to be read from the source. A message that arrives
            // complete skips the parent lookup and is written without the reply permission step.
            Web.DataProvider.Model.Resource.ProcessedItem ParentMessageItem = null;
            try
            {
                if (CancellationToken.IsCancellationRequested)
                    return null;
                try
                {
                    if (ItemContextObj.SourceItem != null)
                    {
                        SourceTeamChannelMessageItem = (TeamChannelMessagesItem)ItemContextObj.SourceItem;
                    }

                    // Same re-read rule as channels: a missing or partial message is fetched in
                    // full before anything is queued.
                    if (SourceTeamChannelMessageItem == null || (SourceTeamChannelMessageItem != null && SourceTeamChannelMessageItem.IsPartialData))
                    {
                        // The parent path is folder parent, folder, then the message's parent,
                        // which a reply needs to be located under its thread.
                        SourceTeamChannelMessageItem = Context.Source.ReadTeamChannelMessage(new ProviderSelect(ItemContextObj.SourceID) { ParentIDPath = new[] { ItemContextObj.ConverterParam.Folders.FirstOrDefault()?.SourceParentID, ItemContextObj.ConverterParam.Folders.FirstOrDefault()?.SourceID, ItemContextObj.ProcessedItemRecord.SourceParentID } }
                        );
                        // A reply's parent must already be a processed item; the job summary is
                        // refreshed first so the lookup by SourceParentID sees the latest records.
                        if (SourceTeamChannelMessageItem.IsReplyMessage)
                        {
                            Context.ResourceContext.UpdateResourceJobSummary();
                            // A null result leaves ParentMessageItem null, so the reply is written
                            // once with no polling or permission step.
                            ParentMessageItem = Context.ResourceContext.GetProcessedItem(ItemContextObj.ProcessedItemRecord.SourceParentID, WorkLoadType.TeamChannelMessage);
                        }
                    }



                    ItemContextObj.SourceItem = SourceTeamChannelMessageItem;
                    Context.ResourceContext.LogWarningInfo(ItemContextObj.SourceItem, null, "Team Channel Read Messages", HandlerLogger);
                }
                catch (ProviderException pex)
                {
                    ResultErrorObj = new Error(ErrorCode.FilteringFailedInProvider, pex);
                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                    Context.ResourceContext.LogError(new LogInformation { FunctionName = "ProcessChannelMessageItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.TeamChannelMessage.ToString(), Message = $@"Team Channel Message read failed " }, pex, HandlerLogger);
                    return ResultErrorObj;
                }
                if (WriteChannelMessageTask != null)
                {
                    // As with members and channels, the previous message write must finish before
                    // this one is queued.
                    if (WaitForAsyncTask(Context, WorkLoadType.TeamChannelMessage, WriteChannelMessageTask, out ResultErrorObj))
                        return ResultErrorObj;
                }

                WriteChannelMessageTask = new Task<Error>(() =>
                {
                    try
                    {
                        // Deleted items keep their original attachment IDs. Any exception here,
                        // such as a null attachment list, is logged and post-processing still
                        // runs.
                        if (ItemContextObj.SourceItem != null && !ItemContextObj.SourceItem.IsItemDeleted)
                        {
                            // Attachments are addressed by their content reference from here on,
                            // so AttachmentId is overwritten before post-processing.
                            foreach (var item in SourceTeamChannelMessageItem.Attachments)
                            {
                                item.AttachmentId = item.ContentReference;
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        Context.ResourceContext.LogError(new LogInformation { FunctionName = "ProcessTeamChannelMessageItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.TeamChannelMessage.ToString(), Message = "item resource postprocessing failed" }, ex, HandlerLogger);
                    }
                        
                    // A non-null error from post-processing does not stop the write while the item
                    // survives. It is still returned as the task's result at the end.
                    var TaskErrorObj = ItemPostProcessing(Context, ref SourceTeamChannelMessageItem, ProviderItemType.ChannelMessage);
                    // Post-processing may remove the item, for instance via a regex filter, so the
                    // context is refreshed and a null item ends the task with its error.
                    ItemContextObj.SourceItem = SourceTeamChannelMessageItem;//Important: Since Some Items will be deleted in Post Processor(e.g. Partial Email Address in Regex)
                    if (SourceTeamChannelMessageItem == null)
                        return TaskErrorObj;

                    string convertedData = null;
                    string TextExtractedData = null;
                    // When the workload has no master processing options, the body stays as read.
                    // convertedData stays null, and the merge step below does nothing.
                    MasterProcessingOptions masterProcessingOptions = new MasterProcessingOptions(ItemContextObj.ModuleWorkLoadOptions);
                    if (masterProcessingOptions.HasMasterProcessingOptions())
                    {
                        string emailText = SourceTeamChannelMessageItem.BodyContent;
                        Context.ResourceContext.UpdateResourceJobSummary();
                        // Unlike the reply lookup, this uses the record's own SourceID, with the
                        // summary refreshed first for the same reason.
                        var parentProcessedItem = Context.ResourceContext.GetProcessedItem(ItemContextObj.ProcessedItemRecord.SourceID, WorkLoadType.TeamChannelMessage);

                        // When the processed record belongs to a different message, the body is
                        // taken from the message whose ID matches that record's name.
                        if (parentProcessedItem != null && SourceTeamChannelMessageItem != null
                            && parentProcessedItem.SourceName != SourceTeamChannelMessageItem.MessageID)
                        {
                            LookupState lookupState = new LookupState();
                            // Looks up a message in the same forest, team and channel by the
                            // processed record's SourceName. A null lookup keeps the current body.
                            lookupState.LookupData = GetMessageIdHavingEmailText(
                                Context,
                                SourceTeamChannelMessageItem.ForestId,
                                SourceTeamChannelMessageItem.TeamID,
                                SourceTeamChannelMessageItem.ChannelID,
                                parentProcessedItem.SourceName);

                            if (lookupState.LookupData != null)
                                SourceTeamChannelMessageItem.BodyContent = lookupState.LookupData.Body;
                        }
                        // convertedData starts as the body after any lookup replacement.
                        emailText = SourceTeamChannelMessageItem.BodyContent;
                        convertedData = emailText;
                        // Regex items keep their original body; HTML stripping and entity
                        // replacement apply only to others.
                        if (masterProcessingOptions.TextExtraction && !SourceTeamChannelMessageItem.IsRegEx)
                        {
                            // Only this branch changes convertedData from the raw body. Regex
                            // items and jobs without text extraction keep the body as read.
                            convertedData = RemoveHtmlTags(emailText);
                            convertedData = ReplaceHtmlEntities(convertedData);
                            if (masterProcessingOptions.TextExtractionWithAttachment && ItemContextObj.SourceItem != null)
                            {
                                // The process-tab context takes the job's resource context,
                                // source, destination and authenticator plus the handler's thread
                                // count and failed-files destination. ProducerConsumer is null
                                // when Context is not a WorkLoadJobExecutionContext.
                                ExecutionContextForProcessTab ProcessTabExecutionContext = new ExecutionContextForProcessTab();
                                ProcessTabExecutionContext.WorkLoadFailedFilesDestination = WorkLoadFailedFilesDestination;
                                ProcessTabExecutionContext.ResourceContext = Context.ResourceContext;
                                ProcessTabExecutionContext.Source = Context.Source;
                                ProcessTabExecutionContext.Destination = Context.Destination;
                                ProcessTabExecutionContext.ThreadCount = ServiceConfigurationSettings.ThreadCount;
                                ProcessTabExecutionContext.ProducerConsumer = (Context as WorkLoadJobExecutionContext<TResource, TResourceJob>)?.ProducerConsumer;
                                ProcessTabExecutionContext.SessionInformation = Context.Source.Authenticator;
                                ProcessTabExecutionContext.ResourceWorkLoadOptions = ItemContextObj.ModuleWorkLoadOptions;
                                ProcessTabExecutionContext.KeepDeleted = false;
                                ProcessTabExecutionContext.SpecificCombination = false;

                                Context.ResourceContext.LogWarningInfo(ItemContextObj.SourceItem, null, "Body Extraction Starts", HandlerLogger);
                                try
                                {
                                    // The attachment scratch folder is per item and wiped first so
                                    // text from an earlier run is never mixed in.
                                    string attachmentFolder = Path.Combine(Configurations.ProcessingConfigurations.Default.ScratchSpace, ItemContextObj.SourceItem.ItemID, "Attachments");
                                    if (Directory.Exists(attachmentFolder))
                                        Directory.Delete(attachmentFolder, true);
                                    // The reader is built for this item's attachment folder. A
                                    // null reader is logged, extraction is skipped, and
                                    // TextExtractedData stays null.
                                    IDocumentReader reader = masterProcessingOptions.GetBodyTextExtractionDocumentReader(attachmentFolder);
                                    if (reader == null)
                                        Context.ResourceContext.LogError(new LogInformation { FunctionName = "Exchange Load Document Reader", Message = $@"Unable to load the Document Reader" }, null, HandlerLogger);
                                    else
                                    {
                                        // A returned error is turned into an exception so it
                                        // reaches the single catch below and skips every body
                                        // change.
                                        TextExtractedData = GetTextContentFromMailItem(ProcessTabExecutionContext, out Error errorObj, SourceTeamChannelMessageItem, attachmentFolder, reader);
                                        if (errorObj != null)
                                            throw new Exception(errorObj.ToString());
                                        if (String.IsNullOrEmpty(TextExtractedData))
                                            Context.ResourceContext.LogInfo(new LogInformation { FunctionName = "Exchange MailBox", Message = $@"No Text Extracted is empty" }, HandlerLogger);
                                        else
                                        {
                                            ItemContextObj.ExtractedTextSaveLocation = null;//Initialize file location to blank
                                            // With an empty body the extracted text goes to a file
                                            // and the body becomes generated HTML from the
                                            // metadata.
                                            if (string.IsNullOrEmpty(convertedData))
                                            {
                                                //Body is Empty then save on file
                                                ItemContextObj.ExtractedTextSaveLocation = GetAttachmentBodyTextExtractedLocation(masterProcessingOptions, attachmentFolder);

                                                // CreationTime is nullable. A missing value throws
                                                // InvalidOperationException, which the catch below
                                                // logs, leaving the body unchanged.
                                                DateTime dt = SourceTeamChannelMessageItem.CreationTime.Value;
                                                // Creation time is clamped to the range SQL Server
                                                // datetime accepts, 1753-01-01 to 9999-12-31, so
                                                // storing it cannot overflow.
                                                if (dt < SqlDateTime.MinValue.Value)
                                                    dt = SqlDateTime.MinValue.Value;
                                                if (dt > SqlDateTime.MaxValue.Value)
                                                    dt = SqlDateTime.MaxValue.Value;

                                                // Takes the extracted text by ref together with the
                                                // message ID, clamped time, subject and save
                                                // location. The generated HTML becomes the body.
                                                TextExtractedData = ExchangeHelperMethods.GenerateHTMLContentFromMetaData(SourceTeamChannelMessageItem.MessageID,
                                                dt, SourceTeamChannelMessageItem.Subject, ref TextExtractedData, ItemContextObj.ExtractedTextSaveLocation);

                                                SourceTeamChannelMessageItem.BodyContent = TextExtractedData;
                                            }
                                            else
                                            {
                                                //check for truncation
                                                if (ExchangeHelperMethods.IsBodyHavingDataExceedingFieldLimit(convertedData))
                                                    ItemContextObj.ExtractedTextSaveLocation = GetAttachmentBodyTextExtractedLocation(masterProcessingOptions, attachmentFolder);

                                                //Body is not Empty then save in body coloumn
                                                convertedData = ExchangeHelperMethods.ConvertAttachmentTextToEmailBody(TextExtractedData, convertedData);

                                                // Same clamp as in the empty-body branch, applied
                                                // before the HTML is generated.
                                                DateTime dt = SourceTeamChannelMessageItem.CreationTime.Value;
                                                if (dt < SqlDateTime.MinValue.Value)
                                                    dt = SqlDateTime.MinValue.Value;
                                                if (dt > SqlDateTime.MaxValue.Value)
                                                    dt = SqlDateTime.MaxValue.Value;

                                                // convertedData goes by ref, so the generator may
                                                // change it as well as return the HTML.
                                                TextExtractedData = ExchangeHelperMethods.GenerateHTMLContentFromMetaData(SourceTeamChannelMessageItem.MessageID,
                                                dt, SourceTeamChannelMessageItem.Subject,ref convertedData, ItemContextObj.ExtractedTextSaveLocation);

                                                SourceTeamChannelMessageItem.BodyContent = TextExtractedData;
                                            }
                                        }
                                    }

                                }
                                catch (Exception ex)
                                {
                                    // Extraction failures are logged and the message is still
                                    // written with whatever body it has.
                                    Context.ResourceContext.LogError(new LogInformation { FunctionName = "UpdateEmailContent", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.Email.ToString(), Message = $@"Failed to Update Tab Content {ItemContextObj.SourceItem?.ItemID}" }, ex, HandlerLogger);
                                }
                                Context.ResourceContext.LogWarningInfo(ItemContextObj.SourceItem, null, "Body Extraction Ends", HandlerLogger);
                            }
                        }
                        else
                            convertedData = emailText;
                    }
                    try
                    {
                        // Extracted text is placed before the converted body when both are
                        // present, e.g. "attach text" + "body".
                        if (!string.IsNullOrEmpty(TextExtractedData) && convertedData != "")
                        {
                            // After the non-empty-body branch, TextExtractedData already holds the
                            // generated HTML, so the final body is that HTML followed by
                            // convertedData. When convertedData is empty, the outer condition
                            // fails and the HTML set in the empty-body branch stays as the body.
                            if (convertedData != "")
                                convertedData = TextExtractedData + convertedData;
                            else
                                convertedData = TextExtractedData;
                        }

                        // Empty or whitespace-only results never overwrite the body, so a message
                        // with nothing extracted keeps its original content.
                        if (!string.IsNullOrWhiteSpace(convertedData) && convertedData != "")
                            SourceTeamChannelMessageItem.BodyContent = convertedData;
                    }
                    catch (Exception ex)
                    {
                        Context.ResourceContext.LogError(new LogInformation { FunctionName = "UpdateEmailContent", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.Email.ToString(), Message = $@"Failed to Update Tab Content {ItemContextObj.SourceItem?.ItemID}" }, ex, HandlerLogger);
                    }
                    try
                    {
                        // The written message replaces the context's destination item. The reply
                        // path below may replace it again.
                        ItemContextObj.DestinationItem = Context.Destination.WriteTeamChannelMessage(SourceTeamChannelMessageItem);
                        if (ParentMessageItem != null)
                        {
                            // For a reply, the parent's destination subfolder may not exist yet;
                            // it is polled up to 9 more times, 5 seconds apart, about 45 seconds
                            // at most.
                            int retryCount = 1;
                            var destinationFunction = Context.Destination.GetFunctionDestinationMapping(ParentMessageItem.DestinationPath, Context.Destination.ResourceType);
                            // Each Sleep blocks the task's thread for five seconds. Because the
                            // next message waits on this task, message processing for this
                            // workload is held up for the whole polling time.
                            while (string.IsNullOrEmpty(destinationFunction.DestinationProcessedItemSubPath))
                            {
                                retryCount += 1;
                                if (retryCount > 10)
                                    break;
                                //wait for 5 seconds to create the subfolder
                                System.Threading.Thread.Sleep(5000);
                                destinationFunction = Context.Destination.GetFunctionDestinationMapping(ParentMessageItem.DestinationPath, Context.Destination.ResourceType);
                            }
                            // Once the subfolder exists, read permission is granted and the
                            // message written again so it lands with that access.
                            if (!string.IsNullOrEmpty(destinationFunction.DestinationProcessedItemSubPath))
                            {
                                destinationFunction.GrantReadPermission = true;
                                var ResultErrorObj2 = Context.Destination.AddPermissions(destinationFunction);
                                // The result of the second write replaces the destination item
                                // stored by the first write.
                                ItemContextObj.DestinationItem = Context.Destination.WriteTeamChannelMessage(SourceTeamChannelMessageItem);
                            }
                            else
                                Context.ResourceContext.LogInfo(new LogInformation { FunctionName = "ReplyWrite", Message = $@"No Permission is granted for the Parent Folder {ParentMessageItem.DestinationPath}" }, HandlerLogger);
                        }
                        // Names fall back to the destination item name, and the destination name
                        // to the source name, so the record never keeps both empty.
                        if (string.IsNullOrEmpty(ItemContextObj.ProcessedItemRecord.SourceName))
                            ItemContextObj.ProcessedItemRecord.SourceName = ItemContextObj.DestinationItem?.ItemName;

                        if (string.IsNullOrEmpty(ItemContextObj.ProcessedItemRecord.DestinationName))
                            ItemContextObj.ProcessedItemRecord.DestinationName = ItemContextObj.ProcessedItemRecord.SourceName;

                        // Marks the item as written without error. The task result is still
                        // TaskErrorObj from post-processing.
                        Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, null);
                        Context.ResourceContext.LogWarningInfo(ItemContextObj.DestinationItem, null, "Team Channel Message Write", HandlerLogger);
                    }
                    catch (ProviderException pex)
                    {
                        // Only ProviderException from the write or reply steps is caught here. Any
                        // other exception thrown there faults the task.
                        ResultErrorObj = new Error(ErrorCode.FilteringFailedInProvider, pex);
                        Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                        Context.ResourceContext.LogError(new LogInformation { FunctionName = "ProcessTeamChannelMessageItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.TeamChannelMessage.ToString(), Message = $@"Team Channel Message write failed " }, pex, HandlerLogger);
                        return ResultErrorObj;
                    }
                    return TaskErrorObj;
                });
                WriteChannelMessageTask.Start();
            }
            catch (Exception ex)
            {
                ResultErrorObj = new Error(ErrorCode.FilteringFailedInProvider, ex);
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                Context.ResourceContext.LogError(new LogInformation { FunctionName = "ProcessTeamChannelMessageItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.TeamChannelMessage.ToString(), Message = $@"ChannelMessage read failed " }, ex, HandlerLogger);
                return ResultErrorObj;
            }
            // Null here means the message was queued, not written. The write's outcome is the
            // task's result.
            return ResultErrorObj;
        }

        /// <summary>
        /// Updates the channel's child resource metadata with source and destination root, drive
        /// and folder IDs; expects the record to already exist.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateChildResourceWorkloadDestinationID(string ResourceParent, TeamChannelItem Source, TeamChannelItem Destination, ModuleWorkLoadOptions ModuleWorkLoadOptions)
        {
            var Param = new ResourceDBParam
            {
                DBRelativePath = $"{ModuleWorkLoadOptions.ResourceSettings.DBRelativePath}/{ResourceParent}",
                ResourceName = ModuleWorkLoadOptions.ResourceSettings.ResourceName
            };
            var repo = Repository.MasterRepo.GetResourceRepo<Resource>(Param);
            // A missing record makes the next line throw NullReferenceException. The channel
            // task's try around this call catches and logs it.
            var resource = repo.GetBySourceID(Source.ItemID);
            if (resource.ResourceMetaData == null)
                resource.ResourceMetaData = new ResourceMetaData();
            // RootId comes from the channel's ParentItemID and FolderID from its ChannelFolderID,
            // on both the source and the destination side.
            resource.ResourceMetaData.Source = HandlerHelper.SerializeResourceData(new TeamData { RootId = Source.ParentItemID, DriveId = Source.DriveID, FolderID=Source.ChannelFolderID });
            resource.ResourceMetaData.Destination = HandlerHelper.SerializeResourceData(new TeamData { RootId = Destination.ParentItemID, DriveId = Destination.DriveID, FolderID = Destination.ChannelFolderID});
            resource.DestinationEmailID = Destination.ItemID;
            // Update only. Nothing in this overload inserts a record.
            repo.Update(resource);
        }

        /// <summary>
        /// Holds everything one email write needs so it can run apart from the reading code.
        /// </summary>
        private sealed class EmailWriteState
        {
            /// <summary>
            /// Supplies the converter and the drive upload, which live on the handler rather than
            /// on this state.
            /// </summary>
            public Handler<TResource, TResourceJob> Owner;
            /// <summary>
            /// The raw source email. It is converted first, and the converted copy is what gets
            /// written.
            /// </summary>
            public EmailItem SourceEmailItem;
            public ItemContext ItemContextObj;
            public ExecutionContext<TResource, TResourceJob> Context;
            public Error ResultErrorObj;
            /// <summary>
            /// May be preset by whoever builds this state. When it is null, it is looked up from
            /// the resource context by thread ID.
            /// </summary>
            public Web.DataProvider.Model.Resource.Thread objThread;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal Error WriteEmail() {
                {
                    try
                    {
                        string ThreadID = null;
                        DocumentItem TextExtractedDriveDocument = null;

                        EmailItem SourceEmailItemConverted = null;
                        EmailItem DestinationEmailItem = null;

                        try
                        {
                            // Converts with the item context's converter parameters. A
                            // ConvertException marks the item failed and returns before any write
                            // or thread lookup.
                            SourceEmailItemConverted = Owner.ProviderItemConveter.Convert(SourceEmailItem, ItemContextObj.ConverterParam);
                            Context.ResourceContext.LogWarningInfo(SourceEmailItemConverted, SourceEmailItem.ItemID, "Email Convert", HandlerLogger);
                        }
                        catch (ConvertException cex)
                        {
                            ResultErrorObj = new Error(ErrorCode.ConversionFailure, cex);
                            Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                            Context.ResourceContext.LogError(new LogInformation { FunctionName = "ProcessEmailItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.Email.ToString(), Message = $@"Email Conversion failed " }, cex, HandlerLogger);
                            return ResultErrorObj;
                        }

                        // The thread ID comes from the converted item, so the conversion decides
                        // which thread mapping applies.
                        ThreadID = SourceEmailItemConverted.ThreadID;

                        if (ThreadID != null && objThread == null)
                        {
                            // Looked up only when no thread was supplied. A null lookup leaves
                            // objThread null, and a new mapping is recorded after a successful
                            // write.
                            objThread = Context.ResourceContext.GetEmailThread(ThreadID);
                        }

                        // A cached thread is used only when it belongs to this thread ID;
                        // otherwise the thread ID is cleared so the destination starts a new
                        // thread.
                        if (objThread != null && objThread.SourceThreadID == ThreadID)
                        {
                            SourceEmailItemConverted.ThreadID = objThread.DestinationThreadID;
                        }
                        else
                        {
                            SourceEmailItemConverted.ThreadID = null;
                        }

                        try
                        {
                            // The destination item returned here carries the destination thread ID
                            // used for a new mapping below.
                            DestinationEmailItem = Context.Destination.Write(SourceEmailItemConverted);
                            ItemContextObj.DestinationItem = DestinationEmailItem;
                            if (string.IsNullOrEmpty(ItemContextObj.ProcessedItemRecord.SourceName))
                                ItemContextObj.ProcessedItemRecord.SourceName = DestinationEmailItem?.ItemName;

                            if (string.IsNullOrEmpty(ItemContextObj.ProcessedItemRecord.DestinationName))
                                ItemContextObj.ProcessedItemRecord.DestinationName = ItemContextObj.ProcessedItemRecord.SourceName;

                            Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, null);

                            Context.ResourceContext.LogWarningInfo(ItemContextObj.DestinationItem, SourceEmailItem.ItemID, "Email Write", HandlerLogger);

                        }
                        catch (ProviderException pex)
                        {
                           
                            // The write error is wrapped as WriteFailureInProvider. ErrorCodeIs
                            // then decides whether the drive upload applies.
                            ResultErrorObj = new Error(ErrorCode.WriteFailureInProvider, pex);
                            // The drive upload applies when the write failed for lack of
                            // permission with nothing written, or for any item mismatch.
                            if (DestinationEmailItem == null && Error.ErrorCodeIs(ErrorCode.NotEnoughPermission, ResultErrorObj)
                                || Error.ErrorCodeIs(ErrorCode.ItemMismatch, ResultErrorObj))
                            {
                                try
                                {
                                    if (Error.ErrorCodeIs(ErrorCode.ItemMismatch, ResultErrorObj))
                                        ItemContextObj.ProcessedItemRecord.Note = ErrorCode.ItemMismatch.ToString();
                                    else
                                        ItemContextObj.ProcessedItemRecord.Note = WriteFailReason.NoPermissions.ToString();
                                    // The Note records why the upload was used, then the uploaded
                                    // item's name, e.g. "NoPermissions, name".
                                    ResultErrorObj = Owner.UploadEMLToDrive(Context, ItemContextObj, TextExtractedDriveDocument);
                                    // If no destination item is set after the upload, the Note
                                    // ends with a bare separator, for example "NoPermissions, ".
                                    ItemContextObj.ProcessedItemRecord.Note += ", " + ItemContextObj.DestinationItem?.ItemName;
                                    if (TextExtractedDriveDocument != null)
                                        ItemContextObj.ProcessedItemRecord.DestinationPath = $"Drive\\{WellKnownFolderSupported.EmailFolder.ToString()}";
                                    // The failed flag is false even when the upload returned an
                                    // error. The error travels in the third argument and as the
                                    // return value.
                                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, ResultErrorObj);
                                }
                                catch (ProviderException pexInUploadToDrive)
                                {
                                    // An upload failure replaces the original write error as the
                                    // result.
                                    ResultErrorObj = new Error(ErrorCode.WriteFailureInProvider, pexInUploadToDrive);
                                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, ResultErrorObj);
                                    Context.ResourceContext.LogError(new LogInformation { FunctionName = "ProcessEmailItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.Email.ToString(), Message = $@"Email write failed " }, pex, HandlerLogger);
                                }
                            }
                            else
                                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, false, ResultErrorObj);
                        }
                        // A new source-to-destination thread mapping is saved only after the first
                        // successful write in a thread, so later emails join it.
                        if (ThreadID != null && objThread == null && DestinationEmailItem != null && DestinationEmailItem.ThreadID != null)
                        {
                            // objThread must still be null here. An email that arrived with a
                            // cached thread for a different thread ID is written without a thread
                            // and adds no mapping.
                            var objT = new Web.DataProvider.Model.Resource.Thread
                            {
                                SourceThreadID = ThreadID,
                                DestinationThreadID = DestinationEmailItem.ThreadID
                            };
                            Context.ResourceContext.AddEmailThreadItem(objT);
                        }

                        // Null on a normal write. Otherwise the last error set by conversion, the
                        // write or the upload.
                        return ResultErrorObj;
                    }
                    catch (Exception ex)
                    {
                        // Unexpected exceptions are marked failed with the flag true, unlike
                        // provider write errors above, which pass false.
                        Context.ResourceContext.LogError(new LogInformation { FunctionName = "ProcessEmailItem", ItemID = ItemContextObj.SourceItem?.ItemID, WorkLoadType = WorkLoadType.Email.ToString(), Message = $@"Email write failed " }, ex, HandlerLogger);
                        ResultErrorObj = new Error(ErrorCode.FilteringFailedInProvider, ex);
                        Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                    }
                    return ResultErrorObj;
                }
            }
        }

        private sealed partial class CalendarWriteState
        {
            /// <summary>
            /// Carries the per-item state for a calendar write, mirroring EmailWriteState, plus a
            /// source time zone string.
            /// </summary>
            public ItemContext ItemContextObj;
            public CalendarItem SourceCalendarItem;
            public Handler<TResource, TResourceJob> Owner;
            public Error ResultErrorObj;
            public ExecutionContext<TResource, TResourceJob> Context;
            /// <summary>
            /// Held as a plain string alongside the item. Nothing in this class converts or checks
            /// it.
            /// </summary>
            public string SourceItemTimeZone;
        }

        /// <summary>
        /// Flushes the batch's processed items, queues the batch for the consumers, counts it, and
        /// starts fresh lists so the queued batch is not modified afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void QueueProcessingBatch(ref MainProcessingState MainState, ref BatchProcessingState BatchState)
        {
            // Processed items are saved before the batch is queued, so their records exist before
            // any consumer starts on the batch.
            MainState.Context.ResourceContext.AddUpdateProcessedItem(BatchState.ProcessedItems);
            // The batch context is built from the resource context's own source and destination
            // plus the job. It takes the current item and folder lists by reference, not as
            // copies.
            var CurrentBatchContet = new BatchExecutionContext<TResource, TResourceJob>(MainState.Context.ResourceContext, MainState.Context.ResourceContext.Source, MainState.Context.ResourceContext.Destination, MainState.Context.WorkLoadJob)
            {
                ToProcessItemsContexts = BatchState.ToProcessItemsContexts,
                FolderList = BatchState.FolderList,
                WorkLoadItemProcessingFunction = BatchState.WorkLoadItemProcessing,
                WorkLoadMainProcessingFunction = BatchState.WorkLoadMainProcessing,
                ProducerConsumer = MainState.Context.ProducerConsumer,
            };
            // The completion handler is attached before the batch is queued, so a consumer that
            // finishes it at once cannot complete it unobserved.
            CurrentBatchContet.OnCompleted += OnProcessCategortJobBacthCompleted;
            // Counts the batch as created before AddItem hands it to the consumers.
            MainState.Context.WorkLoadJob.BatchsCreatedCount += 1;
            MainState.Context.ProducerConsumer.AddItem(CurrentBatchContet);
            // Assigning through the ref parameter replaces the lists in the caller's state.
            // FolderList is not replaced, so later batches share the same folder list.
            BatchState.ToProcessItemsContexts = new List<ItemContext>();
            BatchState.ProcessedItems = new List<ProcessedItem>();
        }
    }
}
