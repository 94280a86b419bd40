using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using MailServer;
using PrinoVex.Tests.ElasticSearch;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using Xunit;

namespace PrinoVex.Tests.ExecutionService
{
    /// <summary>
    /// StartExecution and the jobs around it through the running program: a user's mail migrated
    /// to the search index with the start notification mailed and the detailed report downloaded;
    /// a notification the SMTP server refuses for a wrong sign-in; a licensed route refused; a
    /// live execution stopped.
    /// </summary>
    [Collection(StandinRoot.Name)]
    public class ExecutionJobTests : IClassFixture<ServiceHost>, IDisposable
    {
        const long CaseID = 12;
        private readonly ServiceHost Host;
        private readonly StandinRoot Root = new StandinRoot();
        private readonly string Tenant = "t" + Guid.NewGuid().ToString("N").Substring(0, 10) + ".example.org";
        private CaseServers Cases;
        private MailServerHost Mail;

        private string Alice => "alice@" + Tenant;

        public ExecutionJobTests(ServiceHost Host)
        {
            this.Host = Host;
        }

        public void Dispose()
        {
            Mail?.Dispose();
            Cases?.Dispose();
            Root.Dispose();
        }

        /// <summary>
        /// The project of the route with its configs validated, and Alice marked for execution.
        /// </summary>
        private (string, IRepository, Project) Lay(ProviderType SourceType, AuthenticationConfig Source, ProviderType DestinationType, AuthenticationConfig Destination, ProjectUIMode Mode = ProjectUIMode.Default)
        {
            string Workspace = Host.Folder.NewWorkspace();
            var Repository = new Repository(Workspace);
            var Project = new Project { Name = Workspace, SourceDomainName = Workspace, SourceType = SourceType, DestinationType = DestinationType, ProjectUIMode = Mode };
            Project.SourceAuthConfigs.Add(Validated(Source));
            Project.DestinationAuthConfigs.Add(Validated(Destination));
            Project.Resources.Users.IsSelected = true;
            Project.WorkLoadOptions.Email.MarkedForExecution = true;
            Repository.MasterRepo.ProjectRepo.Insert(Project);
            Repository.MasterRepo.UserRepo.Insert(new User { Name = "alice", FirstName = "Alice", LastName = "Smith", SourceEmailID = Alice, DestinationEmailID = Alice, MarkedForExecution = true, ProjectID = Project.ID });
            return (Workspace, Repository, Project);
        }

        static ProjectAuthConfig Validated(AuthenticationConfig Config)
        {
            var AuthConfig = new ProjectAuthConfig { Name = "default", Enabled = true, AuthConfig = Config };
            foreach (var Option in new[] { AuthConfig.WorkLoadOptions.User, AuthConfig.WorkLoadOptions.UserCreation, AuthConfig.WorkLoadOptions.Email })
            {
                Option.Permission.Value = true;
                Option.Permission.IsValidationDone = true;
            }
            AuthConfig.WorkLoadOptions.Email.MarkedForExecution = true;
            return AuthConfig;
        }

        AuthenticationConfig GraphConfig()
        {
            Directory.CreateDirectory(Path.Combine(Root.Path, "graph", Tenant, "users", Alice));
            return new AuthenticationConfig(AuthenticationType.ServiceAccount).SetAdminID("admin@" + Tenant).SetUserID("admin@" + Tenant).SetDomainName(Tenant);
        }

        static string Mime(string Subject, string Body) =>
            $"From: Bob <bob@example.com>\r\nTo: Alice <alice@example.org>\r\nSubject: {Subject}\r\nDate: Thu, 04 Mar 2021 05:06:07 +0000\r\n" +
            $"Message-ID: <{Guid.NewGuid():N}@example.com>\r\nMIME-Version: 1.0\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n{Body}\r\n";

        static object FullRun => new { ExecutionType = ExecutionType.Full, ResourceIDList = new long[0] };

        [Fact]
        public async Task MailIsMigratedToTheSearchIndexNotifiedAndReported()
        {
            Root.Lay($"graph/{Tenant}/users/{Alice}/mail/Inbox/budget.eml", Mime("Quarterly budget", "The budget is attached."));
            Root.Lay($"graph/{Tenant}/users/{Alice}/mail/Inbox/lunch.eml", Mime("Lunch", "Noon?"));
            Cases = new CaseServers(Root.Path, CaseID);
            Mail = MailServerHost.Start(new[] { "--Port", "0", "--User", "notifier", "--Password", "secret" });
            var Destination = new AuthenticationConfig().SetUserID(Alice);
            Destination.MailXaminer = Cases.Account(Tenant);
            var (Workspace, Repository, Project) = Lay(ProviderType.Microsoft_Office365, GraphConfig(), ProviderType.Elasticsearch, Destination);
            // The project mails its users when their migration starts, through the SMTP stand-in.
            Project.ProjectSettings.SMTPConfig = new SMTPConfiguration { Enabled = true, Server = "localhost", Port = Mail.Port, Username = "notifier", Password = "secret", Sender = "migration@example.org", SenderName = "Migration" };
            Project.ProjectSettings.NotificationSettings.OnStartEvent.Enabled = true;
            Project.ProjectSettings.NotificationSettings.OnStartEvent.Subject = "Your mailbox moves";
            Project.ProjectSettings.NotificationSettings.OnStartEvent.Body = "Dear {{###UserName###}}, your mail is on its way.";
            Repository.MasterRepo.ProjectRepo.Update(Project);
            var Client = Host.Client(Workspace);

            var Job = await JobRunTests.Run(Client, Workspace, StandardJobName.StartExecution, ResourceName.Users, ServiceHost.Json(FullRun));

            Assert.True(Job.Status == JobStatus.Completed, Job.Error?.ErrorExceptionJson);
            var User = Repository.MasterRepo.UserRepo.GetBySourceID(Alice);
            Assert.Equal(ExecutionStatus.Completed, User.OverallStatus);
            Assert.Equal(2, User.Summary.Email.ProcessedCount);
            Assert.Equal(ExecutionStatus.Completed, Repository.MasterRepo.ProjectJobRepo.GetAll().Single().Status);
            Assert.Equal(ProjectState.ExecutionCompleted, Repository.MasterRepo.ProjectRepo.GetByID(Project.ID).State);

            // The start notification reaches Alice's mailbox on the SMTP stand-in.
            string Mailbox = Path.Combine(Mail.Folder, Alice);
            for (var Until = DateTime.Now.AddSeconds(30); !Directory.Exists(Mailbox) && DateTime.Now < Until;)
                await Task.Delay(100);
            var Sent = MimeKit.MimeMessage.Load(Directory.GetFiles(Mailbox).First());
            Assert.Equal("Your mailbox moves", Sent.Subject);
            Assert.Equal("migration@example.org", Sent.From.Mailboxes.Single().Address);
            Assert.Contains("Dear Alice Smith, your mail is on its way.", Sent.TextBody ?? Sent.HtmlBody);

            // The detailed report of Alice's run, written by its job and sent by api/File.
            Job = await JobRunTests.Run(Client, Workspace, StandardJobName.GenerateDetailedReport, ResourceName.Users, ServiceHost.Json(new { ids = new[] { User.ID } }));
            Assert.True(Job.Status == JobStatus.Completed, Job.Error?.ErrorExceptionJson);
            var Report = await Client.GetAsync("api/File/detailedexecutionreport/Users");
            Assert.Equal(HttpStatusCode.OK, Report.StatusCode);
            using var Zip = new ZipArchive(await Report.Content.ReadAsStreamAsync());
            string Rows = string.Concat(Zip.Entries.Select(Entry => new StreamReader(Entry.Open()).ReadToEnd()));
            Assert.Contains("Quarterly budget", Rows);
            Assert.Contains("Lunch", Rows);
        }

        [Fact]
        public async Task ANotificationIsNotSentWithoutTheServersSignIn()
        {
            Mail = MailServerHost.Start(new[] { "--Port", "0", "--User", "notifier", "--Password", "secret" });
            var (Workspace, Repository, Project) = Lay(ProviderType.Microsoft_Office365, GraphConfig(), ProviderType.Microsoft_Office365, GraphConfig());
            Project.ProjectSettings.SMTPConfig = new SMTPConfiguration { Enabled = true, Server = "localhost", Port = Mail.Port, Username = "notifier", Password = "wrong", Sender = "migration@example.org" };
            Project.ProjectSettings.NotificationSettings.OnStartEvent.Body = "Dear {{###UserName###}}, your mail is on its way.";
            Repository.MasterRepo.ProjectRepo.Update(Project);
            Host.Client(Workspace).Dispose();
            var Notification = new Notification { Status = ExecutionStatus.Pending, NotificationTemplateId = NotificationTemplateId.StartEvent, Recipient = Alice };
            Repository.MasterRepo.NotificationRepo.Insert(Notification);

            // As the handler stamps a resource's start, until the program's mail service (started
            // in the background) takes it.
            for (var Until = DateTime.Now.AddSeconds(30); Notification.Status is ExecutionStatus.Pending or ExecutionStatus.Inprogress && DateTime.Now < Until; await Task.Delay(200))
            {
                EventBus.GetInstance("mailnotification").Publish("start", new MigrationEvent(Workspace, NotificationTemplateId.StartEvent), null);
                Notification = Repository.MasterRepo.NotificationRepo.GetByID(Notification.ID);
            }
            Assert.Equal(ExecutionStatus.Error, Notification.Status);
            Assert.False(Directory.Exists(Path.Combine(Mail.Folder, Alice)));
        }

        [Fact]
        public async Task ALicensedRouteIsRefusedAndTheLiveExecutionStopped()
        {
            string Folder = Path.Combine(Root.Path, "folders");
            Root.Lay($"folders/{Alice}/Inbox/note.eml", Mime("Note", "Kept on disk."));
            var Source = new AuthenticationConfig(AuthenticationType.BasicAuth).SetUserID(Alice)
                .SetAuthenticationMode(AuthenticationMode.FileSystemRead).SetFileSystem(new FileSystemConfig { FolderPath = Folder });
            // In review, users are run by the live processing handler, which then waits for more.
            var (Workspace, Repository, Project) = Lay(ProviderType.FileSystem, Source, ProviderType.Microsoft_Office365, GraphConfig(), ProjectUIMode.REVIEW);
            var Client = Host.Client(Workspace);

            Assert.Equal(HttpStatusCode.Created, (await Client.PostAsync("api/StandardJobs/StartExecution/Users", ServiceHost.Json(FullRun))).StatusCode);
            // The refusal is saved in two writes: the activation state, then the error.
            User User = null;
            for (var Until = DateTime.Now.AddSeconds(60); (User?.ActivationState != ActivationStatus.ActivationFailed || User.Error == null) && DateTime.Now < Until; await Task.Delay(100))
                User = Repository.MasterRepo.UserRepo.GetBySourceID(Alice);
            Assert.Equal(ActivationStatus.ActivationFailed, User.ActivationState);
            Assert.Equal(ErrorCode.NoLicense, User.Error.ErrorCode);
            Assert.False(Directory.Exists(Path.Combine(Root.Path, "graph", Tenant, "users", Alice, "mail")));
            Assert.Equal(JobStatus.Running, Repository.MasterRepo.StandardJobRepo.GetbyName(StandardJobName.StartExecution, ResourceName.Users).Status);

            var Stop = await JobRunTests.Run(Client, Workspace, StandardJobName.StopExecution, ResourceName.Users, ServiceHost.Json(new { }));

            Assert.True(Stop.Status == JobStatus.Completed, Stop.Error?.ErrorExceptionJson);
            Assert.Equal(JobStatus.Completed, (await JobRunTests.Finished(Workspace, StandardJobName.StartExecution, ResourceName.Users)).Status);
            Assert.Equal(ExecutionStatus.Stopped, Repository.MasterRepo.ProjectJobRepo.GetAll().Single().Status);
        }
    }
}
