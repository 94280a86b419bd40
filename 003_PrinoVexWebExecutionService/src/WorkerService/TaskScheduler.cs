/*
 * A hosted background service that sets two repeating timers and otherwise does no work of its
 * own. One fires after 1 minute and then every 30 minutes, adding an execute command to the shared
 * HandlerCommandQueue for each pending or running standard job in every workspace. The other fires
 * after 10 minutes and then every 40 minutes. On each tick it starts one storage cleanup task for
 * each workspace whose default project has the PROJWebDated source type. Dispose stops both
 * timers.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Repositories;
using PrinoVex.Web.ExecutionService.Helpers;
using Threads = System.Threading;
namespace PrinoVex.Web.ExecutionService.WorkerService
{
    public class TaskScheduler : BackgroundService
    {
        private readonly ILogger<TaskScheduler> Logger;
        private readonly HandlerCommandQueue<HandlerCommand> HandlerCommandQueue;
        private Timer ArchiveTimer;
        private Timer TemporaryStorageCleanupTimer;
        private Task _executingTask;
        private readonly CancellationTokenSource _stoppingCts = new CancellationTokenSource();
        public TaskScheduler(ILogger<TaskScheduler> logger, HandlerCommandQueue<HandlerCommand> handlerCommandQueue)
        {
            Logger = logger;
            HandlerCommandQueue = handlerCommandQueue;
        }
        public override Task StartAsync(CancellationToken cancellationToken)
        {
            Logger.LogInformation("Starting the scheduler service.");
            _executingTask = ExecuteAsync(_stoppingCts.Token);
            // ExecuteAsync as shown returns an already completed task, so this branch is taken and
            // StartAsync returns at once.
            if (_executingTask.IsCompleted)
            {
                return _executingTask;
            }
            return Task.CompletedTask;
        }
        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // The stopping token is not passed to either timer, so cancelling it does not stop the
            // callbacks; only Dispose does.
            ArchiveTimer = new Threads.Timer(p => ScheduleStandardJobs(p), null, TimeSpan.FromMinutes(1),
                TimeSpan.FromMinutes(30));
            TemporaryStorageCleanupTimer = new Threads.Timer(p => ClearTemporaryStorage(p), null, TimeSpan.FromMinutes(10),
                TimeSpan.FromMinutes(40));
            return Task.CompletedTask;
        }
        private void ClearTemporaryStorage(object c)
        {
            try
            {
                // An exception from any workspace ends this tick for the remaining workspaces. It
                // is logged, and the timer still fires again later.
                Workspaces ws = AppWorkspace.GetWorkspaces();
                foreach (var w in ws.WorkspaceList)
                {
                    IRepository repo = new Repository(w.Name);
                    var project = repo.MasterRepo.ProjectRepo.GetDefaultProject();
                    if (project.SourceType == ProviderType.PROJWebDated)
                    {
                        // Cleanup runs on its own task so the timer callback does not wait for it.
                        // Exceptions inside that task are not caught by this try block.
                        var BackgroundWork = new Task(() => ClearTemporaryStorageInternal());
                        BackgroundWork.Start();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("ClearTemporaryStorage got exception : " + e);
            }
        }
        private void ScheduleStandardJobs(object c)
        {
            try
            {
                Workspaces ws = AppWorkspace.GetWorkspaces();
                foreach (var w in ws.WorkspaceList)
                {
                    IRepository repo = new Repository(w.Name);
                    // Jobs still in Running status match as well, so a long-running job is queued
                    // again on every 30-minute tick until its status changes.
                    var Jobs = repo.MasterRepo.StandardJobRepo.Search(p => ((int)p.Status == (int)JobStatus.Pending || (int)p.Status == (int)JobStatus.Running));
                    foreach (var standardJobs in Jobs)
                    {
                        // The default project is looked up again for every job in the same
                        // workspace.
                        var project = repo.MasterRepo.ProjectRepo.GetDefaultProject();
                        HandlerCommand handlerCmd = new HandlerCommand
                        {
                            Command = Commands.ExecuteStandardJob,
                            Parameters = new HandlerCommandParams
                            {
                                Project = project,
                                StandardJobName = (standardJobs.Name),
                                ResourceName = (standardJobs.ResourceName)
                            }
                        };
                        Logger.LogInformation("Scheduling jobs for repository : " + w.Name + " JobName : " + standardJobs.Name);
                        // Commands are only added here; some other consumer of the queue executes
                        // them.
                        HandlerCommandQueue.Add(handlerCmd);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("ScheduleStandardJobs got exception : " + e);
            }
        }
        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            // If StopAsync runs before StartAsync, there is nothing to wait for.
            if (_executingTask == null)
            {
                return;
            }
            try
            {
                _stoppingCts.Cancel();
            }
            finally
            {
                // Task.Delay(-1) waits until the host token is cancelled. The wait therefore ends
                // when the executing task completes or when the host stops waiting, whichever
                // comes first.
                await Task.WhenAny(_executingTask, Task.Delay(-1, cancellationToken));
            }
            Logger.LogInformation("Exiting the scheduler service.");
        }
        public override void Dispose()
        {
            // The timers are disposed here because they ignore the token, so this is what ends
            // further scheduling.
            _stoppingCts.Cancel();
            ArchiveTimer?.Dispose();
            TemporaryStorageCleanupTimer?.Dispose();
            base.Dispose();
        }
        private void ClearTemporaryStorageInternal()
        {
            // Cleanup is delegated entirely to the storage utility, which uses this service's
            // logger.
            Utility.StorageUtil.ClearTemporaryStorage(Logger);
        }
    }
}
