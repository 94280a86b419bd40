/*
 * Records folder items for a work load job and moves folder structures from a source to a
 * destination. The first overload only stores each resource of a list as an already completed
 * folder record, without reading or writing anything. The second walks source folders page by page
 * through the ReadFolder delegate, or through a list the caller supplies. It can add a root entry
 * on the first page, fetches full data for partial items, converts each item and writes it through
 * the WriteFolder delegate, then stores a folder record with source and destination ids, names and
 * paths. Both overloads share one in-memory list of stored folders, which they read and append to
 * as they go, so later items can find their parents and skip folders already done. Both keep the
 * job's ProcessedCount and save it through UpdateWorkLoadJob.
 */
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.ExecutionHandler.Converter;
using PrinoVex.Web.ProviderFacade;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using static PrinoVex.Web.ExecutionHandler.HandlerHelper;

namespace PrinoVex.Web.ExecutionHandler
{
    /// <summary>
    /// This partial class is responsible for carry the Processing of each ExecuteExecution.
    /// </summary>
    /// <typeparam name="TResource">Resource Type</typeparam>
    /// <typeparam name="TResourceJob"> Resource Job Type</typeparam>
    public partial class Handler<TResource, TResourceJob> : HandlerBase<TResource, TResourceJob>
        where TResource : Resource
        where TResourceJob : ResourceJob, new()
    {
        /// <summary>
        /// Records each resource of the list as a completed folder item of the work load job,
        /// unless a folder item for it already exists.
        /// </summary>
        /// <param name="Context"> Context of WorkLoadJob which Resource handler want to process</param>
        /// <param name="ResourceList"> List of Recodes to Process.</param>
        /// <returns>Error if any otherwise return nulll.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Error ProcessWorkLoadFolders(WorkLoadJobExecutionContext<TResource, TResourceJob> Context, List<TResource> ResourceList)
        {
            // The job is taken before the try block so the catch block can still log its workload
            // type.
            WorkLoadJob WorkLoadJob = Context.WorkLoadJob;
            try
            {
                // Team, Group and Site resources are matched to existing folders by internal id
                // against SourceID; every other resource type is matched by name against
                // SourcePath. For example, a Site resource with SourceInternalID "abc" matches a
                // folder whose SourceID is "abc", while a mailbox resource named "Sales" matches a
                // folder whose SourcePath is "Sales".
                bool UseInternalID = (new List<string>() {
                    typeof(Team).FullName, typeof(PrinoVex.Web.DataProvider.Model.Master.Group).FullName, typeof(Site).FullName
                }).Exists(x => x == typeof(TResource).FullName);
                // The stored folders of this workload type are loaded once. New ones are appended
                // to this list below, so a resource that appears twice in ResourceList finds the
                // first record and is not stored a second time.
                var FolderList = Context.ResourceContext.GetFolderItems(WorkLoadJob.WorkLoadType);
                foreach (var Resource in ResourceList)
                {
                    // The ternary picks the same kind of key on both sides, either id against id
                    // or path against name.
                    var _Folder = FolderList.FirstOrDefault(y => (UseInternalID ? y.SourceID : y.SourcePath) == (UseInternalID ? Resource.SourceInternalID : Resource.Name));
                    if (_Folder == null)
                    {
                        // The new record is marked completed right away, and its names and paths
                        // on both sides are set to the resource name. Its parent ids stay null
                        // unless the switch below sets them.
                        _Folder = new Folder()
                        {
                            WorkLoadType = WorkLoadJob.WorkLoadType,
                            SourceParentID = null,
                            SourceName = Resource.Name,
                            SourcePath = Resource.Name,
                            DestinationParentID = null,
                            DestinationName = Resource.Name,
                            DestinationPath = Resource.Name,
                            IsMakedForExecution = Resource.MarkedForExecution,
                            Error = null,
                            Status = ExecutionStatus.Completed,
                            CompletedOn = DateTime.Now,
                        };
                        // The workload type decides which identifiers fill SourceID and
                        // DestinationID. The five types listed first use the internal ids and all
                        // others use the email ids. MailboxPersonalArchive and SubSites also take
                        // their parent ids from ResourceDBParam's source and destination resource
                        // ids.
                        switch (WorkLoadJob.WorkLoadType)
                        {
                            case WorkLoadType.AssosiatedVideosForSites:
                            case WorkLoadType.TeamChannelFile:
                            case WorkLoadType.OneDrive:
                            case WorkLoadType.OneDriveForBusiness:
                            case WorkLoadType.SitesPages:
                                _Folder.SourceID = Resource.SourceInternalID;
                                _Folder.DestinationID = Resource.DestinationInternalID;
                                break;
                            case WorkLoadType.MailboxPersonalArchive:
                                _Folder.SourceID = Resource.SourceEmailID;
                                _Folder.DestinationID = Resource.DestinationEmailID;
                                _Folder.SourceParentID = ResourceDBParam.SourceResourceID;
                                _Folder.DestinationParentID = ResourceDBParam.DestinationResourceID;
                                break;
                            case WorkLoadType.SubSites:
                                _Folder.SourceID = Resource.SourceEmailID;
                                _Folder.DestinationID = Resource.DestinationEmailID;
                                _Folder.SourceParentID = ResourceDBParam.SourceResourceID;
                                _Folder.DestinationParentID = ResourceDBParam.DestinationResourceID;
                                break;
                            default:
                                _Folder.SourceID = Resource.SourceEmailID;
                                _Folder.DestinationID = Resource.DestinationEmailID;
                                break;
                        }
                        // The record is saved first and then appended to the local list, so the
                        // duplicate check at the top of the loop sees it for the next resource.
                        Context.ResourceContext.AddUpdateFolderItem(_Folder);
                        FolderList.Add(_Folder);
                    }
                    // The counter grows for every resource, whether its folder already existed or
                    // was just added. It is saved only once, after the loop, so if an exception
                    // stops the loop, the folders already added stay stored but the new count is
                    // not saved.
                    WorkLoadJob.ProcessedCount += 1;
                }
                Context.ResourceContext.UpdateWorkLoadJob(WorkLoadJob);
            }
            catch (Exception e)
            {
                // Any exception is logged with the workload type and turned into
                // Handler_SomethingWentWrong. A null return means every resource was handled.
                Context.ResourceContext.LogError(new LogInformation()
                {

                    WorkLoadType = WorkLoadJob.WorkLoadType.ToString(),
                    Message = "ProcessWorkLoadFolders"
                }, e, HandlerLogger);
                return new Error(ErrorCode.Handler_SomethingWentWrong, e);
            }
            return null;
        }

        /// <summary>
        /// Responsible to handle all read, convert and write execution of the folders of module wise resource data.</summary>
        /// <param name="ResourceList"> List of Recodes to Process.</param>
        /// <returns>Error if any otherwise return nulll.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Error ProcessWorkLoadFolders(WorkLoadJobExecutionContext<TResource, TResourceJob> Context, ReadFolder ReadFolder, WriteFolder WriteFolder, List<FolderItem> WellKnownFolderList, string[] SourceParentIdPath = null, string ParentId = null)
        {
            // Holds the latest error passed back by ValidateErrorToDisContinue. It is returned at
            // the end, so the method can return an error even when no error stopped the run.
            Error ConverterError = null;
            List<Folder> ProcessedFolders = null;
            // Makes the root-folder and well-known-list setup run only for the first page.
            bool Once = false;
            IPageIterator<FolderItem> IPageIterator = null;
            // A non-null WellKnownFolderList means the caller supplies the folders and ReadFolder
            // is never called. In that case the do-while loop runs exactly once, because its loop
            // condition needs IsSPOPageResource to be false.
            bool IsSPOPageResource = (WellKnownFolderList != null);
            var WorkLoadJob = Context.WorkLoadJob;
            // Module settings for this workload type give the page size and decide whether a root
            // folder is created, whether the job is split by folder, and whether folder names must
            // be unique.
            var ModuleWorkLoadOption = HandlerHelper.GetModuleWorkLoadOptions(WorkLoadJob.WorkLoadType, ModuleSettings);
            // ParentIDPath and ParentID limit the read to the folders under the given parent. Both
            // are null when the caller passes nothing.
            ProviderQuery Query = new ProviderQuery()
            {
                PageSize = ModuleWorkLoadOption.ListPageSize,
                ParentIDPath = SourceParentIdPath,
                ParentID = ParentId,
            };
            try
            {
                // Both delegates must be bound to instances that implement IResourceServices.
                // Otherwise this cast, or the later use of Writer.ResourceID, throws and the outer
                // catch returns Handler_SomethingWentWrong.
                var Reader = (IResourceServices)ReadFolder.Target;
                var Writer = (IResourceServices)WriteFolder.Target;
                // When a SharePoint Online source goes to a Team destination, the known folders
                // are gathered from the Email and Calendar workloads together, not from the
                // current workload type.
                if (Project.ProjectMode == ProjectMode.SharePointToTeam && Project.SourceType == ProviderType.SharePointOnlineProvider && Project.DestinationType == ProviderType.TeamProvider)
                {
                    ProcessedFolders = new List<Folder>();
                    ProcessedFolders.AddRange(Context.ResourceContext.GetFolderItems(WorkLoadType.Email));
                    ProcessedFolders.AddRange(Context.ResourceContext.GetFolderItems(WorkLoadType.Calendar));
                }
                else
                {
                    ProcessedFolders = Context.ResourceContext.GetFolderItems(WorkLoadJob.WorkLoadType);
                }
                if (!IsSPOPageResource)
                {
                    // If the reader returns no iterator, nothing is processed and the method
                    // returns null.
                    IPageIterator = ReadFolder(Query);
                }
                if (IPageIterator != null || IsSPOPageResource)
                {
                    // The converter gets the same ProcessedFolders list, so folders added during
                    // this run are visible to later conversions.
                    var Param = new ConverterParam(Writer.ResourceID, WorkLoadJob.WorkLoadType, ModuleSettings)
                    {
                        Folders = ProcessedFolders,
                        ResourceContext = Context.ResourceContext.Resource
                    };
                    // Each pass handles one page. Cancellation is checked before the page and
                    // again before each item, and the method then leaves with the current
                    // ConverterError.
                    do
                    {
                        if (CancellationToken.IsCancellationRequested) break;
                        List<FolderItem> SourceItems = null;
                        if (!IsSPOPageResource)
                        {
                            SourceItems = IPageIterator.GetPageData();
                        }
                        else
                        {
                            // In the caller-supplied case the list starts empty and is filled from
                            // WellKnownFolderList in the first-page block below.
                            SourceItems = new List<FolderItem>();
                        }

                        if (!Once)
                        {
                            if (IsSPOPageResource)
                            {
                                SourceItems.AddRange(WellKnownFolderList);
                            }

                            // When CreateRootFolder is set and no stored folder has a null source
                            // parent, a synthetic item with ItemID "ROOT" and path "\\" is put at
                            // the front of the first page. It is then converted and written before
                            // its children, so they can link to it. Its name is the resource's
                            // source email id.
                            if (ModuleWorkLoadOption.CreateRootFolder)
                            {
                                if (!Once)
                                    if (ProcessedFolders.FirstOrDefault(x => x.SourceParentID == null) == null)
                                    {
                                        // Workload types not listed in the switch leave the
                                        // default FolderType. Email maps to Users, not to a mail
                                        // folder type.
                                        var FolderType = default(FolderType);
                                        switch (WorkLoadJob.WorkLoadType)
                                        {
                                            case WorkLoadType.Document:
                                                FolderType = FolderType.Files;
                                                break;
                                            case WorkLoadType.Calendar:
                                                FolderType = FolderType.Calendar;
                                                break;
                                            case WorkLoadType.Contact:
                                                FolderType = FolderType.Contact;
                                                break;
                                            case WorkLoadType.Email:
                                                FolderType = FolderType.Users;
                                                break;
                                            case WorkLoadType.Task:
                                                FolderType = FolderType.Task;
                                            break;
                                        }
                                        SourceItems.Insert(0, new FolderItem(Context.Source.ResourceID, null)
                                        {
                                            ItemName = Context.ResourceContext.Resource.SourceEmailID,
                                            ItemID = "ROOT",
                                            IsRootFolder = true,
                                            FolderType = FolderType,
                                            Path = "\\"
                                        });
                                    }
                            } else if (ModuleWorkLoadOption.SplitType == JobSplitType.ByFolder)
                            {
                                if (ProcessedFolders.FirstOrDefault(x => x.SourceParentID == null) == null)
                                {
                                    if (Reader is MicrosoftResourceService || Reader is PSTResourceService)
                                    {
                                        if (WorkLoadJob.WorkLoadType != WorkLoadType.Calendar &&
                                    WorkLoadJob.WorkLoadType != WorkLoadType.Email &&
                                    WorkLoadJob.WorkLoadType != WorkLoadType.Task)
                                        {
                                            if (WorkLoadJob.WorkLoadType == WorkLoadType.SiteDocumentLibrary &&
                                                Context.ResourceContext.Resource.ResourceMetaData != null)
                                            {
                                                // For a site document library, the root record uses
                                                // the FolderID values taken from the resource's
                                                // source and destination metadata, together with the
                                                // resource's name.
                                                var SourceFolderID = (string)DeserializeResourceData<dynamic>(Context.ResourceContext.Resource.ResourceMetaData.Source).FolderID;
                                                var DestinationFolderID = (string)DeserializeResourceData<dynamic>(Context.ResourceContext.Resource.ResourceMetaData.Destination).FolderID;
                                                // The record is added only if no stored folder
                                                // already has that source folder id, so a rerun does
                                                // not store it twice.
                                                if (ProcessedFolders.FirstOrDefault(x => x.SourceID == SourceFolderID) == null)
                                                {
                                                    var folder = new Folder()
                                                    {
                                                        SourceName = Context.ResourceContext.Resource.Name,
                                                        SourceID = SourceFolderID,
                                                        DestinationName = Context.ResourceContext.Resource.Name,
                                                        DestinationID = DestinationFolderID,
                                                        WorkLoadType = WorkLoadJob.WorkLoadType,
                                                        Status = ExecutionStatus.Completed,
                                                        SourcePath = "\\",
                                                        DestinationPath = "\\",
                                                    };
                                                    Context.ResourceContext.AddUpdateFolderItem(folder);
                                                    ProcessedFolders.Add(folder);
                                                }
                                            } else
                                            {
                                                // In every other case the root record uses "ROOT" as
                                                // the id on both sides and empty names, with "\\" as
                                                // both paths.
                                                var folder = new Folder()
                                                {
                                                    SourceName = "",
                                                    SourceID = "ROOT",
                                                    DestinationName = "",
                                                    DestinationID = "ROOT",
                                                    WorkLoadType = WorkLoadJob.WorkLoadType,
                                                    Status = ExecutionStatus.Completed,
                                                    SourcePath = "\\",
                                                    DestinationPath = "\\",
                                                };
                                                Context.ResourceContext.AddUpdateFolderItem(folder);
                                                ProcessedFolders.Add(folder);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Set after the first page, so the setup above never runs again for later
                        // pages.
                        Once = true;

                        foreach (var PageItem in SourceItems)
                        {
                            if (CancellationToken.IsCancellationRequested) break;
                            // Called before each item with the running error. If it says to stop,
                            // that error is returned; otherwise ConverterError takes the value it
                            // passes back.
                            if (ValidateErrorToDisContinue(Context,WorkLoadJob.WorkLoadType, ConverterError, out ConverterError))
                            {
                                return ConverterError;
                            }
                            FolderItem SourcefolderItem = PageItem;
                            // Root items from the source are skipped unless CreateRootFolder is
                            // set, and only in that mode is the synthetic root from above
                            // processed.
                            if (!SourcefolderItem.IsRootFolder || ModuleWorkLoadOption.CreateRootFolder)
                            {
                                var Folder = ProcessedFolders.FirstOrDefault(x => x.SourceID == SourcefolderItem.ItemID);
                                // Folders already stored are skipped unless their last attempt
                                // ended in Error, so a rerun retries only the failed folders.
                                if (Folder == null || (Folder != null && Folder.Status == ExecutionStatus.Error))
                                {
                                    var Select = new ProviderSelect(SourcefolderItem.ItemID)
                                    {
                                        ParentIDPath = SourceParentIdPath,
                                    };
                                    try
                                    {
                                        // Items that carry only partial data are read again in
                                        // full through the reader method for their workload.
                                        // Complete items, and workload types not listed here, pass
                                        // through unchanged.
                                        switch (WorkLoadJob.WorkLoadType)
                                        {
                                            case WorkLoadType.Email:
                                                if (SourcefolderItem.IsPartialData)
                                                {
                                                    SourcefolderItem = Reader.ReadEmailFolder(Select);
                                                }
                                                break;
                                            case WorkLoadType.Calendar:
                                                if (SourcefolderItem.IsPartialData)
                                                {
                                                    SourcefolderItem = Reader.ReadCalendarFolder(Select);
                                                }
                                                break;
                                            case WorkLoadType.Contact:
                                                if (SourcefolderItem.IsPartialData)
                                                {
                                                    SourcefolderItem = Reader.ReadContactFolder(Select);
                                                }
                                                break;
                                            case WorkLoadType.Task:
                                                if (SourcefolderItem.IsPartialData)
                                                {
                                                    SourcefolderItem = Reader.ReadTaskFolder(Select);
                                                }
                                                break;
                                            case WorkLoadType.Document:
                                            case WorkLoadType.SiteDocumentLibrary:
                                            case WorkLoadType.Cases:
                                                if (SourcefolderItem.IsPartialData)
                                                {
                                                    SourcefolderItem = Reader.ReadDocumentFolder(Select);
                                                }
                                                break;
                                        }
                                        Context.ResourceContext.LogWarningInfo(SourcefolderItem, null, "Folder Read", HandlerLogger);
                                    }
                                    catch (ProviderException e)
                                    {
                                        // If the read fails, the folder record is marked failed.
                                        // The provider error then decides whether the whole run
                                        // stops; otherwise only this item is skipped.
                                        UpdateFolderRecordToFailed("Folder read falied", e,
                                            Folder, SourcefolderItem, WorkLoadJob.WorkLoadType, Context.ResourceContext);
                                        if (ValidateErrorToDisContinue(Context, Context.WorkLoadJob.WorkLoadType, e.Error, out ConverterError))
                                        {
                                            return ConverterError;
                                        }
                                        continue;
                                    }

                                    // The item read again may not carry the "ROOT" parent marker,
                                    // so it is copied from the page item to keep the link to the
                                    // synthetic root.
                                    if (PageItem.ParentItemID == "ROOT")
                                    {
                                        SourcefolderItem.ParentItemID = PageItem.ParentItemID;
                                    }

                                    FolderItem TargetfolderItem = null;
                                    try
                                    {

                                        // Turns the source item into an item for the destination,
                                        // using the workload type, module settings and stored
                                        // folders held in Param.
                                        TargetfolderItem = ProviderItemConveter.Convert(SourcefolderItem, Param);
                                        Context.ResourceContext.LogWarningInfo(TargetfolderItem, SourcefolderItem.ItemID, "Folder Convert", HandlerLogger);
                                    }
                                    catch (ConvertException e)
                                    {
                                        // A conversion failure marks the record failed and skips
                                        // the item without calling ValidateErrorToDisContinue, so
                                        // a conversion error never stops the run here.
                                        UpdateFolderRecordToFailed("Folder convert falied", e, Folder, SourcefolderItem,
                                            WorkLoadJob.WorkLoadType, Context.ResourceContext);
                                        continue;
                                    }
                                    if (ModuleWorkLoadOption.RequiredUniqueName)
                                    {
                                        // Adjusts the target name against the folders already
                                        // stored when the module requires unique names.
                                        SetUniqueFolderName(ProcessedFolders, TargetfolderItem);
                                    }

                                    // When the source gives no parent, one is worked out from the
                                    // converted item and the stored folders.
                                    if (SourcefolderItem.ParentItemID == null)
                                        SourcefolderItem.ParentItemID = GetSourceFolderParentID(TargetfolderItem, ProcessedFolders);

                                    FolderItem DestinationFolder = null;
                                    try
                                    {
                                        // The written folder supplies the destination id, parent
                                        // id and name stored below.
                                        DestinationFolder = WriteFolder(TargetfolderItem);
                                        Context.ResourceContext.LogWarningInfo(DestinationFolder, SourcefolderItem.ItemID, "Folder Write", HandlerLogger);
                                    }
                                    catch (ProviderException e)
                                    {
                                        UpdateFolderRecordToFailed("Folder write failed", e, Folder, SourcefolderItem,
                                            WorkLoadJob.WorkLoadType, Context.ResourceContext);

                                        if (ValidateErrorToDisContinue(Context, Context.WorkLoadJob.WorkLoadType, e.Error, out ConverterError))
                                        {
                                            return ConverterError;
                                        }
                                        continue;
                                    }

                                    // A new record is created only for folders never seen before.
                                    // A folder retried after an error reuses and overwrites its
                                    // existing record.
                                    if (Folder == null)
                                    {

                                        Folder = new Folder()
                                        {
                                            WorkLoadType = WorkLoadJob.WorkLoadType,
                                            SourceID = SourcefolderItem.ItemID,
                                            SourceParentID = SourcefolderItem.ParentItemID,
                                            SourceName = SourcefolderItem.ItemName,
                                            SourcePath = SourcefolderItem.Path,
                                            IsMakedForExecution = SourcefolderItem.IsMakedForExecution,
                                        };
                                    }
                                    Folder.Error = null;
                                    // The source path is rebuilt from the stored folders,
                                    // replacing the path the source item carried.
                                    Folder.SourcePath = GetSourceFolderPath(Folder, ProcessedFolders);
                                    if (DestinationFolder == null)
                                    {
                                        // If the writer returns nothing without throwing, the
                                        // record is stored as Error with the current
                                        // ConverterError.
                                        Folder.Status = ExecutionStatus.Error;
                                        Folder.Error = ConverterError;
                                    } else
                                    {
                                        Folder.DestinationID = DestinationFolder.ItemID;
                                        Folder.DestinationParentID = DestinationFolder.ParentItemID;
                                        // The destination name is stored only when it differs from
                                        // the source name. For example, "Inbox" written as "Inbox
                                        // (1)" stores "Inbox (1)", but "Inbox" written as "Inbox"
                                        // stores null.
                                        Folder.DestinationName = ((SourcefolderItem.ItemName != DestinationFolder.ItemName) ? DestinationFolder.ItemName : null);
                                        Folder.Status = ExecutionStatus.Completed;
                                        Folder.DestinationPath = GetDestinationFolderPath(Folder, ProcessedFolders);
                                    }

                                    // The destination path is likewise cleared when it equals the
                                    // source path, so a null means it matches the source.
                                    if (Folder.DestinationPath == Folder.SourcePath)
                                    {
                                        Folder.DestinationPath = null;
                                    }
                                    Folder.CompletedOn = DateTime.Now;
                                    // The record is saved and appended to the local list, so items
                                    // later on this page or on later pages can resolve it as their
                                    // parent.
                                    Context.ResourceContext.AddUpdateFolderItem(Folder);
                                    ProcessedFolders.Add(Folder);
                                    // Counts each folder whose record was saved, including records
                                    // saved with Error status because the writer returned nothing.
                                    WorkLoadJob.ProcessedCount += 1;
                                }
                            }
                        }
                        SourceItems = null;
                        // The count is saved after every page, so progress from finished pages is
                        // kept if a later page fails.
                        Context.ResourceContext.UpdateWorkLoadJob(WorkLoadJob);
                    } while (!IsSPOPageResource && IPageIterator.HasNextPage());
                }
            }
            catch (Exception e)
            {
                // Any exception not handled per item ends the run. It is logged with the workload
                // type and returned as Handler_SomethingWentWrong.
                Context.ResourceContext.LogError(new LogInformation()
                {

                    WorkLoadType = WorkLoadJob.WorkLoadType.ToString(),
                    Message = "ProcessWorkLoadFolders"
                }, e, HandlerLogger);
                return new Error(ErrorCode.Handler_SomethingWentWrong, e);
            }
            // Returns the last error from ValidateErrorToDisContinue, or null when no error was
            // reported.
            return ConverterError;
        }
    }
}
