/*
 * A Quartz job that re-queues standard jobs left in Pending or Running state. For every workspace
 * it searches the StandardJobRepo, turns each match into an ExecuteStandardJob command and adds it
 * to the shared HandlerCommandQueue. Each re-queued job gets its own ScheduleRun under the
 * Schedule taken from the merged job data. Per workspace, those runs are inserted in one batch
 * after that workspace's commands are already queued. Any exception is logged and Execute still
 * returns a completed task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Quartz;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.ExecutionService.Helpers;
using PrinoVex.Web.DataProvider.Repositories;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;

namespace PrinoVex.Web.ExecutionService.Scheduler.Jobs
{
    public class RerunCrashedExecutionJobs : IJob
    {
        private readonly HandlerCommandQueue<HandlerCommand> _ExecutionJobQueue;
        private readonly ILogger<RerunCrashedExecutionJobs> _Logger;
        
        public RerunCrashedExecutionJobs(HandlerCommandQueue<HandlerCommand> HandlerCommandQueue, ILogger<RerunCrashedExecutionJobs> Logger)
        {
            this._ExecutionJobQueue = HandlerCommandQueue;
            this._Logger = Logger;
        }
        public Task Execute(IJobExecutionContext context)
        {
            /////
            /// Steps
            ///!. Get all ongoing Jobs
            ///2. Rerun by adding a job of Type ExecutionJob
            try
            {
                JobDataMap jobData = context.MergedJobDataMap;
                // The cast throws into the catch below if the "Schedule" entry holds another type,
                // before any workspace is touched.
                var schedule = (Schedule)jobData["Schedule"];

                List<ScheduleRun> scheduleRunList = new List<ScheduleRun>();
                var workspaces = AppWorkspace.GetWorkspaces();
                foreach (var workspace in workspaces.WorkspaceList)
                {
                    IRepository repo = new Repository(workspace.Name);
                    IStandardJobRepository jobRepsository = repo.MasterRepo.StandardJobRepo;
                    // Both statuses count as crashed, because this job treats anything not
                    // finished as interrupted.
                    var existingCrashedJobs = jobRepsository.Search(x => (int)x.Status == (int)JobStatus.Pending || (int)x.Status == (int)JobStatus.Running);
                    foreach (var job in existingCrashedJobs)
                    {
                        // One run per re-queued job, all with the same ScheduleID and TriggeredOn
                        // taken at that moment.
                        ScheduleRun scheduleRun = new ScheduleRun()
                        {
                            TriggeredOn = DateTime.Now,
                            ScheduleID = schedule.ID,
                            Error = null
                        };
                        scheduleRunList.Add(scheduleRun);
                        var project = repo.MasterRepo.ProjectRepo.GetDefaultProject();
                        // The context holds the same ScheduleRun instance that is added to the
                        // list and inserted below.
                        var handlerContext = new HandlerContext(InvokeOrigin.Scheduler, schedule.ID, scheduleRun);
                        var command = new HandlerCommand()
                        {
                            Command = Commands.ExecuteStandardJob,
                            Parameters = new HandlerCommandParams()
                            {
                                Project = project,
                                StandardJobName = job.Name,
                                ResourceName = job.ResourceName,
                                Context = handlerContext
                            }
                        };
                        _Logger.LogInformation("RerunCrashedExecutionJobs: Added Workspace=" + workspace.Name + ",Job=" + job.Name.ToString());
                        _ExecutionJobQueue.Add(command);
                    }
                    // The list is recreated after each insert so one workspace's runs never go
                    // into the next workspace's repository. For example, workspace A with two
                    // stuck jobs stores two rows, and workspace B with none stores nothing.
                    if (scheduleRunList?.Count > 0)
                    {
                        repo.MasterRepo.ScheduleRunsRepo.Insert(scheduleRunList);
                        scheduleRunList = new List<ScheduleRun>();
                    }
                }
                // GetNextFireTimeUtc is nullable, so a trigger with no further firing makes .Value
                // throw into the catch, after all the work is done.
                var nextRefreshTime = TimeZoneInfo.ConvertTimeFromUtc(context.Trigger.GetNextFireTimeUtc().Value.DateTime, TimeZoneInfo.Local);
                _Logger.LogInformation($"RerunCrashedExecutionJobs:Execute: ScheduleID={schedule.ID},TimeOn={nextRefreshTime}");
            }
            catch (Exception ex)
            {
                _Logger.LogError($"RerunCrashedExecutionJobs:Execute: Exception:{ex}");
            }
            return Task.CompletedTask;
        }
    }
}
