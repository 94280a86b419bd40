/*
 * Runs Quartz schedules as a hosted background service. At start-up it subscribes to schedule
 * events on a named event bus, starts the Quartz scheduler, then reads every workspace's enabled
 * schedules and registers each one. Schedule events later register or unschedule single schedules.
 * DispatchToScheduler picks a Quartz job type from the schedule's job type, and ScheduleJob
 * replaces any earlier registration with the same key. JobTriggerKeys is the in-memory map from
 * "workspace/scheduleId" to trigger key that StopSchedule reads. On stop, it cancels its token,
 * waits for the start-up work and unloads every loaded repository.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Quartz;
using Quartz.Spi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider;
using Helpers = PrinoVex.Web.ExecutionService.Helpers;
using PrinoVex.Web.ExecutionService.Scheduler.Jobs;

namespace PrinoVex.Web.ExecutionService.WorkerService
{
    public class TaskSchedulerEx : BackgroundService
    {
        #region Accessors

        private readonly ILogger<TaskScheduler> Logger;

        /// <summary>
        /// Injected through the constructor and never read in this class; only the HandlerCommand
        /// objects built in StandardJob travel to jobs, through JobDataMap.
        /// </summary>
        private HandlerCommandQueue<HandlerCommand> HandlerCommandQueue { get; }
        private IScheduler Scheduler { get; }

        #endregion

        private Task _ExecutingTask;
        //Token to send signal from StopAsync method to the ExecuteAsync method.
        private readonly CancellationTokenSource _StoppingCts = new CancellationTokenSource();
        /// <summary>
        /// Filled by ScheduleJob and read by StopSchedule. Keys come from ScheduleKey, such as
        /// "Main/5". Values are the Quartz trigger keys to unschedule.
        /// </summary>
        private readonly Dictionary<string, TriggerKey> JobTriggerKeys = new Dictionary<string, TriggerKey>();
        /// <summary>
        /// Named instance "ScheduleEventAggregator"; StartAsync subscribes On to its ScheduleEvent
        /// messages.
        /// </summary>
        private readonly IEventBus EventBus = Web.Common.EventBus.GetInstance("ScheduleEventAggregator");


        public TaskSchedulerEx(ILogger<TaskScheduler> logger, HandlerCommandQueue<HandlerCommand> handlerCommandQueue,
            IScheduler scheduler, IJobFactory SchedulerJobFactory)
        {
            Logger = logger;
            HandlerCommandQueue = handlerCommandQueue;
            Scheduler = scheduler;
            // Sets the job factory before StartAsync starts the scheduler, so Quartz builds
            // StartExecutionJob and the other job classes through the injected factory.
            this.Scheduler.JobFactory = SchedulerJobFactory;
        }

        /// <summary>
        /// Subscription and scheduler start come before ExecuteAsync, so schedules registered at
        /// start-up have a running scheduler and events are handled from the start.
        /// </summary>
        public override Task StartAsync(CancellationToken cancellationToken) {
            Logger.LogInformation("Service Started!");
            EventBus.Subscribe<ScheduleEvent>(On);
            Scheduler.Start();
            _ExecutingTask = ExecuteAsync(_StoppingCts.Token);
            // ExecuteAsync does all its work synchronously and returns a completed task. That task
            // is returned here, so the host sees the start-up outcome directly.
            return _ExecutingTask.IsCompleted ? _ExecutingTask : Task.CompletedTask;
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            OnStartSchedulers();
            return Task.CompletedTask;    
        }

        /// <summary>
        /// One repository is opened per workspace, named after it. A failure on one schedule, such
        /// as a missing Project or an unsupported interval type, is logged and the loop moves to
        /// the next schedule. Errors from GetWorkspaces or Search are not caught here.
        /// </summary>
        internal void OnStartSchedulers()
        {
            var allWs = Helpers.AppWorkspace.GetWorkspaces();
            foreach (var ws in allWs.WorkspaceList)
            {
                IRepository repo = new Repository(ws.Name);
                var schedulesToRun = repo.MasterRepo.ScheduleRepo.Search(x => x.IsEnabled, true);
                foreach (var schedule in schedulesToRun)
                {
                    try
                    {
                        Logger.LogInformation("Running schedule for project: " + ws.Name + " type:" + schedule.ScheduleType.ToString());
                        var project = repo.MasterRepo.ProjectRepo.GetByID(schedule.Project.ID);
                        DispatchToScheduler(schedule, project, ws);    
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError($"OnStartSchedulers : Error on schedule {schedule.ID} : {ex}");
                    }
                }
            }
        }

        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            // Initiate stop
            _StoppingCts.Cancel();

            if (_ExecutingTask != null)
            {
                // Signal cancellation to the executing method
                try
                {
                    _StoppingCts.Cancel();
                }
                finally
                {
                    // Wait until the task completes or the stop token triggers
                    await Task.WhenAny(_ExecutingTask, Task.Delay(Timeout.Infinite, cancellationToken));
                }
            }
            #region Cleaning up Repositories to avoid changing the date of LastAccessedOn
            var repos = PrinoVex.Web.DataProvider.Repository.GetAllLoadedRepositories();
            foreach (var rep in repos)
            {
                // Loaded repositories that are not IRepository are skipped, because only
                // IRepository exposes DomainName for removal.
                var remRep = rep as IRepository;
                if (remRep == null) continue;
                PrinoVex.Web.DataProvider.Repository.RemoveLoaded(remRep.DomainName);
            }
            #endregion
            Logger.LogInformation("Worker is stopping");
        }

        public override void Dispose() {
            _StoppingCts.Cancel();
            base.Dispose();
        }

        /// <summary>
        /// Handles ScheduleEvent messages from the bus. All exceptions are caught and logged, so a
        /// bad event never reaches the publisher. RunSchedule and RefreshWorkTask both (re)register
        /// the schedule; StopSchedule removes its trigger.
        /// </summary>
        private void On(EventMessage<ScheduleEvent> message)
        {
            try
            {
                IRepository repository = null;
                Schedule schedule = null;
                var oob = message.Payload;
                switch (oob.ScheduleEventId)
                {
                    case ScheduleEventId.RunSchedule:
                    case ScheduleEventId.RefreshWorkTask:
                        repository = new Repository(oob.RepositoryDomainName);
                        var project = repository.MasterRepo.ProjectRepo.GetByID(oob.ProjectID);
                        if (project == null)
                        {
                            Logger.LogError($"On : Project Null.. {oob.ProjectID}");
                            return;
                        }
                        schedule = repository.MasterRepo.ScheduleRepo.GetByID(oob.ScheduleID);
                        if (schedule == null)
                        {
                            Logger.LogError($"On : Schedule Null .. {oob.ProjectID}");
                            return;
                        }
                        // The workspace is matched by the repository domain name the event came
                        // from, the same name the repository was opened with.
                        var workspace = Helpers.AppWorkspace.GetWorkspaces().WorkspaceList.FirstOrDefault(x => x.Name == oob.RepositoryDomainName);
                        DispatchToScheduler(schedule, project, workspace);
                        break;
                    case ScheduleEventId.StopSchedule:
                        repository = new Repository(oob.RepositoryDomainName);
                        schedule = repository.MasterRepo.ScheduleRepo.GetByID(oob.ScheduleID);
                        if (schedule == null)
                        {
                            Logger.LogError($"On : Schedule Null .. {oob.ProjectID}");
                            return;
                        }
                        StopSchedule(schedule, oob.RepositoryDomainName);
                        break;
                    default:
                        Logger.LogError($"On : Schedule Event Id null  {oob.ScheduleEventId}");
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError($"On : Error on {ex}");
            }
        }

        /// <summary>
        /// Any job type other than the three handled here is only logged, and nothing is
        /// registered.
        /// </summary>
        public void DispatchToScheduler(Schedule Schedule, Project Project, Helpers.Workspace Workspace)
        {
            switch (Schedule.JobType)
            {
                case ScheduleJobType.ScheduleExecution:
                    StandardJob(Project, Schedule, Workspace);
                    break;
                case ScheduleJobType.CleanupTemporaryFiles:
                    RegisterCleanupOldTaskExecutions(Schedule, Workspace);
                    break;
                case ScheduleJobType.RerunCrashedJobs:
                    RegisterRerunCrashedJobs(Schedule, Workspace);
                    break;
                default:
                    Logger.LogError("Schedule Job Type : Schedule Job Type Does Not Match");
                    break;
            }
        }
        public void StopSchedule(Schedule Schedule, string WorkspaceName)
        {
            // The key must be built exactly as at registration, from the same workspace name and
            // schedule ID, or the lookup fails and only an error is logged.
            var result = JobTriggerKeys.TryGetValue(ScheduleKey(WorkspaceName, Schedule), out var triggerKey);
            if (!result)
            {
                Logger.LogError($"StopSchedule : Job: {Schedule.ID} does not exist");
                return;
            }
            Scheduler.UnscheduleJob(triggerKey);
        }

        /// <summary>
        /// Builds an ExecuteStandardJob command from the project, job name and resource name. The
        /// command is stored in the job's JobDataMap beside the workspace name and schedule ID, so
        /// StartExecutionJob receives them in its execution context.
        /// </summary>
        private void StandardJob(Project Project, Schedule Schedule, Helpers.Workspace Workspace) {
            var command = new HandlerCommand()
            {
                Command = Commands.ExecuteStandardJob,
                Parameters = new HandlerCommandParams()
                {
                    Project = Project,
                    StandardJobName = Schedule.JobName,
                    ResourceName = Schedule.ResourceName
                }
            };

            // Job and trigger both use the workspace and schedule ID as their name, so re-registering
            // the same schedule replaces the earlier entry rather than adding a second one, and
            // another workspace's schedule of the same ID stands beside it.
            var job = CreateJob<StartExecutionJob>(ScheduleKey(Workspace.Name, Schedule), nameof(StartExecutionJob));
            job.JobDataMap.Put("HandlerCommand", command);
            job.JobDataMap.Put("WorkspaceName", Workspace.Name);
            job.JobDataMap.Put("ScheduleId", Schedule.ID);

            var trigger = CreateTrigger(Schedule, job.Key.Name, job.Key.Group, nameof(StartExecutionJob));
            ScheduleJob(job.Key.Name, job, trigger);
        }

        private void RegisterCleanupOldTaskExecutions(Schedule schedule, Helpers.Workspace Workspace)
        {
            // All three job types use the StartExecutionJob name as both job group and trigger
            // group, so their keys differ only by the ScheduleKey name.
            var job = CreateJob<CleanTemporaryStorageJob>(ScheduleKey(Workspace?.Name, schedule), nameof(StartExecutionJob));
            // Sets StartAt on the passed schedule object itself, before the trigger reads it.
            // Registered at 09:00, the first fire comes no earlier than 09:10.
            schedule.ScheduleInterval.StartAt = DateTime.Now.AddMinutes(10);
            var trigger = CreateTrigger(schedule, job.Key.Name, job.Key.Group, nameof(StartExecutionJob));
            ScheduleJob(job.Key.Name, job, trigger);
        }

        private void RegisterRerunCrashedJobs(Schedule schedule, Helpers.Workspace Workspace)
        {
            var job = CreateJob<RerunCrashedExecutionJobs>(ScheduleKey(Workspace?.Name, schedule), nameof(StartExecutionJob));
            // Only this job type gets the whole Schedule in its data map. StartAt is then pushed
            // one minute ahead, so the first fire is at least one minute away.
            job.JobDataMap.Put("Schedule", schedule);
            schedule.ScheduleInterval.StartAt = DateTime.Now.AddMinutes(1);
            var trigger = CreateTrigger(schedule, job.Key.Name, job.Key.Group, nameof(StartExecutionJob));
            ScheduleJob(job.Key.Name, job, trigger);
        }

        /// <summary>
        /// The trigger key is built from the workspace, schedule ID and group, so an existing
        /// trigger with that key means this schedule is already registered; it is unscheduled first
        /// so the new job and trigger can be added under the same identity.
        /// </summary>
        private void ScheduleJob(string id, IJobDetail job, ITrigger trigger)
        {
            if (Scheduler.CheckExists(trigger.Key).Result)
            {
                // When unscheduling fails, the method returns without adding the new job. The
                // earlier registration and its JobTriggerKeys entry are then left as they were.
                if (!Scheduler.UnscheduleJob(trigger.Key).Result)
                {
                    Logger.LogError("Failed to unschedule");
                    return;
                }
                JobTriggerKeys.Remove(id);
            }
            Scheduler.ScheduleJob(job, trigger);
            // The indexer assignment overwrites any entry for the same id, so each ScheduleKey
            // maps to at most one trigger key.
            JobTriggerKeys[id] = trigger.Key;
            // Reads the next fire time in UTC, converts it to local time and uses it only for the
            // log message.
            var timeToRun = TimeZoneInfo.ConvertTimeFromUtc(trigger.GetNextFireTimeUtc().Value.DateTime, TimeZoneInfo.Local);
            Logger.LogInformation($"Registered Schedule with Id {id} to run at {timeToRun}");
        }

        /// <summary>
        /// The trigger takes the job's name with its own group and is bound to the job by name and
        /// group. Without StartAt, Quartz starts the trigger at build time; EndAt caps when it may
        /// last fire.
        /// </summary>
        private static ITrigger CreateTrigger(Schedule schedule, string jobName, string jobGroup, string triggerGroup = "Default")
        {
            var trigger = TriggerBuilder
                .Create()
                .WithIdentity(jobName, triggerGroup)
                .WithSchedule(GetScheduler(schedule.ScheduleInterval))
                .ForJob(jobName, jobGroup);
            if (schedule.ScheduleInterval.StartAt.HasValue)
                trigger.StartAt(schedule.ScheduleInterval.StartAt.Value);
            if (schedule.ScheduleInterval.EndAt.HasValue)
                trigger.EndAt(schedule.ScheduleInterval.EndAt);
            return trigger.Build();
        }

        /// <summary>
        /// A schedule's name among the registered ones: each workspace numbers its schedules from 1.
        /// </summary>
        private static string ScheduleKey(string WorkspaceName, Schedule Schedule) => WorkspaceName + "/" + Schedule.ID;

        private static IJobDetail CreateJob<T>(string Identity, string group = "Default") where T : IJob
        {
            return JobBuilder.Create<T>()
                .WithIdentity(Identity, group)
                .Build();
        }

        /// <summary>
        /// Converts the stored interval into a Quartz cron schedule. Daily with Hour 2 and Minutes
        /// 30 fires every day at 02:30. Reading Hour or Minutes with .Value throws when either is
        /// null.
        /// </summary>
        private static IScheduleBuilder GetScheduler(ScheduleInterval scheduleInterval)
        {
            switch (scheduleInterval.IntervalType)
            {
                case ScheduleIntervalType.Daily:
                    return CronScheduleBuilder.DailyAtHourAndMinute(scheduleInterval.Hour.Value, scheduleInterval.Minutes.Value);
                case ScheduleIntervalType.Weekly:
                    // Two or more days, such as Monday and Friday, use one cron over those days.
                    // With exactly one day, the weekly builder takes it. An empty array makes
                    // First() throw.
                    if (scheduleInterval.DaysOfWeek.Length > 1)
                        return CronScheduleBuilder.AtHourAndMinuteOnGivenDaysOfWeek(scheduleInterval.Hour.Value, scheduleInterval.Minutes.Value, scheduleInterval.DaysOfWeek);
                    return CronScheduleBuilder.WeeklyOnDayAndHourAndMinute(scheduleInterval.DaysOfWeek.First(), scheduleInterval.Hour.Value, scheduleInterval.Minutes.Value);
                case ScheduleIntervalType.Custom:
                    return CronScheduleBuilder.CronSchedule(scheduleInterval.CronString);
                default:
                    // The exception reaches DispatchToScheduler's callers, where OnStartSchedulers
                    // and On catch and log it.
                    throw new NotImplementedException("Interval Not Supported");
            }
        }
    }

}
