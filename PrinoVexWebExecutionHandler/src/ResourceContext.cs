/*
 * Tracks one resource and one of its jobs through a migration run. Initialize opens the project's
 * repositories and loads the job record. GetWorkLoadJobs then creates date-split or folder-split
 * work-load jobs for a type on first use and caches them. As items are handled,
 * UpdateWorkLoadItemState and AddEmailThreadItem queue processed-item records, work-load counters
 * and email threads in memory, and each call starts a background flush if none is running. The
 * flush writes the queued batches, rolls the cached jobs up into the job summary at an interval,
 * recomputes the resource summary, raises a progress event and, at a longer random interval,
 * uploads the resource summary as JSON to a license-activation endpoint.
 */
using log4net;
using Newtonsoft.Json;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.DataProvider.Repositories;
using PrinoVex.Web.ProviderFacade;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Net;

namespace PrinoVex.Web.ExecutionHandler
{
    /// <summary>
    /// Holds per-run state for one resource and one of its jobs; TResource and TResourceJob pick
    /// the concrete record types that the master repository reads and writes. The constructor only
    /// sets fields, queues and the logger. Initialize must run before any method that touches
    /// ResourceContextRepo, ResourceJobRepo, ResourceRepo or ResourceJob, since those stay null
    /// until then.
    /// </summary>
    public class ResourceContext<TResource, TResourceJob>
        where TResource : Resource
        where TResourceJob : ResourceJob
    {
        /// <summary>
        /// Source Item
        /// </summary>
        public readonly TResource Resource;

        /// <summary>
        /// Resource Name 
        /// </summary>
        public readonly string ResourceName;

        /// <summary>
        /// Source Service
        /// </summary>
        public readonly IResourceServices Source;

        /// <summary>
        /// Destination Service
        /// </summary>
        public readonly IResourceServices Destination;


        /// <summary>
        /// Raised through RaiseProgressEvent after each summary save; with no subscribers the null
        /// check skips the invocation.
        /// </summary>
        public event ProgressUpdate OnProgressUpdate;

        /// <summary>
        /// Backing field for ResourceJob. Initialize loads it once, and the summary and status
        /// methods then change it in place before writing it back.
        /// </summary>
        TResourceJob resourceJob = null;

        /// <summary>
        /// Source Resource Job
        /// </summary>
        public TResourceJob ResourceJob
        {
            get
            {
                return resourceJob;
            }
            private set
            {
                resourceJob = value;
            }
        }

        /// <summary>
        /// Work Load Type List, Contains all Listed WorkLoad, for ResourceJob
        /// </summary>
        private Dictionary<WorkLoadType, List<WorkLoadJob>> WorkLoadJobTypeList;

        /// <summary>
        /// WorkLoad that is to Update to Database, this will eliminate multiple call to Database and reduce load on Database
        /// </summary>
        private List<WorkLoadJob> ToUpdateWorkLoadDetails;

        /// <summary>
        /// ProcessItem List that is to Update to Database, this will eliminate multiple call to Database and reduce load on Database
        /// </summary>
        private List<ProcessedItem> ProcessedItemList;

        /// <summary>
        /// Emails Thread that are to be Update to Database, this will eliminate multiple call to Database and reduce load on Database
        /// </summary>
        private List<DataProvider.Model.Resource.Thread> ToAddThreadDetails;

        /// <summary>
        /// Current Resource Project
        /// </summary>
        private readonly Project Project;

        /// <summary>
        /// Resource Job ID
        /// </summary>
        private readonly long ResourceJobID;

        /// <summary>
        /// Log4Net, Logger for Resource Job
        /// </summary>
        private readonly ILog Logger;

        /// <summary>
        /// ResourceContextRepo, Contains all Methods to Execute DB Call for Read,Write,Update,Delete
        /// </summary>
        private IResourceContextRepository ResourceContextRepo;

        /// <summary>
        /// Contains all Methods to Initialize Resource Module Related Items
        /// </summary>
        private IMasterRepository MasterRepo;

        /// <summary>
        /// ResourceJobRepo, Addtional Methods to Execute DB Call for Resource Job 
        /// </summary>
        private IResourceJobRepository<TResourceJob> ResourceJobRepo;

        /// <summary>
        /// ResourceRepo, Addtional Methods to Execute DB Call for Resource 
        /// </summary>
        private IResourceRepository<TResource> ResourceRepo;

        /// <summary>
        /// Object Lock to synchronize ResourceJob Update from multiple thread
        /// </summary>
        private readonly object ResourceJobSummaryUpdateLock;

        /// <summary>
        /// Object Lock to synchronize Resource Update from multiple thread
        /// </summary>
        private readonly object ResourceSummaryUpdateLock;

        /// <summary>
        /// Object Lock to synchronize Process Item Update from multiple thread
        /// </summary>
        private readonly object ProcessedItemUpdateLock;

        /// <summary>
        /// Tells when Database with Resource and Resource Job summary was last Updated
        /// </summary>
        private DateTime LastDataBaseUpdated;

        /// <summary>
        /// Tells when Migration Server with Resource and Resource Job summary was last Updated
        /// </summary>
        private DateTime LastServerUpdated;

        /// <summary>
        /// Asycn Task that will Update Resource and Resource Job summary to Database 
        /// </summary>
        private Task ResourceJobSummaryUpdateTask;

        /// <summary>
        /// Source / Root Repository Class / DB Access layer
        /// </summary>
        private IRepository Repository;

        /// <summary>
        /// Module Setting, Default Application Setting, User Not Allowed to Change them
        /// </summary>
        private readonly ModuleSettings ModuleSettings;

        /// <summary>
        /// Current Active WorkLoad, When Resource Module, Calls multiple WorkLoad types, Except for Calendar Module, this variable gets Updated to Active Workload Type
        /// </summary>
        private WorkLoadType CurrentActiveWorkLoad;

        /// <summary>
        /// Resource Database Parameters
        /// </summary>
        private readonly ResourceDBParam ResourceDBParam;

        /// <summary>
        /// When true, GetWorkLoadFromDate ignores earlier progress and restarts from the filter or
        /// project start date. CreateWorkLoadJobList also creates date-filtered jobs even when
        /// matching ones already exist.
        /// </summary>
        private readonly bool IgnoreStartDateOffSet;

        /// <summary>
        /// Supplies the base URL, bearer token and user agent for the summary upload; its app token
        /// is set from the project in the constructor.
        /// </summary>
        private LicenseHelper LicenseHelperObj;

        public ResourceContext(Project Project, TResource Resource, long ResourceJobID, ModuleSettings ModuleSettings, IResourceServices Source, IResourceServices Destination, ResourceDBParam ResourceDBParam, bool IgnoreStartDateOffSet)
        {
            // Both timestamps start at construction, so the first interval-based summary save and
            // the first server upload each wait a full interval unless a save is forced.
            LastDataBaseUpdated = DateTime.Now;
            LastServerUpdated = DateTime.Now;
            this.ModuleSettings = ModuleSettings;
            this.Project = Project;
            this.Resource = Resource;
            this.ResourceJobID = ResourceJobID;
            this.Source = Source;
            this.Destination = Destination;
            this.IgnoreStartDateOffSet = IgnoreStartDateOffSet;
            this.ResourceDBParam = ResourceDBParam;
            this.ResourceName = ResourceDBParam.ResourceName;

            // Three separate locks, so queuing processed items, saving the job summary and saving
            // the resource summary do not block one another.
            ResourceJobSummaryUpdateLock = new object();
            ResourceSummaryUpdateLock = new object();
            ProcessedItemUpdateLock = new object();

            LicenseHelperObj = new LicenseHelper();
            LicenseHelperObj.SetAppToken(this.Project);

            // Nested resources name the log file by resource ID alone. Others use SourceEmailID,
            // an underscore and the job ID with a .log suffix: SourceEmailID u1 with job 42 gives
            // u1_42.log.
            string LogFilename = ResourceDBParam.IsNestedResource ? Resource.ID.ToString() : Resource.SourceEmailID + "_" + this.ResourceJobID.ToString() + ".log";
            // The folder is the domain, the optional relative DB path, the resource name, then the
            // same ID or SourceEmailID used in the file name, so each resource's logs are kept
            // apart.
            string LogPath = Project.SourceDomainName + (ResourceDBParam.DBRelativePath != null ? "/" + ResourceDBParam.DBRelativePath : "") + "/" + ResourceName + "/" + (ResourceDBParam.IsNestedResource ? Resource.ID.ToString() : Resource.SourceEmailID);
            this.Logger = Common.Helper.GetLogger(LogFilename, "ResourceLogger", LogPath);

            // The queues start empty; the item-handling methods fill them and
            // UpdateResourceJobSummary empties them.
            WorkLoadJobTypeList = new Dictionary<WorkLoadType, List<WorkLoadJob>>();
            ToUpdateWorkLoadDetails = new List<WorkLoadJob>();
            ProcessedItemList = new List<ProcessedItem>();
            ToAddThreadDetails = new List<DataProvider.Model.Resource.Thread>();
        }

        /// <summary>
        /// Opens the repositories and loads the job record; throws when no job with ResourceJobID
        /// belongs to this resource.
        /// </summary>
        public ResourceContext<TResource, TResourceJob> Initialize()
        {
            // The workspace's databases are named by the project's name, as everywhere the service
            // opens them.
            this.Repository = new DataProvider.Repository(Project.Name);
            // Every repository below is obtained from this one Repository instance.
            this.MasterRepo = Repository.MasterRepo;
            this.ResourceContextRepo = Repository.GetResourceRepository<TResource>(Resource.SourceEmailID, ResourceDBParam);
            // The in-memory resource takes DatabaseAddress from the stored master record with the
            // same SourceEmailID, replacing whatever the caller passed in.
            this.Resource.DatabaseAddress = Repository.MasterRepo.GetResourceRepo<TResource>(ResourceDBParam).GetBySourceID(Resource.SourceEmailID).DatabaseAddress;
            this.ResourceJobRepo = MasterRepo.GetResourceJobRepo<TResourceJob>(ResourceDBParam);
            this.ResourceRepo = MasterRepo.GetResourceRepo<TResource>(ResourceDBParam);
            // The job must match both the given job ID and this resource's ID. SingleOrDefault
            // throws if more than one record matches, and no match leads to the exception below.
            this.ResourceJob = ResourceJobRepo.Search(ResourceJob => ResourceJob.ID == this.ResourceJobID && ResourceJob.ResourceID == this.Resource.ID).SingleOrDefault();
            if (this.ResourceJob == null)
            {
                throw new Exception(ResourceName + " Job with given ID not found");
            } 
            // Returns the same instance so construction and initialization can be chained.
            return this;
        }

        /// <summary>
        /// Get the WorkLoad for given Type
        /// </summary>
        /// <param name="WorkLoadType">WorkLoad Type</param>
        /// <param name="EnsureWorkLoadJobCreated">Create the WorkLoad Job for given Type</param>
        /// <returns>WorkLoad Job List</returns>
        public List<WorkLoadJob> GetWorkLoadJobs(WorkLoadType WorkLoadType, bool EnsureWorkLoadJobCreated)
        {
            // Recorded first because the batched flush, folder writes and processed-item updates
            // all use CurrentActiveWorkLoad as the type to write under.
            CurrentActiveWorkLoad = WorkLoadType;
            // Only jobs of this resource job with ExcludeFromJob false are counted. The retry and
            // folder-processing jobs made by the other Create methods therefore never stop
            // creation here.
            List<WorkLoadJob> WorkLoadJobList = ResourceContextRepo.WorkLoadJobRepo.Search(WorkLoadType, CJD => CJD.ResourceJobID == this.ResourceJobID && CJD.ExcludeFromJob == false).ToList();
            // New jobs are created only when none exist yet, the caller asked for them, and the
            // module marks this type as applicable.
            if (WorkLoadJobList.Count == 0 && EnsureWorkLoadJobCreated)
            {
                var WorkLoadOptions = HandlerHelper.GetModuleWorkLoadOptions(WorkLoadType, this.ModuleSettings);
                if (WorkLoadOptions.IsApplicable)
                {
                    CreateWorkLoadJobList(WorkLoadOptions, WorkLoadType);
                }
            }
            // Queried again so the list includes the jobs just inserted by CreateWorkLoadJobList
            // and carries their database state.
            WorkLoadJobList = ResourceContextRepo.WorkLoadJobRepo.Search(WorkLoadType, CJD => CJD.ResourceJobID == this.ResourceJobID && CJD.ExcludeFromJob == false).ToList();
            // The cached list replaces any earlier one for this type. UpdateResourceJobSummary
            // rolls this cache up into the job summary, so it must be set before progress is
            // saved.
            if (WorkLoadJobTypeList.Keys.Contains(WorkLoadType))
            {
                WorkLoadJobTypeList[WorkLoadType] = WorkLoadJobList;
            }
            else
            {
                WorkLoadJobTypeList.Add(WorkLoadType, WorkLoadJobList);
            }
            return WorkLoadJobList;
        }

        /// <summary>
        /// Create WorkLoad Job List and Insert Them to Database
        /// </summary>
        /// <param name="WorkLoadOptions">WorkLoad To Ensure, contain Default WorkLoad, Date Applicable</param>
        /// <param name="WorkLoadType">Need For Calendar, Which has two seperate WorkLoad Type, Rather than Sperate Module</param>
        private void CreateWorkLoadJobList(ModuleWorkLoadOptions WorkLoadOptions, WorkLoadType WorkLoadType)
        {
            // The project option can be null. The module's IsDefaultWorkLoad alone can still
            // trigger creation, and then the else branch below is taken.
            var WorkLoadOption = HandlerHelper.GetProjectModuleWorkLoadOptions(WorkLoadType, Project);
            var ModuleWorkLoadOption = HandlerHelper.GetModuleWorkLoadOptions(WorkLoadType, this.ModuleSettings);
            if ((WorkLoadOption != null && WorkLoadOption.MarkedForExecution) || (ModuleWorkLoadOption != null && ModuleWorkLoadOption.IsDefaultWorkLoad))
            {
                // When only the module default made the condition true, there is no date filter.
                if (WorkLoadOption != null && WorkLoadOption.ApplyDateFilter)
                {
                    // With a date filter, creation is skipped when jobs with exactly the filter's
                    // From and To already exist, unless IgnoreStartDateOffSet forces a new set.
                    // This search is not limited to the current resource job ID.
                    var WorkLoadJobList = ResourceContextRepo.WorkLoadJobRepo.Search(WorkLoadType, CJD => CJD.From == WorkLoadOption.StartDate && CJD.To == WorkLoadOption.EndDate && CJD.ExcludeFromJob == false).ToList();
                    if (IgnoreStartDateOffSet || WorkLoadJobList.Count == 0)
                    {
                        CreateWorkLoadJobListSplit(WorkLoadOptions, WorkLoadType, WorkLoadOption.StartDate, WorkLoadOption.EndDate);
                    }
                }
                else
                {
                    if (WorkLoadType == WorkLoadType.Calendar) // for calendar Workload create the workload job list till Job.To + 1YRs for Future Recurreing events
                    {
                        CreateWorkLoadJobListSplit(WorkLoadOptions, WorkLoadType, GetWorkLoadFromDate(WorkLoadOptions.MinSupportedStartDate, WorkLoadType, null), ResourceJob.To.AddYears(1));
                    }
                    else
                    {
                        // Other types start from the resume date found by GetWorkLoadFromDate,
                        // which begins at MinSupportedStartDate and moves forward to recorded
                        // progress, and end at the job's To date.
                        CreateWorkLoadJobListSplit(WorkLoadOptions, WorkLoadType, GetWorkLoadFromDate(WorkLoadOptions.MinSupportedStartDate, WorkLoadType, null), ResourceJob.To);
                    }
                }
            }
        }

        /// <summary>
        /// Create Multipel WorkLoad Job, Plit based SplitType
        /// </summary>
        /// <param name="WorkLoadOptions">Option from Which to Split</param>
        /// <param name="WorkLoadType">WorkLoad Type</param>
        /// <param name="From">Date Time From when to Process WorkLoad</param>
        /// <param name="To">Date Time till when to Process WorkLoad</param>
        private void CreateWorkLoadJobListSplit(ModuleWorkLoadOptions WorkLoadOptions, WorkLoadType WorkLoadType, DateTime From, DateTime To)
        {
            // FromFront is a fixed threshold. Duration chunks that would end before it are resized
            // from the gap to it, capped at 365 days.
            DateTime FromFront = new DateTime(2012, 1, 1);
            // From never precedes the module's MinSupportedStartDate; the later of the two is
            // kept.
            From = new DateTime(Math.Max(From.Ticks, WorkLoadOptions.MinSupportedStartDate.Ticks));
            List<WorkLoadJob> WorkLoadJobList = new List<WorkLoadJob>();
            WorkLoadJob WorkLoadJob;
            DateTime FromBack, ToBack;
            switch (WorkLoadOptions.SplitType)
            {
                // Count and None both produce a single pending job covering the whole range.
                case JobSplitType.Count:
                case JobSplitType.None:
                    WorkLoadJob = new WorkLoadJob
                    {
                        WorkLoadType = WorkLoadType,
                        ResourceJobID = this.ResourceJobID,
                        From = From,
                        To = To,
                        Status = ExecutionStatus.Pending
                    };

                    WorkLoadJobList.Add(WorkLoadJob);
                    break;

                case JobSplitType.ByDuration:
                    FromBack = From;
                    ToBack = From;
                    while (true)
                    {
                        // Each chunk ends at the day-end time of FromBack plus SplitByDays days.
                        ToBack = Helper.GetDateWithDayEndTime(FromBack.AddDays(WorkLoadOptions.SplitByDays));
                        // For a chunk that ends before FromFront, the length is recomputed from
                        // the gap in whole days (the cast truncates TotalDays). Example: FromBack
                        // 500 days before FromFront with SplitByDays 30 gives ToBack 470 days
                        // early. That gap exceeds 365, so the chunk ends 365 days after FromBack.
                        if (ToBack < FromFront)
                        {
                            int DaysCountDiff = (int)(FromFront - ToBack).TotalDays;
                            if (DaysCountDiff > 365)
                            {
                                ToBack = Helper.GetDateWithDayEndTime(FromBack.AddDays(365)); //1 Year
                            }
                            else
                            {
                                ToBack = Helper.GetDateWithDayEndTime(FromBack.AddDays(DaysCountDiff));
                            }
                        }
                        // The last chunk is clipped to To, which also ends the loop below.
                        ToBack = new DateTime(Math.Min(ToBack.Ticks, To.Ticks));
                        WorkLoadJob = new WorkLoadJob
                        {
                            WorkLoadType = WorkLoadType,
                            ResourceJobID = this.ResourceJobID,
                            From = new DateTime(FromBack.Ticks),
                            To = new DateTime(ToBack.Ticks),
                            Status = ExecutionStatus.Pending
                        };

                        WorkLoadJobList.Add(WorkLoadJob);
                        // The next chunk begins one millisecond after this one ends, so
                        // consecutive jobs neither overlap nor leave a gap at millisecond
                        // resolution.
                        FromBack = (new DateTime(ToBack.Ticks)).AddMilliseconds(1);
                        // The loop ends after the chunk that reaches To. If From is already at or
                        // past To, one chunk is still added.
                        if (ToBack >= To)
                        {
                            break;
                        }
                    }
                    break;

                case JobSplitType.ByFolder:
                    // Creates one job per folder that is marked for execution and whose own record
                    // is Completed. Each job starts at that folder's own resume date and records
                    // the folder's ID and source name.
                    foreach (Folder FolderItem in GetFolderItemsForExecution(WorkLoadType))
                    {
                        WorkLoadJob = new WorkLoadJob
                        {
                            WorkLoadType = WorkLoadType,
                            ResourceJobID = this.ResourceJobID,
                            From = GetWorkLoadFromDate(From, WorkLoadType, FolderItem),
                            To = To,
                            ParentID = FolderItem.ID,
                            Name = FolderItem.SourceName,
                            Status = ExecutionStatus.Pending
                        };

                        WorkLoadJobList.Add(WorkLoadJob);
                    }
                    break;
            }
            // Nothing is inserted when no job was built, for example ByFolder with no eligible
            // folders.
            if (WorkLoadJobList.Count > 0)
            {
                ResourceContextRepo.WorkLoadJobRepo.Insert(WorkLoadType, WorkLoadJobList);
            }
            WorkLoadJobList.Clear();
        }

        /// <summary>
        /// Get Actual From Date, from where to start Resource Module Execution
        /// </summary>
        /// <param name="DefaultFromDate">Project's From Date</param>
        /// <param name="WorkLoadType">Current WorkLoad Type</param>
        /// <param name="FolderRecord"></param>
        /// <returns>Actual Current From Date</returns>
        public DateTime GetWorkLoadFromDate(DateTime DefaultFromDate, WorkLoadType WorkLoadType, Folder FolderRecord)
        {
            // Starts as the caller's default and is replaced only when one of the rules below
            // applies. Any exception is logged and the value reached so far is returned.
            DateTime FromDate = DefaultFromDate;
            ProcessedItem ProcessedItem = null,
                ProcessedItemNp = null,
                ProcessedItemBack = null;
            WorkLoadOption WorkLoadOption;
            try
            {
                WorkLoadOption = HandlerHelper.GetProjectModuleWorkLoadOptions(WorkLoadType, Project);
                // Order of precedence: a strict date filter wins, then IgnoreStartDateOffSet
                // (filter start or project start), then resuming from recorded progress.
                if (WorkLoadOption.ApplyDateFilter && WorkLoadOption.UseDateFilterStrictly)
                {
                    return WorkLoadOption.StartDate;
                }
                if (IgnoreStartDateOffSet)
                {
                    if (WorkLoadOption.ApplyDateFilter)
                    {
                        return WorkLoadOption.StartDate;
                    }
                    else
                    {
                        return Project.From;
                    }
                }
                // For Calendar, only folder-scoped calls resume. The start is the latest
                // ProcessStartedOn among that folder's jobs with status Completed or higher;
                // without a folder the default is kept.
                if (WorkLoadType == WorkLoadType.Calendar)
                {
                    if (FolderRecord != null)
                    {
                        var ProcessItem = ResourceContextRepo.WorkLoadJobRepo.Search(WorkLoadType, CJD => CJD.Status >= ExecutionStatus.Completed && CJD.ExcludeFromJob == false && CJD.ParentID == FolderRecord.ID).ToList();
                        if (ProcessItem != null && ProcessItem.Count > 0)
                        {
                            FromDate = ProcessItem.Max(e => e.ProcessStartedOn);
                        }
                    }
                }
                else
                {
                    if (ProcessedItemNp == null)
                    {
                        if (FolderRecord == null)
                        {
                            // For other types the resume point is the ItemDateTime of the newest
                            // completed processed item, either across the type or within the
                            // folder matched by SourceParentID. With none found, the default
                            // stays.
                            ProcessedItem = ResourceContextRepo.ProcessedItemRepo.Search(WorkLoadType, PItem => PItem.Status == ExecutionStatus.Completed).OrderByDescending(PItem => PItem.ItemDateTime).FirstOrDefault();
                        }
                        else
                        {
                            ProcessedItem = ResourceContextRepo.ProcessedItemRepo.Search(WorkLoadType, PItem => PItem.Status == ExecutionStatus.Completed && PItem.SourceParentID == FolderRecord.SourceID).OrderByDescending(PItem => PItem.ItemDateTime).FirstOrDefault();
                        }
                        ProcessedItemBack = ProcessedItem;
                    }
                    if (ProcessedItemBack != null)
                    {
                        FromDate = ProcessedItemBack.ItemDateTime;
                    }
                }
            }
            catch (Exception ex)
            {
                LogError(new PrinoVex.Web.Common.LogInformation { FunctionName = "ResourceContext -> GetWorkLoadFromDate", Message = "Error Processing GetWorkLoadFromDate" }, ex, null);
            }
            return FromDate;
        }

        public WorkLoadJob CreateWorkLoadJobForFailedItemProcessing(WorkLoadType WorkLoadType)
        {
            // The retry job covers project start to now and is excluded from the job searches in
            // GetWorkLoadJobs. It is still added to the cached list, so the summary rollup
            // includes its counts.
            WorkLoadJob WorkLoadJob = new WorkLoadJob
            {
                WorkLoadType = WorkLoadType,
                ResourceJobID = this.ResourceJobID,
                From = Project.From,
                To = DateTime.Now,
                Status = ExecutionStatus.Pending,
                ExcludeFromJob = true,
                Name = "Retry Failed Items - " + WorkLoadType.ToString()
            };
            ResourceContextRepo.WorkLoadJobRepo.Insert(WorkLoadType, WorkLoadJob);
            if (!WorkLoadJobTypeList.ContainsKey(WorkLoadType))
            {
                // The cache entry is created here when GetWorkLoadJobs has not yet run for this
                // type.
                WorkLoadJobTypeList.Add(WorkLoadType, new List<WorkLoadJob>());
            }
            WorkLoadJobTypeList[WorkLoadType].Add(WorkLoadJob);
            return WorkLoadJob;
        }

        /// <summary>
        /// Uses the same range and exclusion as the retry job, but the job is not added to the
        /// cache, so its counts stay out of the rollup.
        /// </summary>
        public WorkLoadJob CreateWorkLoadJobForFolderProcessing(WorkLoadType WorkLoadType)
        {
            WorkLoadJob WorkLoadJob = new WorkLoadJob
            {
                WorkLoadType = WorkLoadType,
                ResourceJobID = this.ResourceJobID,
                From = Project.From,
                To = DateTime.Now,
                Status = ExecutionStatus.Pending,
                ExcludeFromJob = true,
                Name = "Process Folder - " + WorkLoadType.ToString()
            };
            ResourceContextRepo.WorkLoadJobRepo.Insert(WorkLoadType, WorkLoadJob);
            return WorkLoadJob;
        }

        /// <summary>
        /// Update WorkLoadJob to Database
        /// </summary>
        /// <param name="WorkLoadJob">Item to Update</param>
        public void UpdateWorkLoadJob(WorkLoadJob WorkLoadJob)
        {
            // Written immediately under the job's own type, unlike the queued updates, which use
            // CurrentActiveWorkLoad.
            ResourceContextRepo.WorkLoadJobRepo.Update(WorkLoadJob.WorkLoadType, WorkLoadJob);
        }

        /// <summary>
        /// Get the ItemCount and Update the Workload with processed Count.
        /// </summary>
        /// <param name="WorkLoadJob">WorkLoad</param>
        /// <param name="LastItemTimestamp">Create-Date or LastOpenedOn of the item.</param>
        /// <param name="ItemSize">Size of the item in bytes.</param>
        private void UpdateWorkLoadJobProcessCount(WorkLoadJob WorkLoadJob, DateTime LastItemTimestamp, long ItemSize)
        {
            // The job object is locked because several item threads can update the same job's
            // counters. The same job may be queued more than once; the batch update writes its
            // current values.
            lock (WorkLoadJob)
            {
                WorkLoadJob.ProcessedCount++;
                WorkLoadJob.TotalItemsProcessedSize += ItemSize;
                WorkLoadJob.ProcessLastOn = DateTime.Now;
            }
            lock (ToUpdateWorkLoadDetails)
            {
                ToUpdateWorkLoadDetails.Add(WorkLoadJob);
            }
        }

        /// <summary>
        /// Update To Database Synchoronously
        /// </summary>
        public void UpdateResourceJobSummary()
        {
            // The public form always forces the summary save, regardless of
            // ModuleSettings.UpdatedJobAfter.
            UpdateResourceJobSummary(true);
        }

        /// <summary>
        /// Update to Database Synchoronously
        /// </summary>
        /// <param name="EnsureSave">Should Save regardless of Time Interval</param>
        private void UpdateResourceJobSummary(bool EnsureSave)
        {
            try
            {
                #region Process WorkLoadJob

                // Each queue is written in one batch under its lock and cleared in finally, so a
                // failed write is logged and its entries are dropped, not retried. All queued jobs
                // are written under CurrentActiveWorkLoad.
                lock (ToUpdateWorkLoadDetails)
                {
                    if (ToUpdateWorkLoadDetails.Count > 0)
                    {
                        try
                        {
                            ResourceContextRepo.WorkLoadJobRepo.Update(CurrentActiveWorkLoad, ToUpdateWorkLoadDetails);
                        }
                        catch (Exception ex)
                        {
                            LogError(new LogInformation { FunctionName = "ResourceContext -> UpdateJobWithSummary", Message = "Error Processing UpdateJobWithSummary, Update WorkLoadDetails list" }, ex, null);
                        }
                        finally
                        {
                            ToUpdateWorkLoadDetails.Clear();
                        }
                    }
                }

                #endregion Process WorkLoadJob

                #region Process ProcessedItem

                // Holds ProcessedItemUpdateLock, the same lock used by MarkProcessedItemSuccess
                // and the direct update methods, so no items are added while the batch is written
                // and cleared.
                lock (ProcessedItemUpdateLock)
                {
                    if (ProcessedItemList.Count > 0)
                    {
                        try
                        {
                            ResourceContextRepo.ProcessedItemRepo.Update(CurrentActiveWorkLoad, ProcessedItemList);
                        }
                        catch (Exception ex)
                        {
                            LogError(new LogInformation { FunctionName = "ResourceContext -> UpdateJobWithSummary", Message = "Error Processing UpdateJobWithSummary, Update ProcessedItem list" }, ex, null);
                        }
                        finally
                        {
                            ProcessedItemList.Clear();
                        }
                    }
                }

                #endregion Process ProcessedItem

                #region Process Thread

                // Threads are inserted, not updated. GetEmailThread reads this queue under the
                // same lock, so a thread stays findable until the insert has run.
                lock (ToAddThreadDetails)
                {
                    if (ToAddThreadDetails.Count > 0)
                    {
                        try
                        {
                            ResourceContextRepo.EmailThreadRepo.Insert(ToAddThreadDetails);
                        }
                        catch (Exception ex)
                        {
                            LogError(new LogInformation { FunctionName = "ResourceContext -> UpdateJobWithSummary", Message = "Error Processing UpdateJobWithSummary, Update ThreadDetails list" }, ex, null);
                        }
                        finally
                        {
                            ToAddThreadDetails.Clear();
                        }
                    }
                }

                #endregion Process Thread

                #region ResourceJob. Summary Update

                lock (ResourceJobSummaryUpdateLock)
                {
                    // Saves when more than ModuleSettings.UpdatedJobAfter seconds have passed
                    // since the last save, or when forced. Example: with UpdatedJobAfter 60, a
                    // call 45 seconds after the last save skips this block unless EnsureSave is
                    // true.
                    if (Math.Abs((LastDataBaseUpdated - DateTime.Now).TotalSeconds) > ModuleSettings.UpdatedJobAfter || EnsureSave)
                    {
                        if (WorkLoadJobTypeList.ContainsKey(CurrentActiveWorkLoad))
                        {
                            // The summary object is taken from ResourceJob, and the rolled-up
                            // values are copied back into it.
                            WorkLoadSummary StoredWorkLoadSummary = HandlerHelper.GetResourceJobSummay<TResourceJob>(CurrentActiveWorkLoad, ResourceJob);
                            WorkLoadSummary WorkLoadSummary = StoredWorkLoadSummary;
                            // The rollup replaces its ref argument with a new summary, so the
                            // stored one is not changed by it directly; the fields are copied back
                            // below. An empty job list yields a fresh summary whose default values
                            // are copied over the stored ones.
                            WorkLoadSummaryRollUp(ref WorkLoadSummary, CurrentActiveWorkLoad, WorkLoadJobTypeList[CurrentActiveWorkLoad]);
                            if (StoredWorkLoadSummary != null && WorkLoadSummary != null && !ReferenceEquals(StoredWorkLoadSummary, WorkLoadSummary))
                            {
                                StoredWorkLoadSummary.WorkLoadType = WorkLoadSummary.WorkLoadType;
                                StoredWorkLoadSummary.From = WorkLoadSummary.From;
                                StoredWorkLoadSummary.To = WorkLoadSummary.To;
                                StoredWorkLoadSummary.ProcessStartedOn = WorkLoadSummary.ProcessStartedOn;
                                StoredWorkLoadSummary.ProcessCompletedOn = WorkLoadSummary.ProcessCompletedOn;
                                StoredWorkLoadSummary.ProcessedCount = WorkLoadSummary.ProcessedCount;
                                StoredWorkLoadSummary.TotalItemsProcessedSize = WorkLoadSummary.TotalItemsProcessedSize;
                            }
                        } // else the WorkLoadSummary is possible be another module

                        // The job record is written whether or not a rollup happened for the
                        // active type.
                        ResourceJobRepo.Update(ResourceJob);

                        //Update Resource Summary
                        UpdateResourceWorkLoadSummary(CurrentActiveWorkLoad);
                        // The timestamp moves only after both saves. The event below calls
                        // GetProgressEventName with no argument, so its name is always
                        // ResourceJob_StatusChanged.
                        LastDataBaseUpdated = DateTime.Now;

                        //Invoke - ResourceJob Summary Changed Event
                        RaiseProgressEvent(new ProgressEventData { EventName = GetProgressEventName(), Resource = this.Resource });
                    }
                }

                // Uploads when more than 30 plus a random 1 to 4 minutes have passed, so each
                // check uses a threshold of 31 to 34 minutes. EnsureSave does not affect this.
                if ((Math.Abs((LastServerUpdated - DateTime.Now).TotalMinutes) > (30 + new Random().Next(1, 5))))
                {
                    UpdatedResourceSummeryToServer();
                    LastServerUpdated = DateTime.Now;
                }

                #endregion ResourceJob. Summary Update
            }
            catch (Exception ex)
            {
                LogError(new LogInformation { FunctionName = "ResourceContext -> UpdateJobWithSummary", Message = "Error Processing UpdateJobWithSummary" }, ex, null);
            }
        }

        public void UpdatedResourceSummeryToServer()
        {
            try
            {
                // ActivationID must parse as a long; a non-numeric or null value throws, and the
                // general catch logs it.
                long activationID = long.Parse(Resource.ActivationID);
                string LicenseActivationUrl = $"{LicenseHelperObj.CrmBaseUrl}licenseactivation/{activationID}/migrationsummary";
                using (var wb = new WebClient())
                {
                    var ResourceSummary = Resource.Summary.Email;
                    var ContactSummary = Resource.Summary.Contact;
                    var DriveFileSummary = Resource.Summary.Document;
                    var CalendarSummary = Resource.Summary.Calendar;
                    var ResourceActivationStatus = Resource.OverallStatus.ToString();
                    var CalendarStatus = Resource.Summary.Calendar?.Status.ToString();
                    var DriveFileStatus = Resource.Summary.Document?.Status.ToString();
                    var ResourceSummaryStatus = Resource.Summary.Email?.Status.ToString();
                    var ContactSummaryStatus = Resource.Summary.Contact?.Status.ToString();
                    // The timestamp is the current time in UTC, formatted as ISO 8601 with
                    // milliseconds and a trailing Z.
                    var _requestJsonStr = JsonConvert.SerializeObject(new
                    {
                        ResourceSummary = ResourceSummary,
                        ContactSummary = ContactSummary,
                        DriveFileSummary = DriveFileSummary,
                        CalendarSummary = CalendarSummary,
                        ResourceActivationStatus = ResourceActivationStatus,
                        CalendarStatus = CalendarStatus,
                        DriveFileStatus = DriveFileStatus,
                        ResourceSummaryStatus = ResourceSummaryStatus,
                        ContactSummaryStatus = ContactSummaryStatus,
                        DateTimeNow = DateTime.Now.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'")
                    });
                    wb.Headers[HttpRequestHeader.ContentType] = "application/json";
                    wb.Headers[HttpRequestHeader.Authorization] = "Bearer " + LicenseHelperObj.BearerToken;
                    wb.Headers[HttpRequestHeader.UserAgent] = LicenseHelperObj.UserAgent;
                    // Sent as an HTTP PUT with a JSON body; the response body is not read on
                    // success.
                    wb.UploadString(LicenseActivationUrl, "PUT", _requestJsonStr);
                }
            }
            catch (WebException wex)
            {
                // For HTTP errors, the server's response body is read and appended to the logged
                // message; without a response only the exception message is logged. No exception
                // leaves this method.
                if (wex.Response != null)
                {
                    using (var errorResponse = (HttpWebResponse)wex.Response)
                    {
                        using (var reader = new System.IO.StreamReader(errorResponse.GetResponseStream()))
                        {
                            LogError(new LogInformation { ItemID = null, WorkLoadType = this.ResourceName, Message = "UpdatedSummery " + wex.Message + "; " + reader.ReadToEnd(), ResourceID = Resource.SourceEmailID }, null, null);
                        }
                    }
                }
                else
                {
                    LogError(new LogInformation { ItemID = null, WorkLoadType = this.ResourceName, Message = "UpdatedSummery : " + wex.Message, ResourceID = Resource.SourceEmailID }, null, null);
                }
            }
            catch (Exception ex)
            {
                LogError(new LogInformation { ItemID = null, WorkLoadType = this.ResourceName, Message = "UpdatedSummery : " + ex.Message, ResourceID = Resource.SourceEmailID }, null, null);
            }
        }

        /// <summary>
        /// Asynchornous Update of DB TO Reduce Task Hangs
        /// </summary>
        public void UpdateResourceJobSummaryAsync()
        {
            try
            {
                // Only one background flush runs at a time. A call while one is running starts
                // nothing, and anything queued meanwhile waits for the next call or a forced save.
                if (ResourceJobSummaryUpdateTask == null || ResourceJobSummaryUpdateTask.IsCompleted)
                {
                    // The task runs ResourceJobSummaryUpdateAsync, which flushes without forcing
                    // the summary save.
                    ResourceJobSummaryUpdateTask = new Task(ResourceJobSummaryUpdateAsync);
                    ResourceJobSummaryUpdateTask.Start();
                }
            }
            catch (Exception ex)
            {
                LogError(new LogInformation { FunctionName = "ResourceContext -> UpdateJobWithSummaryAsync", Message = "Error Processing UpdateJobWithSummaryAsync" }, ex, null);
            }
        }

        /// <summary>
        /// Calculate Summary for WorkLoad Type
        /// </summary>
        /// <param name="WorkLoadSummary">Summary</param>
        /// <param name="WorkLoadType">WorkLoad Type</param>
        /// <param name="ToRollupWorkLoadJobTypeList">WorkLoad Job List to Calculate from</param>
        private void WorkLoadSummaryRollUp(ref WorkLoadSummary WorkLoadSummary, WorkLoadType WorkLoadType, List<WorkLoadJob> ToRollupWorkLoadJobTypeList)
        {
            try
            {
                // The ref target is replaced with a new summary before anything else, so the
                // caller's original object is never modified here.
                WorkLoadSummary = new WorkLoadSummary();
                if (ToRollupWorkLoadJobTypeList.Count() == 0)
                {
                    return;
                }

                WorkLoadSummary.WorkLoadType = WorkLoadType;
                // Jobs whose From is DateTime.MinValue are left out of the earliest-From
                // calculation; if none remain, From stays MinValue. Example: From values MinValue,
                // day 10 and day 3 give day 3.
                var V = ToRollupWorkLoadJobTypeList.Where(C => C.From.Ticks > DateTime.MinValue.Ticks).ToList();
                WorkLoadSummary.From = V.Count > 0 ? new DateTime(V.Min(C => C.From.Ticks)) : DateTime.MinValue;
                // ProcessCompletedOn and To take the maximum over all jobs, while ProcessedCount
                // and TotalItemsProcessedSize are sums, so a job with no progress adds zero.
                WorkLoadSummary.ProcessCompletedOn = new DateTime(ToRollupWorkLoadJobTypeList.Max(C => C.ProcessCompletedOn.Ticks));
                WorkLoadSummary.ProcessedCount = ToRollupWorkLoadJobTypeList.Sum(C => C.ProcessedCount);
                // Unstarted jobs, whose ProcessStartedOn is MinValue, are skipped the same way
                // when finding the earliest start.
                var P = ToRollupWorkLoadJobTypeList.Where(C => C.ProcessStartedOn.Ticks > DateTime.MinValue.Ticks).ToList();
                WorkLoadSummary.ProcessStartedOn = P.Count > 0 ? new DateTime(P.Min(C => C.ProcessStartedOn.Ticks)) : DateTime.MinValue;
                WorkLoadSummary.TotalItemsProcessedSize = ToRollupWorkLoadJobTypeList.Sum(C => C.TotalItemsProcessedSize);
                WorkLoadSummary.To = new DateTime(ToRollupWorkLoadJobTypeList.Max(C => C.To.Ticks));
            }
            catch (Exception ex)
            {
                LogError(new LogInformation { FunctionName = "ResourceContext -> WorkLoadSummaryRollUp", Message = "Error Processing WorkLoadSummaryRollUp" }, ex, null);
            }
        }

        public void UpdateResourceJob()
        {
            // Locks the job object itself, so any caller that also locks ResourceJob is serialized
            // with this save.
            lock (this.ResourceJob)
            {
                ResourceJobRepo.Update(ResourceJob);
            }
        }

        public void UpdateResource()
        {
            // Locks the Resource object itself, shared with any other code that locks the same
            // instance.
            lock (this.Resource)
            {
                ResourceRepo.Update(Resource);
            }
        }

        /// <summary>
        /// Calculate WorkLoad Summary for given WorkLoad type, Sync and update it to Database
        /// </summary>
        /// <param name="WorkLoadType">WorkLoad Type to Update Summary</param>
        public void UpdateResourceWorkLoadSummary(WorkLoadType WorkLoadType)
        {
            try
            {
                // Held across the read, the recalculation and the save, so two threads cannot
                // interleave summary updates for the resource.
                lock (ResourceSummaryUpdateLock)
                {
                    WorkLoadSummary WorkLoadSummary = HandlerHelper.GetResourceSummay<TResource>(WorkLoadType, Resource);
                    UpdateResourceWorkLoadTypeSummary(ref WorkLoadSummary, WorkLoadType);
                    UpdateResource();
                }
            }
            catch (Exception ex)
            {
                LogError(new LogInformation { FunctionName = "ResourceContext -> UpdateResourceWorkLoadSummary", Message = "Error Processing UpdateResourceWorkLoadSummary" }, ex, null);
            }
        }

        /// <summary>
        /// Logic to calculate for given Type
        /// </summary>
        /// <param name="WorkLoadSummary"></param>
        /// <param name="WorkLoadType"></param>
        private void UpdateResourceWorkLoadTypeSummary(ref WorkLoadSummary WorkLoadSummary, WorkLoadType WorkLoadType)
        {
            // A missing summary is replaced by a new object that exists only for this call.
            if (WorkLoadSummary == null)
            {
                WorkLoadSummary = new WorkLoadSummary();
            }
            // All counts come from the processed-item table for the type, not from the cached
            // jobs, so they cover every job of the resource. When the table is empty the summary
            // is left unchanged.
            var RsrcItemCount = ResourceContextRepo.ProcessedItemRepo.GetCount(WorkLoadType);
            if (RsrcItemCount > 0)
            {
                WorkLoadSummary.WorkLoadType = WorkLoadType;
                // ReadCount counts items of any status, so it can exceed FailedCount plus
                // ProcessedCount while items are still Pending.
                WorkLoadSummary.ReadCount = RsrcItemCount;
                WorkLoadSummary.FailedCount = ResourceContextRepo.ProcessedItemRepo.GetCount(WorkLoadType, PItem => PItem.Status == ExecutionStatus.Error);
                WorkLoadSummary.ProcessedCount = ResourceContextRepo.ProcessedItemRepo.GetCount(WorkLoadType, PItem => PItem.Status == ExecutionStatus.Completed);
                WorkLoadSummary.TotalItemsProcessedSize = ResourceContextRepo.ProcessedItemRepo.Search(WorkLoadType, PItem => PItem.Status == ExecutionStatus.Completed).Sum(PItem => PItem.Size);
                // From and To span the ItemDateTime of all items, and ProcessStartedOn and
                // ProcessCompletedOn span their CompletedOn times; each runs a separate GetAll
                // query.
                WorkLoadSummary.From = new DateTime(ResourceContextRepo.ProcessedItemRepo.GetAll(WorkLoadType).Min(PItem => PItem.ItemDateTime).Ticks);
                WorkLoadSummary.To = new DateTime(ResourceContextRepo.ProcessedItemRepo.GetAll(WorkLoadType).Max(PItem => PItem.ItemDateTime).Ticks);
                WorkLoadSummary.ProcessStartedOn = new DateTime(ResourceContextRepo.ProcessedItemRepo.GetAll(WorkLoadType).Min(PItem => PItem.CompletedOn).Ticks);
                WorkLoadSummary.ProcessCompletedOn = new DateTime(ResourceContextRepo.ProcessedItemRepo.GetAll(WorkLoadType).Max(PItem => PItem.CompletedOn).Ticks);
            }
        }

        /// <summary>
        /// Update Status based on it IsReadError and if there is a DestinationItem. and add to ProcessItemist
        /// </summary>
        /// <param name="ItemContextObj">Object Contains SourceItem, DestinationItem, WorkLoadJob, Current ProcessedItem</param>
        /// <param name="IsReadError">Is Error while ReadingItem</param>
        /// <param name="Error">Error while Processing Item</param>
        public void UpdateWorkLoadItemState(ItemContext ItemContextObj, bool IsReadError, Error Error = null)
        {
            // These fields are set on the record even when the branches below decide not to queue
            // it.
            ItemContextObj.ProcessedItemRecord.IsReadError = IsReadError;
            ItemContextObj.ProcessedItemRecord.Error = Error;
            ItemContextObj.ProcessedItemRecord.CompletedOn = DateTime.Now;
            // A read error is queued as Error only when an Error is given or no source item was
            // read; otherwise the record is not queued here.
            if (IsReadError)
            {
                if (Error != null || ItemContextObj.SourceItem == null)
                {
                    MarkProcessedItemSuccess(ItemContextObj, ExecutionStatus.Error);
                }
            }
            else
            {
                // Success needs both no Error and a destination item; only then are the job's
                // processed count and size increased.
                if (Error == null && ItemContextObj.DestinationItem != null)
                {
                    MarkProcessedItemSuccess(ItemContextObj, ExecutionStatus.Completed);
                    UpdateWorkLoadJobProcessCount(ItemContextObj.WorkLoadJob, ItemContextObj.SourceItem.ItemDateTime, ItemContextObj.SourceItem.SizeEstimate);
                }
                else
                {
                    MarkProcessedItemSuccess(ItemContextObj, ExecutionStatus.Error);
                }
            }
            // Every call starts a background flush if none is running, so updates reach the
            // database without one write per item.
            UpdateResourceJobSummaryAsync();
        }

        /// <summary>
        /// Returns Error and Pending items ordered by WorkLoadJobID, for this resource job only or,
        /// with AllResourceJob true, for every job of the resource.
        /// </summary>
        public List<ProcessedItem> GetItemsRetry(WorkLoadType WorkLoadType, bool AllResourceJob = false)
        {
            List<ProcessedItem> ProcessedItems = null;
            if (AllResourceJob)
            {
                ProcessedItems = ResourceContextRepo.ProcessedItemRepo.Search(WorkLoadType, f => f.Status == ExecutionStatus.Error || f.Status == ExecutionStatus.Pending).OrderBy(f => f.WorkLoadJobID).ToList();
            }
            else
            {
                ProcessedItems = ResourceContextRepo.ProcessedItemRepo.Search(WorkLoadType, f => (f.Status == ExecutionStatus.Error || f.Status == ExecutionStatus.Pending) && f.ResourceJobID == this.ResourceJobID).OrderBy(f => f.WorkLoadJobID).ToList();
            }
            return ProcessedItems;
        }

        /// <summary>
        /// Update the Item Status to Success and Add to List of ItemsToBeupdated
        /// </summary>
        /// <param name="ItemContextObj">Object contanis Source/Dest ProviderItem, WorkLoadJob</param>
        private void MarkProcessedItemSuccess(ItemContext ItemContextObj, ExecutionStatus ExecutionStatus)
        {
            try
            {
                // The caller passes Completed or Error, and the same fields are filled either way.
                ItemContextObj.ProcessedItemRecord.Status = ExecutionStatus;
                ItemContextObj.ProcessedItemRecord.CompletedOn = DateTime.Now;
                ItemContextObj.ProcessedItemRecord.DestinationID = ItemContextObj.DestinationItem?.ItemID;
                ItemContextObj.ProcessedItemRecord.DestinationParentID = ItemContextObj.DestinationItem?.ParentItemID;
                // DestinationName is stored only when it differs from SourceName; equal names,
                // compared case-sensitively, leave it null. Example: source a.txt with destination
                // b.txt stores b.txt.
                ItemContextObj.ProcessedItemRecord.DestinationName = ItemContextObj.ProcessedItemRecord.SourceName == ItemContextObj.DestinationItem?.ItemName ? null : ItemContextObj.DestinationItem?.ItemName;
                try
                {
                    // Without a source item, ItemDateTime keeps its earlier value and Size becomes
                    // 0. A failure here is logged and the record is still queued.
                    ItemContextObj.ProcessedItemRecord.ItemDateTime = ItemContextObj?.SourceItem != null ? ItemContextObj.SourceItem.ItemDateTime : ItemContextObj.ProcessedItemRecord.ItemDateTime;
                    ItemContextObj.ProcessedItemRecord.Size = ItemContextObj?.SourceItem != null ? ItemContextObj.SourceItem.SizeEstimate : 0;
                }
                catch (Exception ex)
                {

                    LogError(new LogInformation { FunctionName = "ResourceContext -> MarkProcessedItemSuccess", Message = "Error Processing MarkProcessedItemSuccess - Mk1" }, ex, null);
                }
                // Queued for the next batched write in UpdateResourceJobSummary.
                lock (ProcessedItemUpdateLock)
                {
                    ProcessedItemList.Add(ItemContextObj.ProcessedItemRecord);
                }
            }
            catch (Exception ex)
            {
                LogError(new LogInformation { FunctionName = "ResourceContext -> MarkProcessedItemSuccess", Message = "Error Processing MarkProcessedItemSuccess - Mk2" }, ex, null);
            }
        }

        public void AddUpdateProcessedItem(List<ProcessedItem> ProcessedItems)
        {
            // Written immediately, but under the queue's lock so it does not interleave with a
            // batched flush; the type used is CurrentActiveWorkLoad.
            lock (ProcessedItemUpdateLock)
            {
                ResourceContextRepo.ProcessedItemRepo.Update(CurrentActiveWorkLoad, ProcessedItems);
            }
        }

        public void UpdateProcessedItem(ProcessedItem ProcessedItem)
        {
            lock (ProcessedItemUpdateLock)
            {
                ResourceContextRepo.ProcessedItemRepo.Update(CurrentActiveWorkLoad, ProcessedItem);
            }
        }

        public ProcessedItem GetProcessedItem(string ItemID, WorkLoadType WorkLoadType)
        {
            // For file-system sources, the lookup matches any record whose SourceID contains the
            // second slash-separated part of ItemID; ItemID x/y/z searches for y. ItemID must
            // contain a slash or the index throws.
            if (Project.SourceType == ProviderType.FileSystem)
            {
                return ResourceContextRepo.ProcessedItemRepo.Get(WorkLoadType, s => s.SourceID.Contains(ItemID.Split('/')[1]));
            }
            return ResourceContextRepo.ProcessedItemRepo.Get(WorkLoadType, s => s.SourceID == ItemID);
        }

        public bool IsAllResourceJobItemCompleted(WorkLoadType WorkLoadType)
        {
            // True when no item of this job has any status other than Completed, Pending and Error
            // included; a job with no items counts as complete.
            return !ResourceContextRepo.ProcessedItemRepo.GetExists(WorkLoadType, PItem => PItem.Status != ExecutionStatus.Completed && PItem.ResourceJobID == ResourceJob.ID);
        }

        public bool IsAllResourceJobItemCompleted(string[] WorkLoadOrder)
        {
            // The flag becomes true once an applicable type has a marked, unfinished item of this
            // job; the loop stops there and the method returns false. Types neither marked in the
            // project nor set as default are skipped.
            bool IsNoItemRemainingToProcess = false;
            foreach (string WorkLoad in WorkLoadOrder)
            {
                WorkLoadType WorkLoadType = HandlerHelper.GetWorkLoadType(WorkLoad);
                var ModuleWorkLoadOption = HandlerHelper.GetModuleWorkLoadOptions(WorkLoadType, this.ModuleSettings);
                var WorkLoadOption = HandlerHelper.GetProjectModuleWorkLoadOptions(WorkLoadType, Project);
                if ((WorkLoadOption != null && WorkLoadOption.MarkedForExecution) || ModuleWorkLoadOption.IsDefaultWorkLoad)
                {
                    if (ModuleWorkLoadOption.IsApplicable)
                    {
                        IsNoItemRemainingToProcess = ResourceContextRepo.ProcessedItemRepo.GetExists(WorkLoadType, PItem => PItem.IsMakedForExecution && PItem.Status != ExecutionStatus.Completed && PItem.ResourceJobID == this.ResourceJob.ID);
                    }
                }
                if (IsNoItemRemainingToProcess)
                {
                    break;
                }
            }
            return !IsNoItemRemainingToProcess;
        }

        public bool IsAllItemCompleted(string[] WorkLoadOrder)
        {
            // Same check as the previous overload, but across all resource jobs of the resource.
            bool IsNoItemRemainingToProcess = false;
            foreach (string WorkLoad in WorkLoadOrder)
            {
                WorkLoadType WorkLoadType = HandlerHelper.GetWorkLoadType(WorkLoad);
                var ModuleWorkLoadOption = HandlerHelper.GetModuleWorkLoadOptions(WorkLoadType, this.ModuleSettings);
                var WorkLoadOption = HandlerHelper.GetProjectModuleWorkLoadOptions(WorkLoadType, Project);
                if ((WorkLoadOption != null && WorkLoadOption.MarkedForExecution) || ModuleWorkLoadOption.IsDefaultWorkLoad)
                {
                    if (ModuleWorkLoadOption.IsApplicable)
                    {
                        IsNoItemRemainingToProcess = ResourceContextRepo.ProcessedItemRepo.GetExists(WorkLoadType, PItem => PItem.IsMakedForExecution && PItem.Status != ExecutionStatus.Completed);
                    }
                }
                if (IsNoItemRemainingToProcess)
                {
                    break;
                }
            }
            return !IsNoItemRemainingToProcess;
        }

        public bool IsAllItemCompleted(WorkLoadType WorkLoadType)
        {
            var ModuleWorkLoadOption = HandlerHelper.GetModuleWorkLoadOptions(WorkLoadType, this.ModuleSettings);
            // Nested resources count only items marked for execution; otherwise any non-Completed
            // item of the type makes the result false.
            if (ModuleWorkLoadOption.IsNestedResource)
            {
                return !ResourceContextRepo.ProcessedItemRepo.GetExists(WorkLoadType, PItem => PItem.IsMakedForExecution && PItem.Status != ExecutionStatus.Completed);
            }
            else
            {
                return !ResourceContextRepo.ProcessedItemRepo.GetExists(WorkLoadType, PItem => PItem.Status != ExecutionStatus.Completed);
            }
        }

        /// <summary>
        /// Ensure Name is Unique among the Items of the same Destination Parent, adding a Counter to the Name when needed
        /// </summary>
        /// <param name="SourceProviderItem"></param>
        /// <param name="ConvertdProviderItem"></param>
        public void EnsureUniqueName(ProviderItem SourceProviderItem, ProviderItem ConvertdProviderItem)
        {
            // Caps the search for a free name at 500 candidates; if all are taken, the last
            // candidate is used.
            int MaxSupportedFaultCount = 500;
            // Compares against every processed item under the same destination parent, using each
            // item's destination name, case-insensitively.
            var ProcessItem = ResourceContextRepo.ProcessedItemRepo.Search(this.CurrentActiveWorkLoad, lbl => lbl.DestinationParentID == ConvertdProviderItem.ParentItemID).ToList();
            // The counter starts at the number of existing clashes and goes up by one for each
            // taken candidate. Example: two items already named Report under the parent start the
            // counter at 2; if that candidate is also taken, counter 3 is tried.
            int DuplicateCount = ProcessItem.Where(lbl => HandlerHelper.GetItemDestinationName(lbl).ToLower() == ConvertdProviderItem.ItemName.ToLower()).Count();
            if (DuplicateCount > 0)
            {
                string NextName = null;
                int ChildrenNameCount = 0;
                do
                {
                    NextName = Helper.PrepareFileFolderNameWithCounter(ConvertdProviderItem.ItemName, DuplicateCount);
                    ChildrenNameCount = ProcessItem.Where(lbl => HandlerHelper.GetItemDestinationName(lbl).ToLower() == NextName.ToLower()).Count();
                    if (ChildrenNameCount > 0)
                    {
                        DuplicateCount++;
                    }
                    MaxSupportedFaultCount--;
                }
                while (ChildrenNameCount != 0 && MaxSupportedFaultCount > 0);
                // The item is renamed in place only when its original name clashed.
                ConvertdProviderItem.ItemName = NextName;
            }
        }

        /// <summary>
        /// Update Resource And ResourceJob Workload Status - while Starting or Stopping Execution
        /// </summary>
        /// <param name="MarkInProgress">Use this one to Notifiy,Change State to InProgress, Before Execution and State to To JobQueued, Paused, Error after Execution</param>
        /// <param name="WorkLoadType">Type of Current Process Workload Type</param>
        public void UpdateResourceAndResourceJobWorkLoadStatus(bool MarkInProgress, WorkLoadType WorkLoadType)
        {
            // Also sets the active type, so later queued writes use it.
            CurrentActiveWorkLoad = WorkLoadType;
            var ResourceWorkLoadSummary = HandlerHelper.GetResourceSummay<TResource>(WorkLoadType, Resource);
            var ResourceJobWorkLoadSummary = HandlerHelper.GetResourceJobSummay<TResourceJob>(WorkLoadType, ResourceJob);
            // Starting marks both summaries Inprogress. Stopping sets Completed or Pending from
            // the completion checks: the resource is checked across all jobs, the job only for its
            // own items.
            ResourceWorkLoadSummary.Status = MarkInProgress ? ExecutionStatus.Inprogress : (IsAllItemCompleted(WorkLoadType) ? ExecutionStatus.Completed : ExecutionStatus.Pending);
            ResourceJobWorkLoadSummary.Status = MarkInProgress ? ExecutionStatus.Inprogress : (IsAllResourceJobItemCompleted(WorkLoadType) ? ExecutionStatus.Completed : ExecutionStatus.Pending);
            UpdateResource();
            UpdateResourceJob();
        }

        public List<Folder> GetFolderItems(WorkLoadType WorkLoadType)
        {
            // Returns every folder of the type, regardless of mark or status.
            return ResourceContextRepo.FolderRepo.GetAll(WorkLoadType).ToList();
        }

        public List<Folder> GetFolderItemsForExecution(WorkLoadType WorkLoadType)
        {
            // Only folders marked for execution whose own record is Completed are returned;
            // CreateWorkLoadJobListSplit builds its ByFolder jobs from this list.
            return ResourceContextRepo.FolderRepo.Search(WorkLoadType, folder => folder.IsMakedForExecution == true && folder.Status == ExecutionStatus.Completed).ToList();
        }

        public void AddUpdateFolderItem(Folder Folder)
        {
            // ID 0 means not yet stored, so it is inserted; other IDs are updated. Both use
            // CurrentActiveWorkLoad.
            if (Folder.ID == 0)
            {
                ResourceContextRepo.FolderRepo.Insert(CurrentActiveWorkLoad, Folder);
            }
            else
            {
                ResourceContextRepo.FolderRepo.Update(CurrentActiveWorkLoad, Folder);
            }
        }

        public DataProvider.Model.Resource.Thread GetEmailThread(string sourceThreadID)
        {
            DataProvider.Model.Resource.Thread EmailThread = null;
            // The pending queue is checked first, so a thread added but not yet inserted is still
            // found; otherwise the stored thread table is searched.
            lock (ToAddThreadDetails)
            {
                if (ToAddThreadDetails.Count > 0)
                {
                    EmailThread = ToAddThreadDetails.FirstOrDefault(t => t.SourceThreadID == sourceThreadID);
                }
            }
            if (EmailThread != null)
            {
                return EmailThread;
            }
            return ResourceContextRepo.EmailThreadRepo.Get(thread => thread.SourceThreadID == sourceThreadID);
        }

        public void AddEmailThreadItem(DataProvider.Model.Resource.Thread emailThread)
        {
            lock (ToAddThreadDetails)
            {
                // Queued for a batched insert; the flush call below may start writing it in the
                // background.
                ToAddThreadDetails.Add(emailThread);
            }
            UpdateResourceJobSummaryAsync();
        }

        /// <summary>
        /// Get Workload specific Event Name for multiple WorkLoadType, On Calendar Completion
        /// </summary>
        /// <param name="WorkLoadTypeObj">WorkLoad Type - Calendar or Email</param>
        /// <returns></returns>
        private static ProgressEventName GetProgressEventName(WorkLoadType? WorkLoadTypeObj = null)
        {
            // With no argument, as in the only call shown here, the general
            // ResourceJob_StatusChanged name is returned; unmatched types fall back to it as well.
            if (WorkLoadTypeObj != null)
            {
                switch (WorkLoadTypeObj.Value)
                {
                    case WorkLoadType.Email: return ProgressEventName.Emails_Migrated;
                    case WorkLoadType.Drive: return ProgressEventName.DriveFiles_Migrated;
                    case WorkLoadType.Contact: return ProgressEventName.Contacts_Migrated;
                    case WorkLoadType.Calendar: return ProgressEventName.Calendars_Migrated;
                    case WorkLoadType.Category: return ProgressEventName.Categories_Migrated;
                    case WorkLoadType.Task: return ProgressEventName.Tasks_Migrated;
                    case WorkLoadType.GroupMember: return ProgressEventName.GroupMembers_Migrated;
                    case WorkLoadType.TeamMember: return ProgressEventName.TeamMembers_Migrated;
                    case WorkLoadType.TeamChannel: return ProgressEventName.TeamChannels_Migrated;
                    case WorkLoadType.TeamChannelMessage: return ProgressEventName.TeamChannelMessage_Migrated;
                    case WorkLoadType.SiteDocumentLibrary: return ProgressEventName.SiteDocumentLibrary_Migrated;
                    case WorkLoadType.SiteGenericList: return ProgressEventName.SiteGenericList_Migrated;
                }
            }
            return ProgressEventName.ResourceJob_StatusChanged;
        }

        public void RaiseProgressEvent(ProgressEventData EventData)
        {
            // Handlers run synchronously on whichever thread saved the summary, including the
            // background flush task.
            OnProgressUpdate?.Invoke(EventData);
        }

        public void LogError(LogInformation LogInfo, Exception exception, ILog CommonLogger)
        {
            // The resource's SourceEmailID overwrites any ResourceID on the entry. The entry is
            // always written to this resource's logger, and also to CommonLogger when one is
            // given.
            LogInfo.ResourceID = Resource.SourceEmailID;
            LogInfo.WriteErrorLog(exception, this.Logger);
            if (CommonLogger != null)
            {
                LogInfo.WriteErrorLog(exception, CommonLogger);
            }
        }

        public void LogInfo(LogInformation LogInfo, ILog CommonLogger)
        {
            // Same routing as LogError, at info level.
            LogInfo.ResourceID = Resource.SourceEmailID;
            LogInfo.WriteInfoLog(this.Logger);
            if (CommonLogger != null)
            {
                LogInfo.WriteInfoLog(CommonLogger);
            }
        }

        public void LogWarningInfo(ProviderItem providerItem, string ItemID, string ContextMessage, ILog CommonLogger)
        {
            // Writes one warning per entry in the item's WarningErrors; nothing is written for a
            // null item or an empty list. The given ItemID is used, or the item's own ID when it
            // is null.
            if (providerItem?.WarningErrors?.Count > 0)
            {
                foreach (var item in providerItem.WarningErrors)
                {
                    LogInformation LogInfo = new LogInformation { ItemID = ItemID == null ? providerItem.ItemID : ItemID, Message = ContextMessage + " -> " + item.ErrorCode.ToString() };
                    LogInfo.ResourceID = Resource.SourceEmailID;
                    LogInfo.WriteWarningLog(item.ErrorException, this.Logger);
                    if (CommonLogger != null)
                    {
                        LogInfo.WriteWarningLog(item.ErrorException, CommonLogger);
                    }
                }
            }
        }
        /// <summary>
        /// Update the Resource and ResourceJob Summary Async
        /// </summary>
        private void ResourceJobSummaryUpdateAsync()
        {

            // Passes false, so the summary save follows the UpdatedJobAfter interval, while the
            // queued batches are still written on every run.
            UpdateResourceJobSummary(false);

        }
    }
}
