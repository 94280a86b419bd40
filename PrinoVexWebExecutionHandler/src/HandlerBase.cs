/*
 * Migrates one kind of resource from a source provider to a destination provider. Start loads the
 * open project job, picks the resources, marks their workload summaries Pending and feeds them to
 * a producer/consumer pool sized by the project's concurrent user count. Each consumer call to
 * ProcessResource checks the licence, finds or creates a resource job and builds both provider
 * contexts under a shared lock; ProcessResourceJob then walks the workload order. For each
 * workload, ProcessResourceWorkLoadJob runs folders first, then queues item jobs into a second
 * pool whose consumers dispatch through ProcessWorkLoadJobMainEx, then makes a failed-item pass,
 * with a subclass doing the per-type work through the abstract hooks. Statuses roll up from
 * workload job to resource job to resource to project job, and Initialize must run before Start
 * because Start reads Project, ModuleSettings and ProviderItemConveter.
 */
using log4net;
using Newtonsoft.Json;
using PrinoVex.Forensic.IndexerItems;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.DataProvider.Repositories;
using PrinoVex.Web.ExecutionHandler.Converter;
using PrinoVex.Web.ExecutionHandler.Events;
using PrinoVex.Web.ProviderFacade;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalendarItem = PrinoVex.Web.Common.CalendarItem;
using Thread = System.Threading.Thread;

namespace PrinoVex.Web.ExecutionHandler
{
    /// <summary>
    /// Base for a handler that migrates one kind of resource from Source to Destination. Start
    /// drives the whole run; each resource then runs its workloads in the configured order through
    /// the abstract Process* hooks.
    /// </summary>
    public abstract class HandlerBase<TResource, TResourceJob> : IHandler<TResource, TResourceJob>
        where TResource : Resource
        where TResourceJob : ResourceJob, new()
    {
        #region Private Variables

        /// <summary>
        /// These loggers are static fields of a generic class, so each closed type such as
        /// HandlerBase&lt;SomeResource, SomeJob&gt; gets its own pair. Nested handlers of another
        /// resource type therefore hold separate instances, built by the same Helper.GetLogger
        /// calls.
        /// </summary>
        public static readonly ILog HandlerLogger = Helper.GetLogger("ExecutionHandler", "HandlerLogger", null), ActivationLogger = Helper.GetLogger("LicenseActivation", "ActivationLogger", null);
        /// <summary>
        /// Assigned only in Start. MarkResourceAndWorkloadStatus, ProcessResource,
        /// ProcessResourceJob and ProcessResourceWorkLoadJob all read it, so calling any of them
        /// before Start throws NullReferenceException.
        /// </summary>
        protected HandlerStartParams StartParams;
        /// <summary>
        /// Set by Start once its checks pass and cleared in its finally block, so a second Start on
        /// the same instance is refused while the first is still running.
        /// </summary>
        private bool ExecutionInProgress;
        /// <summary>
        /// Built in the constructor from the prepared ResourceDBParam. ProcessResource also uses
        /// this object as the lock around Insert.
        /// </summary>
        private IResourceJobRepository<TResourceJob> ResourceJobRepo;
        /// <summary>
        /// Repository for the resources themselves, scoped by the prepared ResourceDBParam, so a
        /// nested handler reads and writes a separate store under its own DBRelativePath.
        /// </summary>
        protected IResourceRepository<TResource> ResourceRepo;
        /// <summary>
        /// Filled by Start, either from the explicit ID list or from MarkedForExecution, with
        /// important resources first.
        /// </summary>
        protected List<TResource> ResourceListToProcess;
        /// <summary>
        /// Taken from the prepared parameter rather than the constructor argument. It appears in
        /// log messages and is passed to licence validation.
        /// </summary>
        public readonly string ResourceName;
        /// <summary>
        /// Holds the value returned by DataProviderHelper.PrepareResourceDBParam, not the argument
        /// the caller passed. It is also handed to the converter lookup and to every
        /// ResourceContext.
        /// </summary>
        protected readonly ResourceDBParam ResourceDBParam;
        public ConcurrentDictionary<string, string> ResourceMappingCollection;

        /// <summary>
        /// Static, so it is shared by every handler with the same type arguments. That covers all
        /// consumer threads of one run, and it is passed into LicenseHelper.ValidateResource.
        /// </summary>
        private static readonly object LicenseActivationLock = new object();
        /// <summary>
        /// Also static per closed generic type. It serializes creation of the auth configs and
        /// resource services across all consumer threads of this handler type.
        /// </summary>
        private static readonly object ResourceContexInitializetLock = new object();

        #endregion Private Variables

        #region Public Properties

        /// <summary>
        /// Set only through SetHandlerContext and used only in the start and complete events that
        /// Start publishes. If it was never set, those events carry null.
        /// </summary>
        protected HandlerContext HandlerContext { get; private set; }
        /// <summary>
        /// Created in the constructor, but its app token is set only in Initialize.
        /// </summary>
        protected LicenseHelper LicenseHelperObj { get; private set; }
        public long ProjectID { get; private set; }
        /// <summary>
        /// Loaded by Initialize and replaced by ReloadSettings. Running consumers read this
        /// property directly, so a reload during a run changes what later resources see.
        /// </summary>
        public Project Project { get; private set; }
        public long ProjectJobID { get; private set; }
        /// <summary>
        /// The open project job found by Start. Consumers use its ID and its From/To window when
        /// they create resource jobs.
        /// </summary>
        public ProjectJob ProjectJob { get; private set; }
        public IProviderFacade Source { get; private set; }
        public IProviderFacade Destination { get; private set; }
        /// <summary>
        /// Chosen in Initialize. Its user, group and team collections are refilled on each Start
        /// before any resource runs.
        /// </summary>
        public IProviderItemConveter ProviderItemConveter { get; private set; }
        public IRepository Repository { get; private set; }
        /// <summary>
        /// Module defaults from HandlerHelper, with three project workload flags copied over them
        /// in Initialize and again in ReloadSettings.
        /// </summary>
        public ModuleSettings ModuleSettings { get; private set; }
        /// <summary>
        /// Created in Start in the signalled state. Before the first Start it is null, so Pause or
        /// Resume throws NullReferenceException.
        /// </summary>
        public ManualResetEvent ManualResetEventObj { get; private set; }
        /// <summary>
        /// RaiseProgressEvent raises this event, and ProcessResource also attaches it to each
        /// ResourceContext. That attach copies the delegate list as it is at that moment, so a
        /// handler subscribed later does not get that resource's events.
        /// </summary>
        public event ProgressUpdate OnProgressUpdate;
        /// <summary>
        /// The setter is internal so that a parent handler can give a nested handler its own source
        /// before calling Start. Start creates a new source only when the run is not nested.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; internal set; }
        /// <summary>
        /// Captured in Start from whichever source is in use. Every cancellation check in this
        /// class reads this token rather than the source.
        /// </summary>
        public CancellationToken CancellationToken { get; private set; }
        /// <summary>
        /// Obtained by name in the constructor. StampEvent publishes migration notifications here,
        /// while the handler start and complete events go to HandlerEventBus.
        /// </summary>
        public IEventBus MailNotificationEventBus { get; private set; }
        public IEventBus HandlerEventBus { get; private set; }

        #endregion Public Properties

        #region Constructor

        /// <summary>
        /// The order matters: the parameter is prepared first, then both repositories and
        /// ResourceName are built from the prepared value. A null ResourceDBParam is allowed,
        /// because only the prepared result is used.
        /// </summary>
        public HandlerBase(long ProjectID, IProviderFacade Source, IProviderFacade Destination,
                          IRepository Repository, ResourceDBParam ResourceDBParam = null)
        {
            this.ProjectID = ProjectID;
            this.Source = Source;
            this.Destination = Destination;

            this.Repository = Repository;

            this.ResourceDBParam = DataProviderHelper.PrepareResourceDBParam<TResource>(ResourceDBParam);
            this.ResourceRepo = Repository.MasterRepo.GetResourceRepo<TResource>(this.ResourceDBParam);

            this.ResourceJobRepo = Repository.MasterRepo.GetResourceJobRepo<TResourceJob>(this.ResourceDBParam);

            this.ResourceName = this.ResourceDBParam.ResourceName;
            MailNotificationEventBus = EventBus.GetInstance("mailnotification");
            HandlerEventBus = EventBus.GetInstance("handlerevents");
            LicenseHelperObj = new LicenseHelper();

        }

        #endregion Constructor

        #region Public Functions

        /// <summary>
        /// Throws if the project ID does not resolve. Initialize returns this so calls can be
        /// chained, and a nested handler is initialized this way just before its Start.
        /// </summary>
        public virtual IHandler<TResource, TResourceJob> Initialize()
        {
            Project = Repository.MasterRepo.ProjectRepo.GetByID(ProjectID);

            if (Project == null)
            {
                throw new Exception("Given Project not found");
            }

            // The licence helper's app token comes from the project, so it can only be set once
            // the project is loaded.
            LicenseHelperObj.SetAppToken(Project);

            // The converter and module settings are picked from the source and destination
            // provider types together with the prepared resource parameter.
            HandlerHelper.GetProviderConverterAndModuleSettings(Project.SourceType, Project.DestinationType,
                                                                ResourceDBParam, out var converter, out var setting);

            ModuleSettings = setting;
            ProviderItemConveter = converter;

            // Project choices override the module defaults for document permissions and group
            // mapping. ReloadSettings repeats exactly these three copies.
            ModuleSettings.Document.MigratePermissions = Project.WorkLoadOptions.Document.MigratePermissions;
            ModuleSettings.Document.UseGroupMapping = Project.WorkLoadOptions.Document.UseGroupMapping;
            ModuleSettings.Calendar.UseGroupMapping = Project.WorkLoadOptions.Calendar.UseGroupMapping;

            return this;
        }

        public void SetHandlerContext(HandlerContext HandlerContext)
        {
            // A null context is refused at once, so the events published later never get a null
            // from this path.
            this.HandlerContext = HandlerContext ?? throw new ArgumentNullException(nameof(HandlerContext));
        }

        /// <summary>
        /// Unlike Initialize, a missing project is not checked here, so it surfaces as
        /// NullReferenceException. The converter and module settings are not rebuilt; only Project
        /// and the three copied flags change.
        /// </summary>
        public virtual void ReloadSettings()
        {
            Project = Repository.MasterRepo.ProjectRepo.GetByID(ProjectID);
            ModuleSettings.Document.MigratePermissions = Project.WorkLoadOptions.Document.MigratePermissions;
            ModuleSettings.Document.UseGroupMapping = Project.WorkLoadOptions.Document.UseGroupMapping;
            ModuleSettings.Calendar.UseGroupMapping = Project.WorkLoadOptions.Calendar.UseGroupMapping;
        }

        #region Abstract Methods

        /// <summary>
        /// A null return means folders succeeded: the folder job becomes Completed and item jobs go
        /// ahead. Any Error marks the folder job Error, and item processing for that workload is
        /// skipped.
        /// </summary>
        protected abstract Error ProcessWorkLoadFolders(WorkLoadJobExecutionContext<TResource, TResourceJob> Context);

        protected abstract Error ProcessWorkLoadMain(BatchExecutionContext<TResource, TResourceJob> Context);

        /// <summary>
        /// Called from ProcessWorkLoadJobMain with the item type that matches the job's workload.
        /// Context.ProducerConsumer is the batch pool already started for the workload, and the
        /// returned Error is not read by the caller.
        /// </summary>
        protected abstract Error ProcessWorkLoadInBatchs<T>(WorkLoadJobExecutionContext<TResource, TResourceJob> Context);

        /// <summary>
        /// Called with Context.ProducerConsumer already set to a fresh, started retry pool. Errors
        /// queued on that pool decide the job status; the return value is ignored.
        /// </summary>
        protected abstract Error ProcessWorkLoadRetryInBatchs(WorkLoadJobExecutionContext<TResource, TResourceJob> Context);

        /// <summary>
        /// The task is passed by ref, so an implementation can replace the pending write task that
        /// its caller holds between items.
        /// </summary>
        protected abstract Error ProcessDocumentItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref Task<Error> WriteEmailTask);

        protected abstract Error ProcessEmailItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref Task<Error> WriteEmailTask);

        protected abstract Error ProcessContactItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref Task<Error> WriteEmailTask);

        protected abstract Error ProcessCalendarItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref Task<Error> WriteEmailTask);

        protected abstract Error ProcessCategoryItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref Task<Error> WriteCategoryTask);

        protected abstract Error ProcessTaskItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref Task<Error> WriteTasks);

        protected abstract Error ProcessGroupMemberItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref Task<Error> WriteGroupMemberTasks);

        protected abstract Error ProcessTeamMemberItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref Task<Error> WriteTeamMemberTasks);

        protected abstract Error ProcessTeamChannelItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref Task<Error> WriteChannelTasks);

        protected abstract Error ProcessTeamChannelMessageItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref Task<Error> WriteChannelTasks);

        protected abstract Error ProcessSiteListItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref Task<Error> WriteSiteListItemTasks);

        protected abstract Error ProcessSiteGenericListItem(ItemContext ItemContextObj, ExecutionContext<TResource, TResourceJob> Context, ref Task<Error> WriteSiteListItemItemTasks);

        #endregion

        #endregion Interface Functions

        #region Core Execution Methods

        /// <summary>
        /// Resetting the event makes any thread that waits on it block until Resume signals it
        /// again.
        /// </summary>
        public void Pause() => ManualResetEventObj.Reset();

        public void Resume() => ManualResetEventObj.Set();

        /// <summary>
        /// Cancels the source that nested handlers share, so their runs stop too. A non-nested
        /// handler has no source before its first Start, so calling Stop then throws.
        /// </summary>
        public virtual void Stop() => this.CancellationTokenSource.Cancel();

        public virtual void Start(HandlerStartParams HandlerStartParams)
        {
            HandlerEventBus.Publish("OnExecutionStart",
                new Events.HandlerEvent(EventType.ExecutionStarted, Project, HandlerContext), "HandlerBase::Start");
            if (ExecutionInProgress)
            {
                throw new Exception("Other Execution is In Progress");
            }
            // Both flags are only logged here. Their effects come later through StartParams: retry
            // swaps the workload order, and the offset flag reaches the provider and resource
            // contexts.
            if (HandlerStartParams.FailedItemsRetry)
            {
                WriteLog(null, new LogInformation()
                {
                    FunctionName = nameof(Start),
                    Message = $" {nameof(HandlerStartParams.FailedItemsRetry)} Parameter set to true"
                }, false);
            }
            if (HandlerStartParams.IgnoreStartDateOffSet)
            {
                WriteLog(null, new LogInformation()
                {
                    FunctionName = nameof(Start),
                    Message = $" {nameof(HandlerStartParams.IgnoreStartDateOffSet)} Parameter set to true"
                }, false);
            }
            // Must be stored before ProcessResourceList, because the consumer threads read
            // StartParams.
            this.StartParams = HandlerStartParams;
            // A new, signalled event per run, so nothing waiting on it is held unless Pause is
            // called.
            ManualResetEventObj = new ManualResetEvent(true);
            // The flag is only a plain bool set after the check above, so two Start calls racing
            // on one instance can both pass the check. The execution-started event is also
            // published before the check, so a rejected call still announces a start.
            ExecutionInProgress = true;

            // A nested handler does not create its own token source. The parent assigns its own
            // source before calling Start, so a cancel on the parent also stops nested runs. If
            // that assignment is skipped, CancellationTokenSource is null and the next line
            // throws.
            if (!HandlerStartParams.IsNestedResource)
            {
                CancellationTokenSource = new CancellationTokenSource();
            }
            // Take the token after the source is chosen, so checks in this run follow the shared
            // source when nested.
            CancellationToken = CancellationTokenSource.Token;
            try
            {
                // Set before the lookup, so the ID is available even when the job turns out to be
                // missing and the catch logs the failure.
                ProjectJobID = HandlerStartParams.ProjectJobID;

                // Only jobs not yet Completed or beyond are accepted. Restarting a finished
                // project job fails with "Given Project Job not found".
                ProjectJob = Repository.MasterRepo.ProjectJobRepo
                   .Get(job => ((job.ProjectID == Project.ID) && (job.ID == HandlerStartParams.ProjectJobID)) &&
                               (job.Status < ExecutionStatus.Completed));

                if (ProjectJob == null)
                {
                    throw new Exception("Given Project Job not found");
                }
                // Users are always loaded. Groups and teams get empty lists when their feature is
                // off, so the converter never sees null collections.
                ProviderItemConveter.UserCollection = Repository.MasterRepo.UserRepo.GetAll().ToList();

                ProviderItemConveter.GroupCollection = HandlerHelper.IsGroupEnabled(Project) ?
                        Repository.MasterRepo.GroupRepo.GetAll().ToList() : new List<Group>();

                ProviderItemConveter.TeamCollection = Project.Resources.Teams.IsSelected ?
                                    Repository.MasterRepo.TeamRepo.GetAll().ToList() : new List<Team>();

                // An explicit ID list overrides the MarkedForExecution flag. In either case
                // important resources come first, because the producer feeds them to consumers in
                // list order.
                if (HandlerStartParams.ResourceIDList != null && HandlerStartParams.ResourceIDList.Length > 0)
                {
                    // IDs that match no resource are simply absent from the result.
                    // OrderByDescending on the flag is stable, so [A not important, B important, C
                    // not important] becomes [B, A, C].
                    ResourceListToProcess = ResourceRepo.Search(Resource =>
                                            HandlerStartParams.ResourceIDList.Contains(Resource.ID))
                                           .OrderByDescending(user => user.MarkedAsImportant).ToList();
                }
                else
                {
                    // Without an ID list, the resources already marked for execution in the store
                    // are used, in the same important-first order.
                    ResourceListToProcess = ResourceRepo.Search(Resource => Resource.MarkedForExecution)
                                           .OrderByDescending(user => user.MarkedAsImportant).ToList();
                }
                // Raised before the list is checked, so an empty run still reports that the
                // project job started.
                RaiseProgressEvent(new ProgressEventData()
                {
                    EventName = ProgressEventName.ProjectJob_Started,
                    ProjectID = ProjectJobID.ToString(),
                });
                // With no resources, the project job's status and CompletedOn are left as they
                // were, but ProjectJob_Completed is still raised below.
                if (ResourceListToProcess != null && ResourceListToProcess.Count > 0)
                {
                    // Resources and their selected workload summaries are stamped RunScheduled and
                    // saved before any processing starts.
                    foreach (var item in ResourceListToProcess) { MarkResourceAndWorkloadStatus(item); }
                    // Saved as one batch, so the Pending states are stored before any consumer
                    // starts.
                    ResourceRepo.Update(ResourceListToProcess);
                    WriteLog(null, new LogInformation()
                    {
                        FunctionName = nameof(Start),
                        Message = "Number of Entries in ResourceList = " + ResourceListToProcess.Count()
                    }, false);
                    // Saved before processing, so observers see Inprogress for the whole run.
                    ProjectJob.Status = ExecutionStatus.Inprogress;
                    Repository.MasterRepo.ProjectJobRepo.Update(ProjectJob);
                    // Blocks until every queued resource has been handled by the consumer pool.
                    ProcessResourceList(ResourceListToProcess);

                    // LastProcess ends up false if any resource job for this project job is not
                    // Completed. Where the job list is empty, the loop has nothing to check and
                    // LastProcess stays true, so the job counts as Completed.
                    var LastProcess = true;
                    // This search covers every resource job tied to this project job, including
                    // jobs left by earlier runs of the same project job.
                    foreach (var R_job_item in ResourceJobRepo.Search(
                            ResourceJob => ResourceJob.ProjectJobID == ProjectJob.ID).ToList())
                    {
                        if (LastProcess && R_job_item.OverallStatus != ExecutionStatus.Completed) { LastProcess = false; break; }
                    }
                    // Checked after all consumers have finished. Any cancellation during the run
                    // makes the project job Stopped, whatever the resource jobs show.
                    if (CancellationToken.IsCancellationRequested)
                    {
                        ProjectJob.Status = ExecutionStatus.Stopped;

                    }
                    else if (!HandlerStartParams.IsNestedResource)
                    {
                        // A nested run that is not cancelled keeps the Inprogress status it was
                        // given above, but its CompletedOn is still stamped and saved.
                        ProjectJob.Status = LastProcess ? ExecutionStatus.Completed : ExecutionStatus.CompletedWithError;
                    }
                    ProjectJob.CompletedOn = DateTime.Now;
                    Repository.MasterRepo.ProjectJobRepo.Update(ProjectJob);
                }

                // Inside the try, so this event is not raised when a step above throws, for
                // example when the project job is missing.
                RaiseProgressEvent(new ProgressEventData()
                {
                    EventName = ProgressEventName.ProjectJob_Completed,
                    ProjectID = ProjectJobID.ToString(),
                });
            }
            catch (Exception ExceptionObj)
            {
                // Exceptions are logged and not rethrown, so Start returns normally to its caller.
                WriteLog(ExceptionObj, new LogInformation()
                {
                    FunctionName = nameof(Start),
                    Message = "Error Processing " + ResourceName + " list",
                });
            }
            finally
            {
                // Runs on every path once the try is entered. A call refused because another run
                // is in progress throws before the try, so it neither clears the flag nor
                // publishes the completion event.
                ExecutionInProgress = false;
                HandlerEventBus.Publish("OnExecutionComplete",
                                   new Events.HandlerEvent(EventType.ExecutionCompleted,
                                   Project, HandlerContext), "HandlerBase::Start");
            }
        }

        /// <summary>
        /// Fans the resources out to a producer/consumer pool whose width is the project's
        /// concurrent user count. ProcessResource runs once per resource on the consumer threads.
        /// </summary>
        private void ProcessResourceList(List<TResource> Resource_List)
        {
            ProducerConsumer<TResource> ResourceProcessor = null;
            try
            {
                // The pool width comes from the project's concurrent user count, and
                // ProcessResource is the consumer callback for each resource.
                ResourceProcessor = new ProducerConsumer<TResource>("Resource List ", Project.GetConcurrencyUserCount(), ProcessResource);
                ResourceProcessor.StartConsumer();

                // Calls the public virtual two-argument overload, so a subclass can change how
                // resources are fed into the pool.
                ProcessResourceList(ResourceProcessor, Resource_List);

                // AddingCompleted must come before WaitToFinish, so the consumers know no more
                // items are coming and can drain and exit.
                ResourceProcessor.AddingCompleted();
                ResourceProcessor.WaitToFinish();
            }
            catch (Exception ExceptionObj)
            {
                // Logged only. Start still goes on to compute the project job status from whatever
                // resource jobs exist.
                WriteLog(ExceptionObj, new LogInformation()
                {
                    FunctionName = nameof(ProcessResourceList),
                    Message = "Error processing  ResourceList"
                });
            }
        }

        /// <summary>
        /// Only workloads that are selected in the project and also applicable in the module are
        /// scheduled. A retry run uses the failed-items workload order instead of the normal one.
        /// </summary>
        public void MarkResourceAndWorkloadStatus(TResource Resource)
        {
            // The resource is stamped Pending and marked for execution, whether it came from the
            // ID list or from the flag.
            Resource.OverallStatus = ExecutionStatus.Pending;
            Resource.MarkedForExecution = true;
            // Uses the same list that ProcessResourceJob later iterates, so the summaries set
            // Pending here match the workloads that run, apart from default workloads.
            foreach (var workload in this.StartParams.FailedItemsRetry ? StartParams.FailedItemsWorkLoadOrder : ModuleSettings.WorkLoadOrder)
            {
                var type = HandlerHelper.GetWorkLoadType(workload);
                var ModuleOption = HandlerHelper.GetModuleWorkLoadOptions(type, ModuleSettings);
                var P_Option = HandlerHelper.GetProjectModuleWorkLoadOptions(type, Project);
                var Summary = HandlerHelper.GetResourceSummay<TResource>(type, Resource);
                // Default workloads the project did not select are not set Pending here, although
                // ProcessResourceJob still runs them. Summaries for skipped workloads keep their
                // old status.
                if (P_Option.MarkedForExecution && ModuleOption.IsApplicable)
                {
                    Summary.Status = ExecutionStatus.Pending;
                }
            }
        }

        /// <summary>
        /// Stops queuing once cancellation is requested. Resources already queued still reach
        /// ProcessResource, which returns at once on the same token.
        /// </summary>
        public virtual void ProcessResourceList(ProducerConsumer<TResource> ResourceProcessor, List<TResource> Resource_List)
        {
            foreach (TResource ResourceObj in Resource_List)
            {
                if (CancellationToken.IsCancellationRequested)
                {
                    return;
                }
                ResourceProcessor.AddItem(ResourceObj);
            }
        }

        /// <summary>
        /// Runs on a consumer thread, one call per resource. The steps are: check the licence, send
        /// the start notification, find or create the resource job, build both provider contexts,
        /// then run the workloads. Any exception is logged here and does not stop the other
        /// resources.
        /// </summary>
        public virtual void ProcessResource(TResource Resource)
        {
            // A local alias, captured by the provider progress handlers set up below.
            var LocResource = Resource;

            try
            {
                // Checked again on the consumer thread, because a resource may sit in the queue
                // after Stop was called.
                if (CancellationToken.IsCancellationRequested)
                {
                    return;
                }
                // A resource that fails licence validation is marked ActivationFailed and saved,
                // and none of its workloads run.
                if (ModuleSettings.LicenseRequired)
                {
                    // Validation goes through LicenseHelper with the static activation lock, so
                    // licence assignment is serialized across consumer threads.
                    if (!ValidateResource(LocResource))
                    {
                        WriteLog(null, new LogInformation()
                        {
                            FunctionName = nameof(ProcessResource),
                            ResourceID = LocResource.SourceEmailID,
                            Message = ResourceName + " validation failed"
                        });

                        // Status Error with a NoLicense code, saved, and announced as
                        // Resource_ActivationFailed.
                        LocResource.OverallStatus = ExecutionStatus.Error;
                        LocResource.Error = new Error(ErrorCode.NoLicense, new Exception("A license could not be assigned to the user."));
                        ResourceRepo.Update(LocResource);
                        RaiseProgressEvent(new ProgressEventData()
                        {
                            EventName = ProgressEventName.Resource_ActivationFailed,
                            Resource = LocResource,
                        });
                        return;
                    }
                }
                // The start log is written only after licence validation passes.
                WriteLog(null, new LogInformation()
                {
                    FunctionName = nameof(ProcessResource),
                    ResourceID = LocResource.SourceEmailID,
                    Message = "Processing user job STARTED :" + LocResource.SourceEmailID + " ----> " + LocResource.DestinationEmailID
                }, false);

                if (Project.ProjectSettings.NotificationSettings.OnStartEvent.Enabled)
                {
                    // StampEvent defaults to OnlyOnce, so the start notification is sent once per
                    // template and recipient for the life of the repository, not once per run.
                    StampEvent("Migration_Started", LocResource, NotificationTemplateId.EvenBeforeMigrationId, "ProcessResource");
                }

                // Reuses an open job for this resource and project job, so rerunning the same
                // project job continues where the earlier run left off.
                var ResourceJob = (TResourceJob)ResourceJobRepo
                   .Get(job => ((job.ResourceID == LocResource.ID) && (job.ProjectJobID == ProjectJob.ID)) &&
                                (job.OverallStatus < ExecutionStatus.Completed));
                // With no open job for this project job, a new one is created. It is a DeltaJob if
                // the resource already has a finished job, and a NewJob otherwise. Its From/To
                // date window is copied from the project job.
                if (ResourceJob == null)
                {
                    // Searches finished jobs across every project job for this resource, not only
                    // the current one.
                    List<TResourceJob> ResourceJobs = ResourceJobRepo.Search(job =>
                                                      job.ResourceID == LocResource.ID && job.OverallStatus >= ExecutionStatus.Completed
                                                      ).ToList();
                    ExecutionType ResourceJobType;
                    // Example: a resource with one Completed job from an earlier project job gets
                    // Delta; a resource with none gets Full.
                    if (ResourceJobs.Count > 0)
                    {
                        // This result is discarded; only the count decides the job type.
                        ResourceJobs.Max(userJob => userJob.To);
                        ResourceJobType = ExecutionType.Delta;
                    }
                    else
                    {
                        ResourceJobType = ExecutionType.Full;
                    }
                    // The new job starts Pending and has no ID until the insert below assigns one;
                    // that ID is later passed to ResourceContext.
                    ResourceJob = new TResourceJob
                    {
                        EmailID = LocResource.SourceEmailID,
                        ProjectJobID = ProjectJob.ID,
                        From = ProjectJob.From,
                        To = ProjectJob.To,
                        OverallStatus = ExecutionStatus.Pending,
                        JobType = ResourceJobType,
                        ResourceID = LocResource.ID
                    };
                    // The repository is used as the lock because several consumer threads may
                    // insert resource jobs at the same time.
                    lock (ResourceJobRepo)
                    {
                        ResourceJobRepo.Insert(ResourceJob);
                    }
                }
                // This log entry carries no ResourceID, unlike the other entries in this method.
                LogInformation logInformation = new LogInformation()
                {
                    FunctionName = nameof(ProcessResource),
                    Message = Environment.NewLine + "Source ID:- " + LocResource.SourceEmailID + Environment.NewLine + "Destination ID:- " + LocResource.DestinationEmailID
                + Environment.NewLine + "Job Type :- " + ResourceJob.JobType
                };
                WriteLog(null, logInformation);

                if (ResourceJob != null && (ResourceJob.OverallStatus < ExecutionStatus.Completed))
                {
                    var SourceProviderResourceContext = new ProviderResourceContext();
                    var DestinationProviderResourceContext = new ProviderResourceContext();
                    // Both contexts are filled from the same project settings before the per-side
                    // overrides below.
                    HandlerHelper.SetProviderResourceContext<TResource>(SourceProviderResourceContext, Project);
                    HandlerHelper.SetProviderResourceContext<TResource>(DestinationProviderResourceContext, Project);
                    // Permission migration is turned on for both sides when document permissions
                    // are requested. It is also turned on when a site document library file option
                    // exists and the site library workload is selected.
                    if ((Project.WorkLoadOptions.Document != null && Project.WorkLoadOptions.Document.MigratePermissions) || 
                        (Project.WorkLoadOptions.SiteDocumentLibraryFile != null && Project.WorkLoadOptions.SiteDocumentLibrary.MarkedForExecution))
                    {
                        SourceProviderResourceContext.IsMigratePermission = true;
                        DestinationProviderResourceContext.IsMigratePermission = true;
                    }
                    // The offset flag is set only on the source context here, and it is passed to
                    // ResourceContext as well.
                    SourceProviderResourceContext.IsRerunFullMigration = StartParams.IgnoreStartDateOffSet;
                    // Mailbox and export modes come from the module's email settings, one value
                    // per side.
                    SourceProviderResourceContext.MailboxMode = HandlerHelper.GetMode(this.ModuleSettings.Email.SourceMode);
                    DestinationProviderResourceContext.MailboxMode = HandlerHelper.GetMode(this.ModuleSettings.Email.DestinationMode);

                    SourceProviderResourceContext.ExportMode = HandlerHelper.GetExportMode(this.ModuleSettings.Email.SourceExportMode);
                    DestinationProviderResourceContext.ExportMode = HandlerHelper.GetExportMode(this.ModuleSettings.Email.DestinationExportMode);

                    // Exchange-to-Microsoft runs, and Microsoft-to-Microsoft runs where both sides
                    // use MAPI mode, get a 60 API invoke timeout.
                    if (Source is MicrosoftExchangeFacade && Destination is MicrosoftFacade)
                    {
                        // In the Exchange-to-Microsoft case only the destination context gets the
                        // timeout; the source keeps its default.
                        DestinationProviderResourceContext.APIInvokeTimeOut = 60;
                    }
                    else if (Source is MicrosoftFacade && Destination is MicrosoftFacade && DestinationProviderResourceContext.MailboxMode == MailboxMode.MAPI && SourceProviderResourceContext.MailboxMode == MailboxMode.MAPI)
                        {
                        SourceProviderResourceContext.APIInvokeTimeOut = 60;
                        DestinationProviderResourceContext.APIInvokeTimeOut = 60;
                    }
                    // The handlers capture LocResource, so progress from the provider updates this
                    // resource's execution metadata.
                    SourceProviderResourceContext.OnProviderProgress += (Sender, ProgressEventData) =>
                        SourceProviderResourceContext_OnProviderProgress(Sender, LocResource, ProgressEventData);
                    DestinationProviderResourceContext.OnProviderProgress += (Sender, ProgressEventData) =>
                        DestinationProviderResourceContext_OnProviderProgress(Sender, LocResource, ProgressEventData);
                    // Only the source context gets the cancellation token.
                    SourceProviderResourceContext.CancellationToken = CancellationToken;
                    ResourceServiceContext SourceProviderResourceServiceContext = null;
                    ResourceServiceContext DestinationProviderResourceServiceContext = null;
                    ResourceContext<TResource, TResourceJob> ResourceContextObj = null;
                    try
                    {
                        lock (ResourceContexInitializetLock)
                        {
                            // Sleeping inside the lock spaces out auth-config checkout and
                            // resource-service creation across resources by at least one second.
                            // Removing it lets every worker grab pool configs and open sessions at
                            // the same moment.
                            Thread.Sleep(1000);
                            SourceProviderResourceServiceContext = new ResourceServiceContext()
                            {
                                ResourceID = LocResource.SourceEmailID,
                                Password = LocResource.SourcePassword,
                                ProjectAuthConfig = Project.GetSourceAuthConfigFromPool(),
                                ProviderResourceContext = SourceProviderResourceContext,
                            };

                            DestinationProviderResourceServiceContext = new ResourceServiceContext()
                            {
                                ResourceID = LocResource.DestinationEmailID,
                                Password = LocResource.DestinationPassword,
                                ProjectAuthConfig = Project.GetDestinationAuthConfigFromPool(),
                                ProviderResourceContext = DestinationProviderResourceContext,
                            };

                            // The resource context takes the new or reused job's ID and one
                            // resource service from each facade, built from the service contexts
                            // above.
                            ResourceContextObj = new ResourceContext<TResource, TResourceJob>(Project, LocResource, ResourceJob.ID, this.ModuleSettings, Source.GetResourceService(SourceProviderResourceServiceContext),
                                                Destination.GetResourceService(DestinationProviderResourceServiceContext), ResourceDBParam, StartParams.IgnoreStartDateOffSet);
                        }
                        // Forwards the handler's current subscribers, so resource-level progress
                        // reaches the same listeners.
                        ResourceContextObj.OnProgressUpdate += OnProgressUpdate;

                        // Must run before ProcessResourceJob, which reads the resource job and
                        // services that the context holds.
                        ResourceContextObj.Initialize();
                        // ProcessResourceJob catches its own exceptions, so a failed workload
                        // still reaches the LogOFF calls below.
                        ProcessResourceJob(ResourceContextObj);

                        // The source is logged off before the destination; an exception from
                        // either call goes to the catch below.
                        ResourceContextObj.Source.Authenticator.LogOFF();
                        ResourceContextObj.Destination.Authenticator.LogOFF();
                    }
                    catch
                    {
                        // Pool configs are handed back only when setup or processing throws. On
                        // the success path they are not released here, and the LogOFF calls are
                        // the only cleanup. If the service context was never built, this line
                        // throws NullReferenceException, and that exception replaces the original
                        // one.
                        Project.ReleaseSourceAuthConfigToPool(SourceProviderResourceServiceContext.ProjectAuthConfig);
                        Project.ReleaseDestinationAuthConfigToPool(DestinationProviderResourceServiceContext.ProjectAuthConfig);
                        throw;
                    }
                }
            }
            catch (Exception ExceptionObj)
            {
                // Logged here so the consumer thread moves on to the next resource in the pool.
                WriteLog(ExceptionObj, new LogInformation()
                {
                    FunctionName = nameof(ProcessResource),
                    ResourceID = LocResource.SourceEmailID,
                    Message = "Error occurred during  processing user job for" + LocResource.SourceEmailID + " ----> " + LocResource.DestinationEmailID
                });
            }
            finally
            {
                // Written on every exit, including cancellation and licence failure.
                WriteLog(null, new LogInformation()
                {
                    FunctionName = nameof(ProcessResource),
                    ResourceID = LocResource.SourceEmailID,
                    Message = "Processing user job END :" + LocResource.SourceEmailID + " ----> " + LocResource.DestinationEmailID
                }, false);
            }
        }

        /// <summary>
        /// Runs each workload for one resource in order, then rolls the outcome up into the
        /// resource job and the resource. A failing workload is logged and the loop moves on to the
        /// next one.
        /// </summary>
        public void ProcessResourceJob(ResourceContext<TResource, TResourceJob> ResourceContextObj)
        {
            try
            {
                // A job that is already finished is left untouched, with no status writes and no
                // events.
                if (ResourceContextObj.ResourceJob.OverallStatus >= ExecutionStatus.Completed)
                {
                    return;
                }

                // Execution metadata is reloaded from the store by source ID, so values written by
                // progress events are kept. A null lookup here throws, and this method's catch
                // only logs it.
                var resourceObj = ResourceRepo.GetBySourceID(ResourceContextObj.Resource.SourceEmailID);
                // The stored metadata replaces the in-memory value before the resource is set
                // Inprogress and saved.
                ResourceContextObj.Resource.ExecutionMetaData = resourceObj.ExecutionMetaData;
                // The resource is saved as Inprogress before its job, and the ResourceJob_Started
                // event follows both saves.
                ResourceContextObj.Resource.OverallStatus = ExecutionStatus.Inprogress;
                ResourceContextObj.UpdateResource();

                ResourceContextObj.ResourceJob.OverallStatus = ExecutionStatus.Inprogress;
                ResourceContextObj.ResourceJob.ProcessStartedOn = DateTime.Now;
                ResourceContextObj.UpdateResourceJob();

                RaiseProgressEvent(new ProgressEventData()
                {
                    EventName = ProgressEventName.ResourceJob_Started,
                    Resource = ResourceContextObj.Resource
                });

                // The same choice as in MarkResourceAndWorkloadStatus: a retry run walks the
                // failed-items order.
                var WorkLoads = this.StartParams.FailedItemsRetry ? StartParams.FailedItemsWorkLoadOrder : this.ModuleSettings.WorkLoadOrder;

                foreach (var workLoad in WorkLoads)
                {
                    try
                    {
                        // Breaking out skips the remaining workloads, but the status roll-up below
                        // still runs and records Stopped.
                        if (CancellationToken.IsCancellationRequested)
                        {
                            break;
                        }
                        var type = HandlerHelper.GetWorkLoadType(workLoad);
                        var ModuleOption = HandlerHelper.GetModuleWorkLoadOptions(type, ModuleSettings);
                        // A default workload runs even if the project did not select it.
                        if ((HandlerHelper.GetProjectModuleWorkLoadOptions(type, Project)?.MarkedForExecution == true
                             && ModuleOption.IsApplicable) || ModuleOption.IsDefaultWorkLoad)
                        {
                            // true marks the workload as started in both the resource and the job
                            // summaries; the false call further down marks it finished.
                            ResourceContextObj.UpdateResourceAndResourceJobWorkLoadStatus(true, type);
                            // The optional Analyze<Workload>Provider / Close<Workload>Provider
                            // hooks are found by reflection on the runtime provider type. If the
                            // method name is missing, nothing is called. If it exists and takes
                            // parameters, Invoke throws and this workload is logged as failed.
                            var MethodName = "Analyze" + workLoad + "Provider";

                            ResourceContextObj.Source.GetType().GetMethod(MethodName)?.Invoke(ResourceContextObj.Source, new object[] { });
                            ProcessResourceWorkLoadJob(type, ResourceContextObj, ModuleOption, out List<WorkLoadJob> WorkLoadJobDetailsList);


                            // On cancellation the workload status is left as InProcess and not
                            // finalized.
                            if (!CancellationToken.IsCancellationRequested)
                            {
                                ResourceContextObj.UpdateResourceAndResourceJobWorkLoadStatus(false, type);
                            }
                            // Close hooks are looked up on both the source and the destination,
                            // while Analyze is looked up only on the source. They run even after
                            // cancellation.
                            var MethodName2 = "Close" + workLoad + "Provider";
                            ResourceContextObj.Source.GetType().GetMethod(MethodName2)?.Invoke(ResourceContextObj.Source, new object[] { });
                            ResourceContextObj.Destination.GetType().GetMethod(MethodName2)?.Invoke(ResourceContextObj.Destination, new object[] { });

                            // Some workloads own child resources. A separate handler is built for
                            // them, with its own DB path under this resource's source email ID,
                            // and it is started in nested mode with the parent's token source.
                            if (ModuleOption.IsNestedResource)
                            {
                                // dynamic defers member binding to run time, because the nested
                                // handler's generic type is known only at run time.
                                dynamic nestedResourceHandler = HandlerHelper.GetNestedHandlerInstance(
                                    new ResourceDBParam
                                    {
                                        IsNestedResource = true,
                                        SourceResourceID = ResourceContextObj.Resource.SourceInternalID,
                                        DestinationResourceID = ResourceContextObj.Resource.DestinationInternalID,
                                        ResourceName = ModuleOption.ResourceSettings.ResourceName,
                                        DBRelativePath = ModuleOption.ResourceSettings.DBRelativePath + "/" + ResourceContextObj.Resource.SourceEmailID
                                    }, ProjectID, Source, Destination, Repository);
                                // Built from the parent's start params. IsNestedResource is forced
                                // to true, so the child uses the parent's token source and does
                                // not set the final project job status.
                                var handlerStartParams = HandlerHelper.PreapreHandlerStartParams(StartParams);
                                handlerStartParams.IsNestedResource = true;
                                // Initialize must come first because Start reads Project and
                                // ModuleSettings. The token source must be assigned before Start,
                                // because a nested Start does not create one.
                                nestedResourceHandler.Initialize();
                                nestedResourceHandler.CancellationTokenSource = CancellationTokenSource;
                                // Runs synchronously on this consumer thread with its own resource
                                // pool, and its errors are caught inside its own Start.
                                nestedResourceHandler.Start(handlerStartParams);
                            }
                        }
                    }
                    catch (Exception ExceptionObj)
                    {
                        // Catching per workload lets the loop go on to the next workload.
                        ResourceContextObj.LogError(new LogInformation()
                        {
                            ItemID = null,
                            WorkLoadType = workLoad,
                            Message = "ProcessResourceJob() : WorkLoadType iteration = " + workLoad
                        }, ExceptionObj, HandlerLogger);
                    }
                }
                // Cancellation wins over completion. Otherwise the job is Completed only when
                // every workload's job items are completed.
                ResourceContextObj.ResourceJob.OverallStatus = CancellationToken.IsCancellationRequested ? ExecutionStatus.Stopped
                : ResourceContextObj.IsAllResourceJobItemCompleted(WorkLoads) ? ExecutionStatus.Completed : ExecutionStatus.CompletedWithError;
                ResourceContextObj.ResourceJob.ProcessCompletedOn = DateTime.Now;
                ResourceContextObj.UpdateResourceJob();

                ResourceContextObj.Resource.OverallStatus = CancellationToken.IsCancellationRequested ? ExecutionStatus.Stopped :
                        ResourceContextObj.IsAllItemCompleted(WorkLoads) ? 
                        ExecutionStatus.Completed : ExecutionStatus.CompletedWithError;
                ResourceContextObj.UpdateResource();

                // Both summaries are pushed after the job and resource statuses are saved, so they
                // include the final states.
                ResourceContextObj.UpdateResourceJobSummary();
                ResourceContextObj.UpdatedResourceSummeryToServer();
                // Only Completed maps to ResourceJob_Completed. Stopped and CompletedWithError are
                // both reported as ResourceJob_CompletedWithError.
                RaiseProgressEvent(new ProgressEventData()
                {
                    EventName = ResourceContextObj.ResourceJob.OverallStatus == ExecutionStatus.Completed ?
                                                ProgressEventName.ResourceJob_Completed :
                                                ProgressEventName.ResourceJob_CompletedWithError,
                    Resource = ResourceContextObj.Resource
                });
            }
            catch (Exception ExceptionObj)
            {
                // A failure before the roll-up leaves the resource and job as Inprogress in the
                // store.
                ResourceContextObj.LogError(new LogInformation()
                {
                    FunctionName = nameof(ProcessResourceJob),
                    Message = "Error Processing Resource Job  "
                }, ExceptionObj, HandlerLogger);
            }
        }

        /// <summary>
        /// Normal mode: process folders first; only if that fully succeeds, run the remaining
        /// workload jobs in parallel batches, then do one failed-item retry pass. Retry mode skips
        /// straight to the failed items. Errors are logged, and the method always returns null.
        /// </summary>
        protected virtual Error ProcessResourceWorkLoadJob(WorkLoadType WorkLoadType,
                                                           ResourceContext<TResource, TResourceJob> ResourceContextObj,
                                                           ModuleWorkLoadOptions ModuleWorkLoadOptions,
                                                           out List<WorkLoadJob> WorkLoadJobDetailsListAll)
        {
            Error result = null;
            WorkLoadJobDetailsListAll = new List<WorkLoadJob>();

            try
            {
                // A retry run goes straight to the failed-item pass and never touches folders or
                // the normal item jobs.
                if (this.StartParams.FailedItemsRetry)
                {
                    ProcessWorkLoadJobFailedItems(
                                        new WorkLoadJobExecutionContext<TResource, TResourceJob>(
                                            ResourceContextObj, ResourceContextObj.Source,
                                            ResourceContextObj.Destination,
                                            ResourceContextObj.CreateWorkLoadJobForFailedItemProcessing(WorkLoadType)),
                                       ModuleWorkLoadOptions);
                    ResourceContextObj.UpdateResourceJobSummary();
                    ResourceContextObj.UpdateResourceWorkLoadSummary(WorkLoadType);
                }
                else
                {
                    // A folder job is created on every normal run, and its final status decides
                    // whether item jobs run.
                    var folderJob = ResourceContextObj.CreateWorkLoadJobForFolderProcessing(WorkLoadType);
                    ProcessWorkLoadJobFolders(new WorkLoadJobExecutionContext<TResource, TResourceJob>(ResourceContextObj, ResourceContextObj.Source,
                        ResourceContextObj.Destination, folderJob), ModuleWorkLoadOptions);

                    ResourceContextObj.UpdateResourceJobSummary();
                    ResourceContextObj.UpdateResourceWorkLoadSummary(WorkLoadType);

                    // Item jobs are skipped entirely when folder processing did not complete,
                    // because batches depend on the folders.
                    if (folderJob.Status == ExecutionStatus.Completed)
                    {
                        // Jobs that are already Completed are dropped, so a resumed run handles
                        // only unfinished jobs.
                        var Jobs = ResourceContextObj.GetWorkLoadJobs(WorkLoadType, true);
                        Jobs = Jobs.FindAll(C => C.Status < ExecutionStatus.Completed);

                        if (Jobs?.Count > 0)
                        {
                            // Pool width is the workload's ConcurrentJobs. Each queued batch runs
                            // on a consumer through ProcessWorkLoadJobMainEx.
                            var ProducerConsumerObj = new ProducerConsumer<BatchExecutionContext<TResource, TResourceJob>>(ResourceContextObj.Resource.SourceEmailID + " : " +
                                                            WorkLoadType + " WorkLoad Job Items ", ModuleWorkLoadOptions.ConcurrentJobs,
                                                            ProcessWorkLoadJobMainEx);
                            ProducerConsumerObj.StartConsumer();

                            foreach (var EmailWorkLoadJob in Jobs)
                            {
                                if (CancellationToken.IsCancellationRequested)
                                {
                                    break;
                                }
                                // After the first batch error, no further jobs are queued for this
                                // workload.
                                if (ProducerConsumerObj.ErrorQueue.Count == 0)
                                {
                                    // Marks the job started and calls the typed batch hook, which
                                    // queues batches into this pool.
                                    ProcessWorkLoadJobMain(ResourceContextObj, EmailWorkLoadJob, ProducerConsumerObj);
                                }
                                // For IMAP sources, each job must finish all of its created
                                // batches before the next job is queued. This serializes jobs,
                                // polling every 5 seconds, and it never exits if any batch fails
                                // to report completion.
                                if (Source is ImapFacade)
                                {
                                    do
                                    {
                                        Thread.Sleep(5000);
                                    } while (EmailWorkLoadJob.BatchsCreatedCount != EmailWorkLoadJob.BatchsCompletedCount);
                                }
                            }
                            // Batches already queued still run to the end after cancellation,
                            // because the pool is closed and drained rather than stopped.
                            ProducerConsumerObj.AddingCompleted();
                            ProducerConsumerObj.WaitToFinish();
                            // Only jobs whose batch creation finished are finalized. A job is
                            // Completed only when created equals completed batches.
                            Jobs = Jobs.FindAll(C => C.Status < ExecutionStatus.Completed && C.BatchsCreationCompleted);
                            foreach (var WorkLoadJob in Jobs)
                            {
                                // Example: 5 batches created and 4 completed gives
                                // CompletedWithError; 5 and 5 gives Completed. Jobs whose batch
                                // creation never finished keep their current status.
                                WorkLoadJob.Status = WorkLoadJob.BatchsCreatedCount == WorkLoadJob.BatchsCompletedCount
                                                     ? ExecutionStatus.Completed : ExecutionStatus.CompletedWithError;
                                ResourceContextObj.UpdateWorkLoadJob(WorkLoadJob);
                            }
                            ResourceContextObj.UpdateResourceJobSummary();
                            ResourceContextObj.UpdateResourceWorkLoadSummary(WorkLoadType);
                            // The failed-item pass runs right after the normal pass, on a new
                            // pool.
                            ProcessWorkLoadJobFailedItems(new WorkLoadJobExecutionContext<TResource, TResourceJob>(ResourceContextObj, ResourceContextObj.Source,
                            ResourceContextObj.Destination, ResourceContextObj.CreateWorkLoadJobForFailedItemProcessing(WorkLoadType)), ModuleWorkLoadOptions);

                            ResourceContextObj.UpdateResourceJobSummary();
                            ResourceContextObj.UpdateResourceWorkLoadSummary(WorkLoadType);
                        }
                        else
                        {
                            // Reached when no job is left below Completed, including when every
                            // job already finished. It is logged as an error, and the failed-item
                            // pass is skipped.
                            ResourceContextObj.LogError(new LogInformation()
                            {
                                FunctionName = nameof(ProcessResourceWorkLoadJob),
                                WorkLoadType = WorkLoadType.ToString(),
                                Message = "HandlerBase-> : WorkLoadJobDetailsList is null"
                            },
                            new Exception("WorkLoadJobDetailsList is null"), HandlerLogger);
                        }
                    }
                }
            }
            catch (Exception ExceptionObj)
            {
                ResourceContextObj.LogError(new LogInformation()
                {
                    WorkLoadType = WorkLoadType.ToString(),
                    Message = $"{nameof(ProcessResourceWorkLoadJob)}() "
                }, ExceptionObj, HandlerLogger);
            }
            return result;
        }

        protected void ProcessWorkLoadJobMainEx(BatchExecutionContext<TResource, TResourceJob> Context)
        {
            // Each batch context carries its own processing function, so one pool entry point
            // serves whatever work the subclass queued.
            Context.WorkLoadMainProcessingFunction.Invoke(Context);
        }

        /// <summary>
        /// Marks the job InProcess the first time it runs, counts the run, and sends it to the
        /// typed batch processor. Several workload types share one item type. Unknown types do
        /// nothing.
        /// </summary>
        protected void ProcessWorkLoadJobMain(ResourceContext<TResource, TResourceJob> ResourceContextObj,
                                              WorkLoadJob WorkLoadJob,
                                              ProducerConsumer<BatchExecutionContext<TResource, TResourceJob>> WorkLoadBatchExecutionProcessor)
        {
            WorkLoadJobExecutionContext<TResource, TResourceJob> Context = null;
            try
            {
                Context = new WorkLoadJobExecutionContext<TResource, TResourceJob>(ResourceContextObj,
                        ResourceContextObj.Source, ResourceContextObj.Destination, WorkLoadJob)
                {
                    ProducerConsumer = WorkLoadBatchExecutionProcessor
                };

                // Only the first run stamps the start time, so a resumed job keeps its original
                // ProcessStartedOn.
                if (WorkLoadJob.Status < ExecutionStatus.Inprogress)
                {
                    WorkLoadJob.ProcessStartedOn = DateTime.Now;
                    WorkLoadJob.Status = ExecutionStatus.Inprogress;
                }
                // RunCount grows on every attempt, including resumed ones.
                WorkLoadJob.RunCount++;
                // Saved before dispatch, so an unknown workload type still ends up Inprogress with
                // its RunCount raised.
                ResourceContextObj.UpdateWorkLoadJob(WorkLoadJob);

                switch (WorkLoadJob.WorkLoadType)
                {
                    case WorkLoadType.Email:
                        {
                            ProcessWorkLoadInBatchs<EmailItem>(Context);
                        }
                        break;

                    case WorkLoadType.Calendar:
                        {
                            ProcessWorkLoadInBatchs<CalendarItem>(Context);
                        }
                        break;

                    case WorkLoadType.Contact:
                        {
                            ProcessWorkLoadInBatchs<ContactItem>(Context);
                        }
                        break;

                    case WorkLoadType.Category:
                        {
                            ProcessWorkLoadInBatchs<CategoryItem>(Context);
                        }
                        break;

                    case WorkLoadType.Task:
                        {
                            ProcessWorkLoadInBatchs<TaskItem>(Context);
                        }
                        break;
                    case WorkLoadType.GroupMember:
                        {
                            ProcessWorkLoadInBatchs<GroupMemberItem>(Context);
                        }
                        break;
                    case WorkLoadType.TeamMember:
                        {
                            ProcessWorkLoadInBatchs<TeamMemberItem>(Context);
                        }
                        break;
                    case WorkLoadType.TeamChannel:
                        {
                            ProcessWorkLoadInBatchs<TeamChannelItem>(Context);
                        }
                        break;
                    case WorkLoadType.TeamChannelMessage:
                        {
                            ProcessWorkLoadInBatchs<TeamChannelMessagesItem>(Context);
                        }
                        break;

                    // These three document workloads share one item type and therefore one batch
                    // hook instantiation.
                    case WorkLoadType.Document:
                    case WorkLoadType.SiteDocumentLibraryFile:
                    case WorkLoadType.MyFilesDocument:
                        {
                            ProcessWorkLoadInBatchs<DocumentItem>(Context);
                        }
                        break;

                    // Generic lists and document libraries are both processed as SiteListItem.
                    case WorkLoadType.SiteGenericList:
                    case WorkLoadType.SiteDocumentLibrary:
                        {
                            ProcessWorkLoadInBatchs<SiteListItem>(Context);
                        }
                        break;

                    case WorkLoadType.SiteGenericListItem:
                        {
                            ProcessWorkLoadInBatchs<SiteListItemItem>(Context);
                        }
                        break;

                    // An unmapped workload type does no work, and nothing here moves its job past
                    // Inprogress.
                    default:
                        {
                        }
                        break;
                }
            }
            catch (Exception ExceptionObj)
            {
                ResourceContextObj.LogError(new LogInformation()
                {
                    ItemID = null,
                    WorkLoadType = WorkLoadJob.WorkLoadType.ToString(),
                    Message = "ProcessCategortJob= "
                }, ExceptionObj, HandlerLogger);
            }
        }

        /// <summary>
        /// Retries failed items on a dedicated producer/consumer pool. Only the first queued error
        /// is kept on the job, and any error marks it ActivationFailed, not CompletedWithError.
        /// </summary>
        protected void ProcessWorkLoadJobFailedItems(WorkLoadJobExecutionContext<TResource, TResourceJob> Context,
                                                     ModuleWorkLoadOptions ModuleWorkLoadOptions)
        {
            try
            {
                // Replaces any pool already on the context with a new one named for failed items,
                // sized by ConcurrentJobs.
                Context.ProducerConsumer = new ProducerConsumer<BatchExecutionContext<TResource, TResourceJob>>(Context.ResourceContext.Resource.SourceEmailID + " : " +
                                        $"{Context.WorkLoadJob.WorkLoadType} WorkLoad Job Failed Items ", ModuleWorkLoadOptions.ConcurrentJobs,
                                        ProcessWorkLoadJobMainEx);
                Context.ProducerConsumer.StartConsumer();
                // Unlike ProcessWorkLoadJobMain, the start time is overwritten on every pass.
                Context.WorkLoadJob.ProcessStartedOn = DateTime.Now;
                Context.WorkLoadJob.Status = ExecutionStatus.Inprogress;
                Context.WorkLoadJob.RunCount++;
                Context.ResourceContext.UpdateWorkLoadJob(Context.WorkLoadJob);

                ProcessWorkLoadRetryInBatchs(Context);

                Context.ProducerConsumer.AddingCompleted();
                // Waits for every retry batch, so the error queue is complete before it is read.
                Context.ProducerConsumer.WaitToFinish();
                Context.WorkLoadJob.ProcessCompletedOn = DateTime.Now;
                Error Error = null;
                // Only the first error is kept. Example: three queued errors leave the first on
                // the job, and the job status becomes Error.
                if (Context.ProducerConsumer.ErrorQueue.Count() > 0)
                {
                    Context.ProducerConsumer.ErrorQueue.TryDequeue(out Error);
                }

                Context.WorkLoadJob.Error = Error;
                // Any queued error gives Error, and none gives Completed, even when nothing was
                // retried.
                Context.WorkLoadJob.Status = Error == null ? ExecutionStatus.Completed : ExecutionStatus.Error;
                Context.ResourceContext.UpdateWorkLoadJob(Context.WorkLoadJob);
            }

            catch (Exception ExceptionObj)
            {
                // If an exception reaches here, the job keeps the Inprogress status saved above.
                Context.ResourceContext.LogError(new LogInformation()
                {
                    FunctionName = "ProcessWorkLoadJobFaileItems",
                    WorkLoadType = Context.WorkLoadJob.WorkLoadType.ToString(),
                    Message = ExceptionObj.Message
                }, ExceptionObj, HandlerLogger);
            }
        }

        /// <summary>
        /// Runs folder processing in one pass. A returned error marks the job ActivationFailed,
        /// which keeps the item jobs from running.
        /// </summary>
        protected void ProcessWorkLoadJobFolders(WorkLoadJobExecutionContext<TResource, TResourceJob> Context,
                                                 ModuleWorkLoadOptions ModuleWorkLoadOptions)
        {
            try
            {
                // The folder job is stamped and saved as Inprogress before the hook runs, so an
                // exception leaves it in that state.
                Context.WorkLoadJob.ProcessStartedOn = DateTime.Now;
                Context.WorkLoadJob.Status = ExecutionStatus.Inprogress;
                Context.WorkLoadJob.RunCount++;
                Context.ResourceContext.UpdateWorkLoadJob(Context.WorkLoadJob);
                Error Error = ProcessWorkLoadFolders(Context);
                Context.WorkLoadJob.ProcessCompletedOn = DateTime.Now;
                Context.WorkLoadJob.Error = Error;
                // Folder success is judged only by the returned Error. Example: a null return
                // gives Completed, and that lets item jobs run.
                Context.WorkLoadJob.Status = Error == null ? ExecutionStatus.Completed : ExecutionStatus.Error;
                Context.ResourceContext.UpdateWorkLoadJob(Context.WorkLoadJob);
            }
            catch (Exception ExceptionObj)
            {
                Context.ResourceContext.LogError(new LogInformation()
                {
                    FunctionName = "ProcessCategortFaileItems",
                    WorkLoadType = Context.WorkLoadJob.WorkLoadType.ToString(),
                    Message = ExceptionObj.Message
                }, ExceptionObj, HandlerLogger);
            }
        }

        #endregion Core Execution Methods

        #region Helper Methods

        private bool AllWorkLoadJobsCompleted(List<WorkLoadJob> WorkLoadJobDetailsList)
        {
            // An empty list returns true, since zero completed jobs equals zero jobs.
            return WorkLoadJobDetailsList.Where(WorkLoadJob => WorkLoadJob.Status == ExecutionStatus.Completed).ToList().Count == WorkLoadJobDetailsList.Count;
        }

        private bool AllWorkLoadJobsCompletedWithError(List<WorkLoadJob> WorkLoadJobDetailsList)
        {
            // True when no job's status is below Completed in the enum order. An empty list also
            // returns true.
            return WorkLoadJobDetailsList.Where(WorkLoadJob => WorkLoadJob.Status >= ExecutionStatus.Completed).ToList().Count == WorkLoadJobDetailsList.Count;
        }

        private bool ValidateResource(TResource ResourceObj)
        {
            // Passes this handler's repository, project, static lock, licence helper, activation
            // logger and WriteLog into the shared licence check.
            return LicenseHelper.ValidateResource<TResource>(ResourceObj, ResourceName, ResourceRepo, Project, LicenseActivationLock, LicenseHelperObj, ActivationLogger, WriteLog);
        }

        /// <summary>
        /// Batch-completion callback. The job is finalized once the last batch reports in after
        /// batch creation is marked complete, and only the first queued error is recorded. The
        /// increment is locked, but the compare that follows reads the counts outside the lock.
        /// </summary>
        protected void OnProcessCategortJobBacthCompleted(object Sender)
        {
            // Any sender that is not a batch context of this handler's type is ignored.
            var ProcessCategoryBacthContext = Sender as BatchExecutionContext<TResource, TResourceJob>;
            if (ProcessCategoryBacthContext == null)
            {
                return;
            }
            // The lock is taken on the WorkLoadJob object, so it serializes increments from all
            // batches of the same job.
            lock (ProcessCategoryBacthContext.WorkLoadJob)
            {
                ProcessCategoryBacthContext.WorkLoadJob.BatchsCompletedCount++;
            }

            // Example: with 3 batches created and creation flagged complete, the third callback
            // makes the counts equal and finalizes the job. If the flag is set only after the last
            // batch reports, nothing is finalized here.
            if (ProcessCategoryBacthContext.WorkLoadJob.BatchsCompletedCount == ProcessCategoryBacthContext.WorkLoadJob.BatchsCreatedCount
                && ProcessCategoryBacthContext.WorkLoadJob.BatchsCreationCompleted)
            {
                // This path writes CompletedWithError for an error, while the failed-item pass
                // writes Error.
                if (ProcessCategoryBacthContext.ErrorQueue.Count() == 0)
                {
                    ProcessCategoryBacthContext.WorkLoadJob.Status = ExecutionStatus.Completed;
                }
                else
                {
                    Error Error = null;
                    ProcessCategoryBacthContext.ErrorQueue.TryDequeue(out Error);
                    ProcessCategoryBacthContext.WorkLoadJob.Error = Error;
                    ProcessCategoryBacthContext.WorkLoadJob.Status = ExecutionStatus.CompletedWithError;
                }
                ProcessCategoryBacthContext.WorkLoadJob.ProcessCompletedOn = DateTime.Now;
                ProcessCategoryBacthContext.ResourceContext.UpdateWorkLoadJob(ProcessCategoryBacthContext.WorkLoadJob);
            }
        }

        protected void RaiseProgressEvent(ProgressEventData EventData)
        {
            // The null-conditional call makes it safe to raise when there are no subscribers.
            OnProgressUpdate?.Invoke(EventData);
        }

        public void WriteLog(Exception ExceptionObj, LogInformation logInformation, bool IsError = true)
        {
            // With IsError false, the exception argument is ignored and only an info entry is
            // written.
            if (IsError)
            {
                logInformation.WriteErrorLog(ExceptionObj, HandlerLogger);
            }
            else
            {
                logInformation.WriteInfoLog(HandlerLogger);
            }
        }

        protected virtual void SourceProviderResourceContext_OnProviderProgress(object Sender, TResource ResourceObj, ProviderProgressEventData ProgressEventData)
        {
            if (ResourceObj != null)
            {
                // The metadata is created on first use, so a resource with none still records
                // provider progress.
                if (ResourceObj.ExecutionMetaData == null)
                {
                    ResourceObj.ExecutionMetaData = new ExecutionMetaData();
                }
                // Status always takes the provider event name, whatever the sender's type.
                ResourceObj.ExecutionMetaData.Status = ProgressEventData.EventName.ToString();

                var fullClassName = Sender.GetType().ToString();
                // Scan status text is written only for these provider classes, matched by their
                // full type name. Renaming or moving one of these classes silently stops the
                // status text.
                if (fullClassName == "PrinoVex.Web.LotusNotes.EmailProvider" ||
                   fullClassName == "PrinoVex.Web.LotusNotes.CalendarProvider" ||
                   fullClassName == "PrinoVex.Web.LotusNotes.ContactProvider" ||
                   fullClassName == "PrinoVex.Web.PST.EmailProvider" ||
                   fullClassName == "PrinoVex.Web.PST.CalendarProvider" ||
                   fullClassName == "PrinoVex.Web.PST.ContactProvider"
                  )
                {
                    switch (ProgressEventData.EventName)
                    {
                        case ProviderEvent.ScanStart:
                            {
                                // The first source auth config alone decides whether the wording
                                // is "Mailbox" or "File"; an empty config list throws here.
                                if (Project.SourceAuthConfigs[0].AuthConfig.IsLiveMailbox)
                                {
                                    ResourceObj.ExecutionMetaData.StatusText = "Mailbox Scanning Started";
                                }
                                else
                                {
                                    ResourceObj.ExecutionMetaData.StatusText = "File Scanning Started";
                                }
                            }
                            break;

                        case ProviderEvent.ScanCompleted:
                            {
                                if (Project.SourceAuthConfigs[0].AuthConfig.IsLiveMailbox)
                                {
                                    ResourceObj.ExecutionMetaData.StatusText = "Mailbox Scanning Completed";
                                }
                                else
                                {
                                    ResourceObj.ExecutionMetaData.StatusText = "File Scanning Completed";
                                }
                            }
                            break;

                        // An error scan gets the same text whether the source is a live mailbox or
                        // a file.
                        case ProviderEvent.ScanCompletedWithError:
                            {
                                ResourceObj.ExecutionMetaData.StatusText = "Scan Completed With Error";
                            }

                            break;

                        // Other events change only Status and leave StatusText as it was.
                        default:
                            {
                            }
                            break;
                    }
                }

                // Saved on every progress event, even when no status text changed.
                ResourceRepo.Update(ResourceObj);
            }
        }

        /// <summary>
        /// The destination progress handler does nothing here; subclasses can override it.
        /// </summary>
        protected virtual void DestinationProviderResourceContext_OnProviderProgress(object Sender, TResource ResourceObj, ProviderProgressEventData ProgressEventData)
        {
        }

        /// <summary>
        /// Inserts a RunScheduled notification for the resource's source address and publishes it
        /// to the mail bus. With OnlyOnce, an existing notification with the same template and
        /// recipient suppresses both steps. Failures are only logged.
        /// </summary>
        private void StampEvent(string Name, TResource Resource, NotificationTemplateId NotificationID,
                                string Origin = null, bool OnlyOnce = true)
        {
            try
            {
                // The notification object is built first but inserted only when the once-only
                // check allows it.
                var Notification = new Notification()
                {
                    Status = ExecutionStatus.Pending,
                    NotificationTemplateId = NotificationID,
                    Recipient = Resource.SourceEmailID

                };
                if (OnlyOnce)
                {
                    // The match uses only the template ID (compared as int) and the recipient, not
                    // the project. A later run for the same source address therefore sends
                    // nothing.
                    if (!Repository.MasterRepo.NotificationRepo
                        .GetExists(x => ((int)x.NotificationTemplateId == (int)NotificationID)
                        && x.Recipient == Resource.SourceEmailID))
                    {
                        Repository.MasterRepo.NotificationRepo.Insert(Notification);
                        // Publish follows the insert, so if the insert throws, nothing is
                        // published.
                        MailNotificationEventBus.Publish(Name, new MigrationEvent(Project.Name, NotificationID), Origin);
                    }
                }
                else
                {
                    Repository.MasterRepo.NotificationRepo.Insert(Notification);
                    MailNotificationEventBus.Publish(Name, new MigrationEvent(Project.Name, NotificationID), Origin);
                }
            }
            catch (Exception ExceptionObj)
            {
                // Logged with ResourceName as the workload type and the source address as the
                // resource ID, and the exception is not rethrown.
                WriteLog(ExceptionObj, new LogInformation()
                {
                    ItemID = null,
                    WorkLoadType = ResourceName,
                    Message = "StampEvent : " + ExceptionObj.Message,
                    ResourceID = Resource.SourceEmailID
                }, true);
            }
        }

        #endregion Helper Methods
    }
}
