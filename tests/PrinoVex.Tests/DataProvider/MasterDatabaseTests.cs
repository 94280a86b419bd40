using System;
using System.IO;
using System.Linq;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using Xunit;

namespace PrinoVex.Tests.DataProvider
{
    /// <summary>
    /// A workspace's master database (MasterDatabase.db) is made on first use and read back
    /// through the repositories of another Repository over the same workspace.
    /// </summary>
    public class MasterDatabaseTests : IClassFixture<WebDataFolder>
    {
        private readonly WebDataFolder Folder;

        public MasterDatabaseTests(WebDataFolder Folder)
        {
            this.Folder = Folder;
        }

        [Fact]
        public void ProjectIsStoredWithItsSourceAndDestinationAccounts()
        {
            string Domain = Folder.NewWorkspace();
            var Project = new Project { Name = "Move", SourceDomainName = "src.example.org", SourceType = ProviderType.IMAP, DestinationType = ProviderType.Microsoft_Office365, ProjectMode = ProjectMode.Backup };
            Project.SourceAuthConfigs.Add(new ProjectAuthConfig { Name = "src", Enabled = true, AuthConfig = new AuthenticationConfig(AuthenticationType.BasicAuth).SetUserID("admin@src.example.org").SetPassword("pw") });
            Project.DestinationAuthConfigs.Add(new ProjectAuthConfig { Name = "dst" });
            Project.ProjectSettings.ConcurrentUsers = 4;
            Project.WorkLoadOptions.Email.MarkedForExecution = true;
            new Repository(Domain).MasterRepo.ProjectRepo.Insert(Project);

            Assert.Equal(Path.Combine(Helper.GetAppDataDomainPath(Domain), "MasterDatabase.db"), Path.GetFullPath(DataProviderHelper.GetMasterDatabasePath(Domain)));
            Assert.True(File.Exists(DataProviderHelper.GetMasterDatabasePath(Domain)));

            var ProjectRepo = new Repository(Domain).MasterRepo.ProjectRepo;
            var Read = ProjectRepo.GetDefaultProject();
            Assert.Equal(ProjectMode.Backup, Read.ProjectMode);
            Assert.Equal(4, Read.ProjectSettings.ConcurrentUsers);
            Assert.True(Read.WorkLoadOptions.Email.MarkedForExecution);
            // Each account comes back on its own side, with its sign-in settings decrypted.
            Assert.Equal("src", Assert.Single(Read.SourceAuthConfigs).Name);
            Assert.Equal("admin@src.example.org", Read.SourceAuthConfigs[0].AuthConfig.UserID);
            Assert.Equal("dst", Assert.Single(Read.DestinationAuthConfigs).Name);

            // An update adds the new accounts and deletes those no longer listed.
            Read.DestinationAuthConfigs.Clear();
            Read.SourceAuthConfigs.Add(new ProjectAuthConfig { Name = "src2" });
            ProjectRepo.Update(Read);
            var Again = ProjectRepo.GetByID(Read.ID);
            Assert.Equal(new[] { "src", "src2" }, Again.SourceAuthConfigs.Select(x => x.Name).OrderBy(x => x));
            Assert.Empty(Again.DestinationAuthConfigs);
        }

        [Fact]
        public void JobsSchedulesAndNotificationsKeepTheirNamedAndJsonColumns()
        {
            string Domain = Folder.NewWorkspace();
            var Master = new Repository(Domain).MasterRepo;
            Master.StandardJobRepo.Insert(new StandardJob { Name = StandardJobName.FetchSourceResources, ResourceName = ResourceName.Users, Status = JobStatus.Completed });
            Master.StandardJobRepo.Insert(new StandardJob { Name = StandardJobName.GenerateDetailedReport, ResourceName = ResourceName.Users, Status = JobStatus.Running, JobConfiguration = "{\"reportPath\":\"r.csv\"}" });
            var Schedule = new Schedule { Name = "nightly", JobType = ScheduleJobType.ScheduleExecution, JobName = StandardJobName.StartExecution, IsEnabled = true, ScheduleInterval = new ScheduleInterval { IntervalType = ScheduleIntervalType.Weekly, Hour = 2, Minutes = 30, DaysOfWeek = new[] { DayOfWeek.Monday, DayOfWeek.Friday } } };
            Master.ScheduleRepo.Insert(Schedule);
            Master.ScheduleRunsRepo.Insert(new ScheduleRun { ScheduleID = Schedule.ID, TriggeredOn = new DateTime(2024, 5, 6), Error = new Error(ErrorCode.MailBoxDoesNotExist, "no mailbox") });
            Master.NotificationRepo.Insert(new Notification { Recipient = "ops@example.org", NotificationTemplateId = NotificationTemplateId.OnStartEvent, Status = ExecutionStatus.Pending });

            Master = new Repository(Domain).MasterRepo;
            // A job is found by its name and resource kind, both stored by name.
            var Job = Master.StandardJobRepo.GetbyName(StandardJobName.GenerateDetailedReport, ResourceName.Users);
            Assert.Equal(JobStatus.Running, Job.Status);
            Assert.Equal("{\"reportPath\":\"r.csv\"}", Job.JobConfiguration);
            Assert.Null(Master.StandardJobRepo.GetbyName(StandardJobName.GenerateDetailedReport, ResourceName.Groups));

            var Interval = Assert.Single(Master.ScheduleRepo.Search(x => x.IsEnabled)).ScheduleInterval;
            Assert.Equal(ScheduleIntervalType.Weekly, Interval.IntervalType);
            Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Friday }, Interval.DaysOfWeek);
            Assert.Equal((2, 30), (Interval.Hour.Value, Interval.Minutes.Value));

            var Run = Assert.Single(Master.ScheduleRunsRepo.GetAll());
            Assert.Equal(ErrorCode.MailBoxDoesNotExist, Run.Error.ErrorCode);
            Assert.Equal("no mailbox", Run.Error.ErrorMessage);

            var Notification = Assert.Single(Master.NotificationRepo.Search(x => x.Status == ExecutionStatus.Pending));
            Assert.Equal(NotificationTemplateId.OnStartEvent, Notification.NotificationTemplateId);
            Assert.Null(Notification.Error);
        }
    }
}
