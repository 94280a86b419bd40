/*
 * A Quartz job that starts one scheduled standard job. It reads the HandlerCommand and workspace
 * name from the merged job data and checks that repository for a Pending or Running job with the
 * same name and resource. If one is found, it refuses to start. Otherwise it attaches a scheduler
 * HandlerContext to the command and queues it on the shared HandlerCommandQueue. Whatever happens,
 * the finally block stamps the ScheduleRun and stores it if a repository was opened.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Quartz;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Repositories;

namespace PrinoVex.Web.ExecutionService.Scheduler.Jobs
{
    public class StartExecutionJob : IJob
    {
        private readonly HandlerCommandQueue<HandlerCommand> _ExecutionJobQueue;
        private readonly ILogger<StartExecutionJob> _Logger;

        public StartExecutionJob(HandlerCommandQueue<HandlerCommand> HandlerCommandQueue, ILogger<StartExecutionJob> Logger)
        {
            this._ExecutionJobQueue = HandlerCommandQueue;
            this._Logger = Logger;
        }

        /// <summary>
        /// Expects "HandlerCommand", "WorkspaceName" and a long "ScheduleId" in the merged job
        /// data. A ScheduleRun is recorded on every path that reaches a repository, holding any
        /// error.
        /// </summary>
        public Task Execute(IJobExecutionContext context)
        {
            // Created before the try so that the finally block can record it even when reading the
            // job data fails.
            ScheduleRun scheduleRun = new ScheduleRun();
            Error error = null;
            // Stays null until a non-empty workspace name is read, so earlier failures reach only
            // the log and no run is stored.
            IRepository repo = null;
            try
            {
                JobDataMap jobData = context.MergedJobDataMap;
                var handlerCommand = (HandlerCommand)jobData["HandlerCommand"];
                var orgName = (string)jobData["WorkspaceName"];
                // Unboxing to long requires the stored value to be a boxed long. A boxed int would
                // throw InvalidCastException here, with repo still null.
                var scheduleID = (long)jobData["ScheduleId"]; ;
                scheduleRun.ScheduleID = scheduleID;

                // This return still runs the finally block, but repo is null there, so this error
                // is only logged.
                if (string.IsNullOrEmpty(orgName)) {
                    error = new Error(ErrorCode.Exception, new Exception( "OrgName was empty"));
                    _Logger.LogError($"StartExecutionJob:Execute: Exception:OrgName was empty");
                    return Task.CompletedTask;
                }

                repo = new Repository(orgName);
                if (repo != null)
                {
                    bool isJobAlreadyExist = IsAnotherInstanceRunning(handlerCommand, repo);
                    if (isJobAlreadyExist)
                    {
                        error = new Error(ErrorCode.Exception, new Exception($"A Standard Job with name {handlerCommand.Parameters.StandardJobName}-{handlerCommand.Parameters.ResourceName} is already in progress"));
                        _Logger.LogError($"StartExecutionJob:Execute: Standard Job {handlerCommand.Parameters.StandardJobName} for WorkItem: {handlerCommand.Parameters.ResourceName} is already running, hence ignored");
                        // The finally block runs on this return and stores the run with the
                        // "already in progress" error.
                        return Task.CompletedTask;
                    }
                }
                else
                {
                    _Logger.LogError($"StartExecutionJob:Execute: Repository coulld not be loaded for organization:{orgName}");
                }

                // TriggeredOn and Error on this same ScheduleRun are set in the finally block,
                // after the command is already queued.
                handlerCommand.Parameters.Context = new HandlerContext(InvokeOrigin.Scheduler, scheduleID, scheduleRun);
                _ExecutionJobQueue.Add(handlerCommand);
            }
            catch (Exception ex)
            {
                _Logger.LogError($"StartExecutionJob:Execute: Exception:" + ex);
                error = new Error(ErrorCode.Exception, ex);
            }
            finally {
                scheduleRun.TriggeredOn = DateTime.Now;
                scheduleRun.Error = error;
                // The inner try keeps a failed insert from escaping Execute. Such a failure is
                // only logged.
                try
                {
                    if (repo == null)
                    {
                        _Logger.LogError($"StartExecutionJob:Finally:fatal:Repository was null, could not insert execution");
                    }
                    else
                    {
                        repo.MasterRepo.ScheduleRunsRepo.Insert(scheduleRun);
                    }
                }
                catch (Exception ex)
                {
                    _Logger.LogError($"StartExecutionJob:Finally: Exception:" + ex);
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns true when any job with status Pending or Running has both the same
        /// StandardJobName and the same ResourceName. For example, with Build/A running, another
        /// trigger for Build/A is refused, while Build/B proceeds.
        /// </summary>
        private bool IsAnotherInstanceRunning(HandlerCommand c, IRepository repo)
        {
            var job = repo.MasterRepo.StandardJobRepo.Get(x => ((int)x.Status == (int)JobStatus.Pending || (int)x.Status == (int)JobStatus.Running) && x.Name == c.Parameters.StandardJobName && x.ResourceName == c.Parameters.ResourceName);
            return job != null;
        }
    }
}
