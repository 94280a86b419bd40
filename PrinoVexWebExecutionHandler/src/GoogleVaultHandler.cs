/*
 * Exports a user's email or document workload from the source provider in one read call and tracks
 * its progress on the user record. Initialize and ReloadSettings first copy the destination's file
 * system onto every source auth config and save the project. That way the source reads its export
 * into the destination's storage setting. ProcessWorkLoadInBatchs builds a query whose content
 * type depends on the destination facade, runs the read, marks batch creation done and copies the
 * stored user's metadata and summary onto the resource. While the read runs, provider progress
 * events update and save the user's status text, counts and sizes, and the batch and item steps
 * are left empty.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Timers;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.ProviderFacade;


namespace PrinoVex.Web.ExecutionHandler
{
    /// <summary>
    /// Handler for a workload that the source provider exports whole, so the base's folder, batch,
    /// retry and per-item steps are overridden as no-ops.
    /// </summary>
    public class GoogleVaultHandler<TResource, TResourceJob> : HandlerBase<TResource, TResourceJob>  where
        TResource : Resource
        where TResourceJob : ResourceJob, new()
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GoogleVaultHandler(long ProjectID, IProviderFacade Source, IProviderFacade Destination, IRepository Repository) : base(ProjectID, Source, Destination, Repository, null)
        {
        }

        /// <summary>
        /// The base runs first, so Project is loaded before the auth configs are rewritten from it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IHandler<TResource, TResourceJob> Initialize()
        {
            base.Initialize();
            SetFileSystemToSourceAuthConfig();
            return this;
        }

        /// <summary>
        /// Repeats the auth config rewrite after the base reload, because reloaded settings would
        /// otherwise drop the copied file system.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ReloadSettings()
        {
            base.ReloadSettings();
            SetFileSystemToSourceAuthConfig();
        }

        /// <summary>
        /// Gives every source auth config the FileSystem of the first destination auth config, then
        /// saves the project. Nothing happens while Project is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetFileSystemToSourceAuthConfig()
        {
            if (Project != null)
            {
                ProjectAuthConfig destAuthConfig = Project.DestinationAuthConfigs.FirstOrDefault();
                foreach (ProjectAuthConfig item in Project.SourceAuthConfigs)
                {
                    // The config returned by SetFileSystem replaces the stored one, so the change
                    // is kept by this assignment.
                    item.AuthConfig = item.AuthConfig.SetFileSystem(destAuthConfig.AuthConfig.FileSystem);
                }

                // Saved once after the loop, so all source configs change together.
                Repository.MasterRepo.ProjectRepo.Update(Project, false);
            }
        }

        /// <summary>
        /// There is no folder step for this export; returning null reports success with no work
        /// done.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Error ProcessWorkLoadFolders(WorkLoadJobExecutionContext<TResource, TResourceJob> Context)
        {
            return null;
        }

        /// <summary>
        /// Runs the whole export for the job's workload in a single provider call rather than
        /// queuing batches. It returns the error it built, or null on success.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Error ProcessWorkLoadInBatchs<T>(WorkLoadJobExecutionContext<TResource, TResourceJob> Context)
        {
            Error err = null;

            try
            {
                // Destination decides the export format, e.g. an MBoxFacade destination gives
                // "DownloadContent/MBOX" and any other gives "DownloadContent/PST".
                string ContentType = "DownloadContent" + (Destination is MBoxFacade ? "/MBOX" : "/PST"); ;
                // The job's own From/To range is the default, used unless the project's options
                // turn on a date filter below.
                ProviderQuery Query = new ProviderQuery()
                {
                    From = Context.WorkLoadJob.From,
                    To = Context.WorkLoadJob.To,
                    ContentType = ContentType
                };


                switch (Context.WorkLoadJob.WorkLoadType)
                {
                    case WorkLoadType.Email:
                        // With ApplyDateFilter set, the project's email StartDate/EndDate replace
                        // the job's range entirely, even where either is unset.
                        if (Project.WorkLoadOptions.Email.ApplyDateFilter)
                        {
                            Query.From = Project.WorkLoadOptions.Email.StartDate;
                            Query.To = Project.WorkLoadOptions.Email.EndDate;
                        }

                        Context.Source.ReadEmails(Query);
                        break;
                    case WorkLoadType.Document:
                        if (Project.WorkLoadOptions.Document.ApplyDateFilter)
                        {
                            Query.From = Project.WorkLoadOptions.Document.StartDate;
                            Query.To = Project.WorkLoadOptions.Document.EndDate;
                        }

                        Context.Source.ReadDocuments(Query);
                        break;
                    // Any other workload type reads nothing, yet still falls through to being
                    // marked complete below.
                    default:
                        break;
                }
                // The export queues no batches: once it has been read, the job has created all it will.
                Context.WorkLoadJob.BatchsCreationCompleted = true;

                //Reload User
                var tmpUser = Repository.MasterRepo.UserRepo.GetBySourceID(Context.ResourceContext.Resource.SourceEmailID);
                // The resource takes whatever the stored user holds, including the status and
                // counts that the progress handler saved through UserRepo.Update during the read.
                Context.ResourceContext.Resource.ExecutionMetaData = tmpUser.ExecutionMetaData;
                Context.ResourceContext.Resource.Summary = tmpUser.Summary;

            }
            catch (ProviderException ex)
            {
                // Only ProviderException is caught; other exceptions leave this method. The same
                // email export error code is used whether the workload was email or documents.
                err = new Error(ErrorCode.SourceCloudServiceProviderGetUsersEmailsFailedToExportEmailFromGSuite, ex);
                Context.ResourceContext.LogError(new LogInformation()
                {
                    FunctionName = nameof(ProcessWorkLoadFolders),
                    WorkLoadType =  Context.WorkLoadJob.WorkLoadType.ToString(),
                    Message = "Export Email Failed"
                }, ex,  HandlerLogger);
            }

            // Null when the read and the user reload both finished without a ProviderException.
            return err;
        }

        /// <summary>
        /// The export queues no batches, so a batch only reports that it is done.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Error ProcessWorkLoadMain(BatchExecutionContext<TResource, TResourceJob> Context)
        {
            // Raising the completed event is all a batch does, so any batch the base creates
            // finishes at once.
            Context.RaiseOnCompletedEvent();
            return null;
        }

        /// <summary>
        /// The export keeps no item records, so no failed item is left to run again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Error ProcessWorkLoadRetryInBatchs(WorkLoadJobExecutionContext<TResource, TResourceJob> Context)
        {
            return null;
        }

        // The export reads whole workloads in ProcessWorkLoadInBatchs; there is no step per item.
        protected override Error ProcessDocumentItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref System.Threading.Tasks.Task<Error> WriteTask) => null;
        protected override Error ProcessEmailItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref System.Threading.Tasks.Task<Error> WriteTask) => null;
        protected override Error ProcessContactItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref System.Threading.Tasks.Task<Error> WriteTask) => null;
        protected override Error ProcessCalendarItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref System.Threading.Tasks.Task<Error> WriteTask) => null;
        protected override Error ProcessCategoryItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref System.Threading.Tasks.Task<Error> WriteTask) => null;
        protected override Error ProcessTaskItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref System.Threading.Tasks.Task<Error> WriteTask) => null;
        protected override Error ProcessGroupMemberItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref System.Threading.Tasks.Task<Error> WriteTask) => null;
        protected override Error ProcessTeamMemberItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref System.Threading.Tasks.Task<Error> WriteTask) => null;
        protected override Error ProcessTeamChannelItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref System.Threading.Tasks.Task<Error> WriteTask) => null;
        protected override Error ProcessTeamChannelMessageItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref System.Threading.Tasks.Task<Error> WriteTask) => null;
        protected override Error ProcessSiteListItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref System.Threading.Tasks.Task<Error> WriteTask) => null;
        protected override Error ProcessSiteGenericListItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref System.Threading.Tasks.Task<Error> WriteTask) => null;


        /// <summary>
        /// Handles progress only for User resources; other resources are ignored and nothing is
        /// saved. Status gets the event name, and StatusText joins the workload type to a phrase,
        /// e.g. Email with WorkLoadExportJobStart gives "Email Export Job Started".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void SourceProviderResourceContext_OnProviderProgress(object Sender, TResource ResourceObj, ProviderProgressEventData ProgressEventData)
        {
            User UserObj = ResourceObj as User;
            
            if (UserObj != null)
            {
                // ExecutionMetaData is created on first use so that the status fields below can be
                // set.
                if (UserObj.ExecutionMetaData == null) { UserObj.ExecutionMetaData = new ExecutionMetaData(); }
                UserObj.ExecutionMetaData.Status = ProgressEventData.EventName.ToString();

                switch (ProgressEventData.EventName)
                {
                    case ProviderEvent.WorkLoadStart:
                        UserObj.ExecutionMetaData.StatusText = ProgressEventData.WorkLoadType + " Started";
                        break;
                   // Counts are read at export job start and at workload completion, and only when
                   // the event carries data.
                   case ProviderEvent.WorkLoadExportJobStart:
                        UserObj.ExecutionMetaData.StatusText = ProgressEventData.WorkLoadType + " Export Job Started";

                        //Get Progress--start
                        if (ProgressEventData.EventData != null)
                        {
                            SetProcessedCountForWorkLoad(UserObj, ProgressEventData.WorkLoadType, ProgressEventData.EventData);
                        }
                        //Get Progress--end
                        break;
                    case ProviderEvent.WorkLoadExportJobCompleted:
                        UserObj.ExecutionMetaData.StatusText = ProgressEventData.WorkLoadType + " Export Job Completed";
                        break;
                    case ProviderEvent.WorkLoadDownloadStart:
                        UserObj.ExecutionMetaData.StatusText = ProgressEventData.WorkLoadType + " Download Started";
                        break;
                    case ProviderEvent.WorkLoadDownloadCompleted:
                        UserObj.ExecutionMetaData.StatusText = ProgressEventData.WorkLoadType + " Download Completed";
                        break;
                    case ProviderEvent.WorkLoadCompleted:
                        UserObj.ExecutionMetaData.StatusText = ProgressEventData.WorkLoadType + " Completed";
                        //Get Progress--start
                        if (ProgressEventData.EventData != null)
                        {
                            SetProcessedCountForWorkLoad(UserObj, ProgressEventData.WorkLoadType, ProgressEventData.EventData);
                        }
                        //Get Progress--end
                        break;
                    // Unlisted events keep the new Status but leave StatusText as it was.
                    default:
                        break;
                }


                // The user is saved after every event it receives, including unlisted ones, so
                // stored progress follows each event.
                Repository.MasterRepo.UserRepo.Update(UserObj);
            }


        }

        class GVaultUserStatus{
            public string Status { get; set; }

        }

        /// <summary>
        /// Turns the event payload into a JObject and reads ItemCount, FileCount, TotalSize and
        /// FolderPath from it dynamically. These values overwrite the user's figures rather than
        /// add to them. E.g. an Email payload with ItemCount 120, FileCount 3 and TotalSize 5242880
        /// sets ProcessedCount to 120, the processed size to 5242880 and FileCount to 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetProcessedCountForWorkLoad(User UserObj,ProviderWorloadType worloadType,Object EventData)
        {
            //Get Progress--start
            dynamic Container = JObject.FromObject(EventData);
            int  ItemCount = Convert.ToInt32(Container.ItemCount);
            int FileCount = Convert.ToInt32(Container.FileCount);
            long TotalSize = Convert.ToInt64(Container.TotalSize);
            // The null-conditional call leaves FolderPath null when the payload has none.
            string FolderPath = Container.FolderPath?.ToString();
            switch (worloadType)
            {
                case ProviderWorloadType.Email:
                    UserObj.Summary.Email.ProcessedCount = ItemCount;
                    UserObj.Summary.Email.TotalItemsProcessedSize = TotalSize;
                    UserObj.ExecutionMetaData.FileCount = FileCount;
                    UserObj.ExecutionMetaData.FolderPath = FolderPath;
                    break;
                // Documents record only the item count and size; FileCount and FolderPath are not
                // stored for them.
                case ProviderWorloadType.Document:
                    UserObj.Summary.Document.ProcessedCount = ItemCount;
                    UserObj.Summary.Document.TotalItemsProcessedSize = TotalSize;
                    break;
                default:
                    break;
            }
            //Get Progress--end
        }
    }
}
