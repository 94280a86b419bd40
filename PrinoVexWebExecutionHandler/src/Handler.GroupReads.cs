/*
 * Resolves folder paths and parent IDs, routes each workload type to its item routine, and runs
 * the read half of the group member, site list and generic list item routines.
 * GetWorkLoadJobExecutionFunction hands every listed type the same main routine and a
 * type-specific item routine. Each item routine reads or reuses its source item on the calling
 * thread. It then waits on the task that the previous call left in its ref parameter, and starts a
 * new task for the current item. WaitForAsyncTask and ValidateErrorToDisContinue turn that task's
 * Error result into a stop-or-continue decision, so the previous item's outcome is checked before
 * the next task starts.
 */
namespace PrinoVex.Web.ExecutionHandler
{
    #region USING_DIRECTIVES
    using PrinoVex.Web.Common;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using DM = DataProvider.Model;
    #endregion USING_DIRECTIVES

    public partial class Handler<TResource, TResourceJob> : HandlerBase<TResource, TResourceJob>
        where TResource : DM.Master.Resource
        where TResourceJob : DM.Master.ResourceJob, new()
    {
        /// <summary>
        /// Builds a folder's source path. A stored SourcePath is returned as is; otherwise the
        /// parent taken is the folder in the list whose SourceID is the folder's SourceParentID.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetSourceFolderPath(DM.Resource.Folder Folder, List<DM.Resource.Folder> FolderList)
        {
            if (Folder.SourcePath == null)
            {
                DM.Resource.Folder Parent = (from a in FolderList where a.SourceID == Folder.SourceParentID select a).FirstOrDefault();

                // The parent is looked up one level only, and its own stored SourcePath is used as
                // is. A missing parent makes the folder a root entry, for example SourceName
                // "Inbox" gives "\Inbox".
                if (Parent == null)
                {
                    return "\\" + Folder.SourceName;
                }
                else
                {
                    // If the parent's SourcePath is null, string concatenation treats it as empty,
                    // so "Sub" becomes "\Sub". A root parent "\" would first give "\\Sub", which
                    // the Replace collapses to "\Sub".
                    return (Parent.SourcePath + "\\" + Folder.SourceName).Replace(@"\\", @"\");
                }
            }
            else
            {
                return Folder.SourcePath;
            }
        }

        /// <summary>
        /// Builds a folder's destination path the same way as its source path, but prefers
        /// destination values at each step. A stored DestinationPath wins outright. Otherwise the
        /// name is DestinationName or, failing that, SourceName. The parent is still matched by
        /// SourceID against the folder's SourceParentID.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetDestinationFolderPath(DM.Resource.Folder Folder, List<DM.Resource.Folder> FolderList)
        {
            if (Folder.DestinationPath == null)
            {
                DM.Resource.Folder Parent = (from a in FolderList where a.SourceID == Folder.SourceParentID select a).FirstOrDefault();
                if (Parent == null)
                {
                    // With no parent found, a folder with DestinationName null and SourceName
                    // "Sub" yields "\Sub".
                    return "\\" + (Folder.DestinationName ?? Folder.SourceName);
                }
                else
                {
                    // Example: parent DestinationPath null, SourcePath "\Inbox", and the folder's
                    // DestinationName "Moved" gives "\Inbox\Moved". A parent ending in "\" has its
                    // doubled separator reduced to one.
                    return ((Parent.DestinationPath ?? Parent.SourcePath) + "\\" + (Folder.DestinationName ?? Folder.SourceName)).Replace(@"\\", @"\");
                }
            }
            else
            {
                return Folder.DestinationPath;
            }
        }

        /// <summary>
        /// Finds the SourceID of the folder whose SourcePath equals everything before the last '/'
        /// in the item's Path. For example, "A/B/C" searches for SourcePath "A/B". The result is
        /// null when Path is null, holds no '/', or no folder matches exactly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetSourceFolderParentID(FolderItem FolderItem, List<DM.Resource.Folder> FolderList)
        {
            string ParentPath = null;
            string ParentSourceID = null;
            if (FolderItem.Path != null && FolderItem.Path.Contains('/'))
            {
                // A Path such as "/Top" gives an empty ParentPath, which only matches a folder
                // whose SourcePath is the empty string.
                ParentPath = FolderItem.Path.Substring(0, FolderItem.Path.LastIndexOf('/'));
                ParentSourceID = (from a in FolderList where a.SourcePath == ParentPath select a.SourceID).FirstOrDefault();
            }

            return ParentSourceID;
        }

        /// <summary>
        /// Both out values start as null, and only the listed workload types set them. For any
        /// other type the caller gets null delegates and must check them before invoking. Every
        /// listed type shares ProcessWorkLoadMain and differs only in the item routine.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetWorkLoadJobExecutionFunction(DM.WorkLoadType WorkLoadType, out WorkLoadItemProcessing<TResource, TResourceJob> WorkLoadItemProcessing, out WorkLoadMainProcessing<TResource, TResourceJob> WorkLoadMainProcessing)
        {
            WorkLoadMainProcessing = null;
            WorkLoadItemProcessing = null;
            switch (WorkLoadType)
            {
                // Document, site library file and my-files items share one document routine.
                case DM.WorkLoadType.Document:
                case DM.WorkLoadType.SiteDocumentLibraryFile:
                case DM.WorkLoadType.MyFilesDocument:
                    {
                        WorkLoadMainProcessing = ProcessWorkLoadMain;
                        WorkLoadItemProcessing = ProcessDocumentItem;
                        break;
                    }
                case DM.WorkLoadType.Email:
                    {
                        WorkLoadMainProcessing = ProcessWorkLoadMain;
                        WorkLoadItemProcessing = ProcessEmailItem;
                        break;
                    }
                case DM.WorkLoadType.Calendar:
                    {
                        WorkLoadMainProcessing = ProcessWorkLoadMain;
                        WorkLoadItemProcessing = ProcessCalendarItem;
                        break;
                    }
                case DM.WorkLoadType.Contact:
                    {
                        WorkLoadMainProcessing = ProcessWorkLoadMain;
                        WorkLoadItemProcessing = ProcessContactItem;
                        break;
                    }
                case DM.WorkLoadType.Task:
                    {
                        WorkLoadMainProcessing = ProcessWorkLoadMain;
                        WorkLoadItemProcessing = ProcessTaskItem;
                        break;
                    }
                case DM.WorkLoadType.Category:
                    {
                        WorkLoadMainProcessing = ProcessWorkLoadMain;
                        WorkLoadItemProcessing = ProcessCategoryItem;
                        break;
                    }
                case DM.WorkLoadType.GroupMember:
                    {
                        WorkLoadMainProcessing = ProcessWorkLoadMain;
                        WorkLoadItemProcessing = ProcessGroupMemberItem;
                        break;
                    }
                case DM.WorkLoadType.TeamMember:
                    {
                        WorkLoadMainProcessing = ProcessWorkLoadMain;
                        WorkLoadItemProcessing = ProcessTeamMemberItem;
                        break;
                    }
                case DM.WorkLoadType.TeamChannel:
                    {
                        WorkLoadMainProcessing = ProcessWorkLoadMain;
                        WorkLoadItemProcessing = ProcessTeamChannelItem;
                        break;
                    }
                case DM.WorkLoadType.TeamChannelMessage:
                    {
                        WorkLoadMainProcessing = ProcessWorkLoadMain;
                        WorkLoadItemProcessing = ProcessTeamChannelMessageItem;
                        break;
                    }
                // Document libraries and generic lists both go through the site list item routine.
                case DM.WorkLoadType.SiteDocumentLibrary:
                case DM.WorkLoadType.SiteGenericList:
                    {
                        WorkLoadMainProcessing = ProcessWorkLoadMain;
                        WorkLoadItemProcessing = ProcessSiteListItem;
                        break;
                    }
                case DM.WorkLoadType.SiteGenericListItem:
                    {
                        WorkLoadMainProcessing = ProcessWorkLoadMain;
                        WorkLoadItemProcessing = ProcessSiteGenericListItem;
                        break;
                    }
            }
        }

        /// <summary>
        /// Blocks until the given task finishes, then passes its Error result to
        /// ValidateErrorToDisContinue. The return value is true only when that error stops the
        /// workload, and ReturnError then carries the error to hand back. When the result is false,
        /// ReturnError still holds whatever the check produced, and callers return it on their
        /// normal path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool WaitForAsyncTask(ExecutionContext<TResource, TResourceJob> Context, DM.WorkLoadType WorkLoadType, Task<Error> TaskToWait, out Error ReturnError)
        {
            Error ErrorObj = null;
            ReturnError = null;
            try
            {
                // A null task returns false; a running or already completed task is waited on
                // and its result validated.
                if (TaskToWait != null)
                {
                    // Task.Wait rethrows a faulted or cancelled task's failure as an
                    // AggregateException. That exception lands in the catch below, so the outcome
                    // is false with ReturnError left null.
                    TaskToWait.Wait();
                    ErrorObj = TaskToWait.Result;
                    TaskToWait = null;
                    if (ValidateErrorToDisContinue(Context, WorkLoadType, ErrorObj, out ReturnError))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // The failure is only logged. The method still falls through to false, so the
                // caller goes on to start the next task.
                Context.ResourceContext.LogError(new LogInformation() { FunctionName = nameof(WaitForAsyncTask), Message = "Error waiting Async Task" }, ex, Handler<TResource, TResourceJob>.HandlerLogger);
            }

            return false;
        }

        /// <summary>
        /// Logs the input error's exception when there is one, then asks
        /// Error.ValidateErrorToDisContinue whether the error stops the workload and logs a warning
        /// when it does. The returned value is true only when the error stops the workload, and
        /// ReturnError carries what the static check produced.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateErrorToDisContinue(ExecutionContext<TResource, TResourceJob> Context, DM.WorkLoadType WorkLoadType, Error InputError, out Error ReturnError)
        {
            LogInformation LogInformationObj = new LogInformation();
            // The exception attached to the input error is logged whether or not the error turns
            // out to stop the workload.
            if (InputError != null && InputError.ErrorException != null)
            {
                LogInformationObj = new LogInformation()
                {
                    WorkLoadType = WorkLoadType.ToString(),
                    FunctionName = $"{nameof(Handler<TResource, TResourceJob>)} -> {nameof(ValidateErrorToDisContinue)}",
                    Message = $"Error {nameof(ValidateErrorToDisContinue)}"
                };
                Context.ResourceContext.LogError(LogInformationObj, InputError.ErrorException, Handler<TResource, TResourceJob>.HandlerLogger);
            }

            // The out parameter must be assigned before the short-circuiting check below, because
            // a null InputError skips the static call entirely.
            ReturnError = null;
            if (InputError != null && Error.ValidateErrorToDisContinue(InputError, out ReturnError))
            {
                LogInformationObj = new LogInformation()
                {
                    WorkLoadType = WorkLoadType.ToString(),
                    FunctionName = $"{nameof(Handler<TResource, TResourceJob>)} -> {nameof(ValidateErrorToDisContinue)}",
                    Message = $"WARNING: ERROR ENCOUNTERED FOR DISCOUNTINUATION"
                };
                // The logged exception comes from the error returned by the static check, not from
                // the input error, so it may differ from the one logged above.
                Context.ResourceContext.LogError(LogInformationObj, ReturnError?.ErrorException, Handler<TResource, TResourceJob>.HandlerLogger);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens the resource repository at the settings' DBRelativePath joined with ResourceParent
        /// by "/". For example, "Res" and "P1" give "Res/P1". It then returns the
        /// MarkedForExecution flag of the resource stored under SourceItemID.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsChildResourceMarkedForExecution(string ResourceParent, string SourceItemID, ModuleWorkLoadOptions ModuleWorkLoadOptions)
        {
            DM.Master.ResourceDBParam ResourceDBParamObj = new DM.Master.ResourceDBParam()
            {
                DBRelativePath = ModuleWorkLoadOptions.ResourceSettings.DBRelativePath + "/" + ResourceParent,
                ResourceName = ModuleWorkLoadOptions.ResourceSettings.ResourceName
            };

            // The lookup result is dereferenced directly, so a missing entry surfaces as an
            // exception in the caller's outer catch.
            return Repository.MasterRepo.GetResourceRepo<DM.Master.Resource>(ResourceDBParamObj)
                .GetBySourceID(SourceItemID)
                .MarkedForExecution;
        }

        /// <summary>
        /// Reads one group member, then queues its further processing on a task that the next call
        /// waits for. The caller must pass the same task variable on every call so that each call
        /// waits on the one started before it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Error ProcessGroupMemberItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref Task<Error> WriteGroupMemberTask)
        {
            Error ResultErrorObj = null;
            GroupMemberItem SourceGroupMemberItem = null;
            try
            {
                // Cancellation returns no error and leaves any pending task in the ref parameter
                // untouched and not waited on.
                if (CancellationToken.IsCancellationRequested) return null;
                #region READ_ITEM
                try
                {
                    if (ItemContextObj.SourceItem != null)
                    {
                        // A cached item is reused without any partial-data check. An item of
                        // another type throws InvalidCastException here, which the outer catch
                        // reports as a read failure.
                        SourceGroupMemberItem = (GroupMemberItem)ItemContextObj.SourceItem;
                    }

                    if (SourceGroupMemberItem == null)
                    {
                        // The provider is read only when no cached item exists, scoped by the
                        // item's folder SourceID when a folder is set.
                        SourceGroupMemberItem = Context.Source.ReadGroupMember(new ProviderSelect(ItemContextObj.SourceID) { ParentID = ItemContextObj.Folder?.SourceID });
                    }

                    // The item is stored back on the context so that later steps and the error
                    // logs below see the same object.
                    ItemContextObj.SourceItem = SourceGroupMemberItem;
                    Context.ResourceContext.LogWarningInfo(ItemContextObj.SourceItem, null, "Group Member Read", Handler<TResource, TResourceJob>.HandlerLogger);
                }
                catch (ProviderException outlookProviderException)
                {
                    // A provider failure marks the item's workload state with the error and
                    // returns before any wait. The previous task stays in the ref parameter for
                    // the next call.
                    ResultErrorObj = new Error(ErrorCode.ERROR_CODE_ITEM_READ_FAILED, outlookProviderException);
                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                    Context.ResourceContext.LogError(
                            new LogInformation()
                            {
                                FunctionName = nameof(ProcessGroupMemberItem),
                                ItemID = ItemContextObj.SourceItem?.ItemID,
                                WorkLoadType = DM.WorkLoadType.GroupMember.ToString(),
                                Message = $"GroupMember read failed "
                            },
                            outlookProviderException,
                            Handler<TResource, TResourceJob>.HandlerLogger
                            );

                    return ResultErrorObj;
                }
                #endregion READ_ITEM

                // The previous item's task is waited on before a new one starts, so at most one
                // task per ref variable is in flight. If its error stops the workload, this item
                // is read but no task is started for it.
                if (WriteGroupMemberTask != null)
                {
                    if (WaitForAsyncTask(
                                Context: Context,
                                WorkLoadType: DM.WorkLoadType.GroupMember,
                                TaskToWait: WriteGroupMemberTask,
                                ReturnError: out ResultErrorObj))
                    {
                        return ResultErrorObj;
                    }
                }

                // The three-argument overload runs on this new task and captures the item read
                // above. Assigning it to the ref parameter is what lets the next call wait for it.
                WriteGroupMemberTask = new Task<Error>(() =>
                {
                    return ProcessGroupMemberItem(Context, ItemContextObj, SourceGroupMemberItem);
                });
                // The task is started and not awaited, so this method returns while the work
                // continues.
                WriteGroupMemberTask.Start();
            }
            catch (Exception ex)
            {
                // Any other failure, including a bad cast, is recorded with the same read-failed
                // code as a provider error.
                ResultErrorObj = new Error(ErrorCode.ERROR_CODE_ITEM_READ_FAILED, ex);
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                Context.ResourceContext.LogError(
                    new LogInformation()
                    {
                        FunctionName = "ProcessGroupMembertItem",
                        ItemID = ItemContextObj.SourceItem?.ItemID,
                        WorkLoadType = DM.WorkLoadType.GroupMember.ToString(),
                        Message = $"Group Member read failed "
                    },
                    ex,
                    Handler<TResource, TResourceJob>.HandlerLogger
                    );
                return ResultErrorObj;
            }

            // On the normal path this is the ReturnError left by the wait, or null when there was
            // no earlier task.
            return ResultErrorObj;
        }

        /// <summary>
        /// Works like the group member routine, with two differences. Items whose child resource is
        /// not marked for execution are skipped before any read. Cached items flagged IsPartialData
        /// are read again from the provider.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Error ProcessSiteListItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref Task<Error> WriteSiteListItemTask)
        {
            Error ResultErrorObj = null;
            SiteListItem SourceSiteListItem = null;
            try
            {
                // Returning null here means no error, and the caller's pending task is neither
                // waited on nor replaced.
                if (CancellationToken.IsCancellationRequested) return null;

                // The child resource is looked up under the current resource's SourceEmailID,
                // using the item's SourceID.
                if (IsChildResourceMarkedForExecution(
                            ResourceParent: Context.ResourceContext.Resource.SourceEmailID,
                            ItemContextObj.SourceID,
                            ModuleWorkLoadOptions: ItemContextObj.ModuleWorkLoadOptions
                        ) == false)
                {
                    // The processed-item record is flagged as not marked and saved. The method
                    // then returns null without reading the item or touching the task.
                    ItemContextObj.ProcessedItemRecord.IsMakedForExecution = false;
                    Context.ResourceContext.UpdateProcessedItem(ItemContextObj.ProcessedItemRecord);
                    return null;
                }

                #region READ_ITEM
                try
                {
                    if (ItemContextObj.SourceItem != null)
                    {
                        SourceSiteListItem = (SiteListItem)ItemContextObj.SourceItem;
                    }

                    // A cached item is only trusted when it carries full data. Otherwise it is
                    // replaced by a fresh provider read.
                    if (SourceSiteListItem == null || (SourceSiteListItem != null && SourceSiteListItem.IsPartialData))
                    {
                        SourceSiteListItem = Context.Source.ReadSiteListItem(new ProviderSelect(ItemContextObj.SourceID) { ParentID = ItemContextObj.Folder?.SourceID });
                    }

                    ItemContextObj.SourceItem = SourceSiteListItem;
                    Context.ResourceContext.LogWarningInfo(ItemContextObj.SourceItem, null, "SiteList Read", Handler<TResource, TResourceJob>.HandlerLogger);
                }
                catch (ProviderException siteListItemProviderException)
                {
                    // The workload type for state and logs comes from the item's job, because this
                    // routine serves both document libraries and generic lists.
                    ResultErrorObj = new Error(ErrorCode.ERROR_CODE_ITEM_READ_FAILED, siteListItemProviderException);
                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                    Context.ResourceContext.LogError(
                            new LogInformation()
                            {
                                FunctionName = nameof(ProcessSiteListItem),
                                ItemID = ItemContextObj.SourceItem?.ItemID,
                                WorkLoadType = ItemContextObj.WorkLoadJob.WorkLoadType.ToString(),
                                Message = $"SiteListItem read failed "
                            },
                            siteListItemProviderException,
                            Handler<TResource, TResourceJob>.HandlerLogger
                            );

                    return ResultErrorObj;
                }
                #endregion READ_ITEM

                // As in the group member routine, waiting first keeps one task per ref variable
                // and lets the previous item's error stop the run before another task starts.
                if (WriteSiteListItemTask != null)
                {
                    if (WaitForAsyncTask(
                                Context: Context,
                                WorkLoadType: ItemContextObj.WorkLoadJob.WorkLoadType,
                                TaskToWait: WriteSiteListItemTask,
                                ReturnError: out ResultErrorObj))
                    {
                        return ResultErrorObj;
                    }
                }

                // The lambda captures the item read above, and the ref parameter now points at
                // this task for the next call.
                WriteSiteListItemTask = new Task<Error>(() =>
                {
                    return ProcessSiteListItem(Context, ItemContextObj, SourceSiteListItem);
                });
                WriteSiteListItemTask.Start();
            }
            catch (Exception ex)
            {
                // Failures outside the provider read, such as the repository lookup or a bad cast,
                // land here with the read-failed code.
                ResultErrorObj = new Error(ErrorCode.ERROR_CODE_ITEM_READ_FAILED, ex);
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                Context.ResourceContext.LogError(
                    new LogInformation()
                    {
                        FunctionName = nameof(ProcessSiteListItem),
                        ItemID = ItemContextObj.SourceItem?.ItemID,
                        WorkLoadType = ItemContextObj.WorkLoadJob.WorkLoadType.ToString(),
                        Message = $"Site Item read failed "
                    },
                    ex,
                    Handler<TResource, TResourceJob>.HandlerLogger
                    );
                return ResultErrorObj;
            }

            // This is null when no earlier task existed, or else whatever the validation of that
            // task's result left in ReturnError.
            return ResultErrorObj;
        }

        /// <summary>
        /// Handles generic list items like ProcessSiteListItem, but has no marked-for-execution
        /// check. A fresh read is also given a parent ID path built from the resource's stored
        /// source metadata.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Error ProcessSiteGenericListItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref Task<Error> WriteSiteGenericListItemTask)
        {
            Error ResultErrorObj = null;
            SiteListItemItem SourceSiteGenericListItem = null;
            try
            {
                // Cancellation yields no error and leaves the pending task in the ref parameter as
                // it is.
                if (CancellationToken.IsCancellationRequested) return null;

                #region READ_ITEM
                try
                {
                    if (ItemContextObj.SourceItem != null)
                    {
                        SourceSiteGenericListItem = (SiteListItemItem)ItemContextObj.SourceItem;
                    }

                    // A fresh read happens when there is no cached item or the cached one is
                    // partial.
                    if (SourceSiteGenericListItem == null || (SourceSiteGenericListItem != null && SourceSiteGenericListItem.IsPartialData))
                    {
                        var resourceMetaData = Context.ResourceContext.Resource?.ResourceMetaData;
                        // The metadata's Source value is deserialized as dynamic, so RootId is
                        // resolved at run time. When there is no metadata, source stays null.
                        dynamic source = resourceMetaData != null ? HandlerHelper.DeserializeResourceData<dynamic>(Context.ResourceContext.Resource.ResourceMetaData?.Source) : null;
                        // When source is available, ParentIDPath is the root ID followed by the
                        // SourceID of the first converter folder. Otherwise it is null and only
                        // ParentID scopes the read.
                        SourceSiteGenericListItem = Context.Source.ReadSiteGenericListItem(
                            new ProviderSelect(ItemContextObj.SourceID)
                            {
                                ParentID = ItemContextObj.Folder?.SourceID,
                                ParentIDPath = source != null ? new string[]
                                {
                                    source?.RootId,
                                    ItemContextObj.ConverterParam.Folders[0]?.SourceID,
                                } : null,
                            });
                    }

                    // Storing the fresh item back on the context lets later steps and the error
                    // logs use it.
                    ItemContextObj.SourceItem = SourceSiteGenericListItem;
                    Context.ResourceContext.LogWarningInfo(ItemContextObj.SourceItem, null, "SiteGenericList Item Read", Handler<TResource, TResourceJob>.HandlerLogger);
                }
                catch (ProviderException outlookProviderException)
                {
                    // The item state is marked with the read error before returning, and the
                    // previous task stays in the ref parameter.
                    ResultErrorObj = new Error(ErrorCode.ERROR_CODE_ITEM_READ_FAILED, outlookProviderException);
                    Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                    Context.ResourceContext.LogError(
                            new LogInformation()
                            {
                                FunctionName = nameof(ProcessSiteGenericListItem),
                                ItemID = ItemContextObj.SourceItem?.ItemID,
                                WorkLoadType = ItemContextObj.WorkLoadJob.WorkLoadType.ToString(),
                                Message = $"SiteGenericList Item read failed "
                            },
                            outlookProviderException,
                            Handler<TResource, TResourceJob>.HandlerLogger
                            );

                    return ResultErrorObj;
                }
                #endregion READ_ITEM

                // The wait on the previous item's task comes after this item's read, so the read
                // overlaps that task's work.
                if (WriteSiteGenericListItemTask != null)
                {
                    if (WaitForAsyncTask(
                                Context: Context,
                                WorkLoadType: ItemContextObj.WorkLoadJob.WorkLoadType,
                                TaskToWait: WriteSiteGenericListItemTask,
                                ReturnError: out ResultErrorObj))
                    {
                        return ResultErrorObj;
                    }
                }

                // The started task replaces the ref value, so the next call waits on it before
                // queuing its own.
                WriteSiteGenericListItemTask = new Task<Error>(() =>
                {
                    return ProcessSiteGenericListItem(Context, ItemContextObj, SourceSiteGenericListItem);
                });
                WriteSiteGenericListItemTask.Start();
            }
            catch (Exception ex)
            {
                // Any failure outside the provider read is recorded with the read-failed code and
                // returned.
                ResultErrorObj = new Error(ErrorCode.ERROR_CODE_ITEM_READ_FAILED, ex);
                Context.ResourceContext.UpdateWorkLoadItemState(ItemContextObj, true, ResultErrorObj);
                Context.ResourceContext.LogError(
                    new LogInformation()
                    {
                        FunctionName = nameof(ProcessSiteGenericListItem),
                        ItemID = ItemContextObj.SourceItem?.ItemID,
                        WorkLoadType = ItemContextObj.WorkLoadJob.WorkLoadType.ToString(),
                        Message = $"SiteGenericList Item read failed "
                    },
                    ex,
                    Handler<TResource, TResourceJob>.HandlerLogger
                    );
                return ResultErrorObj;
            }

            // The result is whatever the wait's validation left in ReturnError, or null if nothing
            // was waited on.
            return ResultErrorObj;
        }
    }
}
