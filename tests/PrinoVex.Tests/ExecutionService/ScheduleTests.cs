using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Tests.DataProvider;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using Xunit;

namespace PrinoVex.Tests.ExecutionService
{
    /// <summary>
    /// The schedules of the master databases, registered with Quartz when the program starts, each
    /// queue their standard job in their workspace.
    /// </summary>
    public class ScheduleTests
    {
        [Fact]
        public async Task TheSchedulesOfTwoWorkspacesQueueTheirStandardJobs()
        {
            var Folder = Directory.CreateTempSubdirectory("prinovex-folders");
            using var Host = new ServiceHost();
            // The other programs of this test run that start while the schedules are enabled run
            // them too, in these workspaces, until they stop: they are left in the run's data folder.
            var Workspaces = new[] { "ann", "bob" }.Select(User => (User, Repository: new Repository("ws" + Guid.NewGuid().ToString("N")), Schedule: (Schedule)null)).ToArray();
            try
            {
                for (int i = 0; i < Workspaces.Length; i++)
                {
                    // A file system source whose one user is the folder of an address; the fetch
                    // of its users ran once before. Each workspace numbers its schedules from 1.
                    var (User, Repository, _) = Workspaces[i];
                    Directory.CreateDirectory(Path.Combine(Folder.FullName, User, User + "@example.org"));
                    var Project = new Project { Name = Repository.DomainName, SourceType = ProviderType.FileSystem, DestinationType = ProviderType.FileSystem };
                    Project.SourceAuthConfigs.Add(new ProjectAuthConfig
                    {
                        Name = "source",
                        Enabled = true,
                        AuthConfig = new AuthenticationConfig(AuthenticationType.BasicAuth).SetAuthenticationMode(AuthenticationMode.FileSystemRead).SetFileSystem(new FileSystemConfig { FolderPath = Path.Combine(Folder.FullName, User) })
                    });
                    Repository.MasterRepo.ProjectRepo.Insert(Project);
                    WebDataFolder.List(Repository.DomainName, Project.ProjectMode.ToString());
                    Repository.MasterRepo.StandardJobRepo.Insert(new StandardJob { Name = StandardJobName.FetchSourceResources, ResourceName = ResourceName.Users, Status = JobStatus.Completed });
                    Workspaces[i].Schedule = new Schedule
                    {
                        Project = Project,
                        Name = "fetch every five seconds",
                        IsEnabled = true,
                        JobType = ScheduleJobType.ScheduleExecution,
                        JobName = StandardJobName.FetchSourceResources,
                        ResourceName = ResourceName.Users,
                        ScheduleInterval = new ScheduleInterval { IntervalType = ScheduleIntervalType.Custom, CronString = "0/5 * * * * ?" }
                    };
                    Repository.MasterRepo.ScheduleRepo.Insert(Workspaces[i].Schedule);
                    Assert.Equal(1, Workspaces[i].Schedule.ID);
                }

                // The program starts with its first request.
                await Host.Client(null).GetAsync("api/HealthCheck");

                foreach (var (User, Repository, Schedule) in Workspaces)
                {
                    for (var Until = DateTime.Now.AddSeconds(30); DateTime.Now < Until && Repository.MasterRepo.UserRepo.GetBySourceID(User + "@example.org") == null;)
                        await Task.Delay(100);
                    Assert.NotNull(Repository.MasterRepo.UserRepo.GetBySourceID(User + "@example.org"));
                    // The first firing queued the job.
                    var Run = Repository.MasterRepo.ScheduleRunsRepo.GetAll().OrderBy(x => x.ID).First();
                    Assert.Equal(Schedule.ID, Run.ScheduleID);
                    Assert.Null(Run.Error);
                }
            }
            finally
            {
                foreach (var (_, Repository, Schedule) in Workspaces.Where(x => x.Schedule != null))
                {
                    Schedule.IsEnabled = false;
                    Repository.MasterRepo.ScheduleRepo.Update(Schedule);
                }
                Folder.Delete(true);
            }
        }
    }
}
