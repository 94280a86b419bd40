using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.ExecutionService.Helpers;
using Xunit;

namespace PrinoVex.Tests.ExecutionService
{
    /// <summary>
    /// A schedule of the master database, registered with Quartz when the program starts, queues
    /// its standard job, which runs again.
    /// </summary>
    public class ScheduleTests
    {
        [Fact]
        public async Task AScheduleQueuesItsStandardJob()
        {
            var Folder = Directory.CreateTempSubdirectory("prinovex-folders");
            using var Host = new ServiceHost();
            // The other programs of this test run that start while the schedule is enabled run it
            // too, in this workspace, until they stop: it is left in the run's data folder.
            string Workspace = "ws" + Guid.NewGuid().ToString("N");
            var Repository = new Repository(Workspace);
            Schedule Schedule = null;
            try
            {
                // A file system source whose one user is the folder of an address; the fetch of
                // its users ran once before.
                Directory.CreateDirectory(Path.Combine(Folder.FullName, "ann@example.org"));
                var Project = new Project { Name = Workspace, SourceType = ProviderType.FileSystem, DestinationType = ProviderType.FileSystem };
                Project.SourceAuthConfigs.Add(new ProjectAuthConfig
                {
                    Name = "source",
                    Enabled = true,
                    AuthConfig = new AuthenticationConfig(AuthenticationType.BasicAuth).SetAuthenticationMode(AuthenticationMode.FileSystemRead).SetFileSystem(new FileSystemConfig { FolderPath = Folder.FullName })
                });
                Repository.MasterRepo.ProjectRepo.Insert(Project);
                AppWorkspace.UpdateWorkspaceList(Workspace, Project.ProjectMode.ToString());
                Repository.MasterRepo.StandardJobRepo.Insert(new StandardJob { Name = StandardJobName.FetchSourceResources, ResourceName = ResourceName.Users, Status = JobStatus.Completed });
                Schedule = new Schedule
                {
                    Project = Project,
                    Name = "fetch every five seconds",
                    IsEnabled = true,
                    JobType = ScheduleJobType.ScheduleExecution,
                    JobName = StandardJobName.FetchSourceResources,
                    ResourceName = ResourceName.Users,
                    ScheduleInterval = new ScheduleInterval { IntervalType = ScheduleIntervalType.Custom, CronString = "0/5 * * * * ?" }
                };
                Repository.MasterRepo.ScheduleRepo.Insert(Schedule);

                // The program starts with its first request.
                await Host.Client(Workspace).GetAsync("api/HealthCheck");

                for (var Until = DateTime.Now.AddSeconds(30); DateTime.Now < Until && Repository.MasterRepo.UserRepo.GetBySourceID("ann@example.org") == null;)
                    await Task.Delay(100);
                Assert.NotNull(Repository.MasterRepo.UserRepo.GetBySourceID("ann@example.org"));
                // The first firing queued the job.
                var Run = Repository.MasterRepo.ScheduleRunsRepo.GetAll().OrderBy(x => x.ID).First();
                Assert.Equal(Schedule.ID, Run.ScheduleID);
                Assert.Null(Run.Error);
            }
            finally
            {
                if (Schedule != null)
                {
                    Schedule.IsEnabled = false;
                    Repository.MasterRepo.ScheduleRepo.Update(Schedule);
                }
                Folder.Delete(true);
            }
        }
    }
}
