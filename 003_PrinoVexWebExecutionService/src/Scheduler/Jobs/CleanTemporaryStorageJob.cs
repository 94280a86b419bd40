/*
 * A scheduled Quartz job that clears temporary storage. It walks the workspaces and stops at the
 * first one whose default project's source type is ImageStreamRegistry. For that one it starts
 * StorageUtil.ClearTemporaryStorage on a new task and gives that task back to the scheduler. If no
 * workspace matches, or an exception is thrown, it returns an already completed task, and the
 * exception is only logged.
 */
using Quartz;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.ExecutionService.Helpers;
using PrinoVex.Web.ExecutionService.Utility;

namespace PrinoVex.Web.ExecutionService.Scheduler.Jobs {
    public class CleanTemporaryStorageJob : IJob {
        private readonly ILogger<CleanTemporaryStorageJob> _Logger;

        public CleanTemporaryStorageJob(ILogger<CleanTemporaryStorageJob> Logger) {
            this._Logger = Logger;
        }
        public Task Execute(IJobExecutionContext context) {
            try {
                var workspaces = AppWorkspace.GetWorkspaces();
                foreach (var workspace in workspaces.WorkspaceList) {
                    IRepository repo = new Repository(workspace.Name);
                    var localProject = repo.MasterRepo.ProjectRepo.GetDefaultProject();
                    if (localProject.SourceType == ProviderType.ImageStreamRegistry) {
                        var task = new Task(() =>
                        {
                            StorageUtil.ClearTemporaryStorage(_Logger);
                        });
                        task.Start();
                        // Returning from inside the loop means the storage is cleared at most once
                        // per firing, however many workspaces qualify.
                        return task;
                    }
                }
            }
            catch (Exception ex) {
                _Logger.LogError($"CleanTemporaryStorageObject:Execute: Exception:" + ex);
            }
            return Task.CompletedTask;
        }
    }
}
