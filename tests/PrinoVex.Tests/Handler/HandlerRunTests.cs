using System;
using System.IO;
using System.Net.Http;
using System.Linq;
using Newtonsoft.Json.Linq;
using PrinoVex.Tests.DataProvider;
using PrinoVex.Tests.ElasticSearch;
using PrinoVex.Tests.Google;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.ExecutionHandler;
using PrinoVex.Web.ExecutionService.Utility;
using Xunit;

namespace PrinoVex.Tests.Handler
{
    /// <summary>
    /// A StartExecution as the execution service runs it: the project and its job laid in the
    /// workspace's master database, the marked user in its Users database, the facades of the
    /// project's provider types signed in with its configs, then the handler initialized and
    /// started for the job.
    /// </summary>
    [Collection(StandinRoot.Name)]
    public class HandlerRunTests : IDisposable
    {
        const long CaseID = 11;
        const string Alice = "alice";
        readonly StandinRoot Root = new StandinRoot();
        readonly WebDataFolder Data = new WebDataFolder();
        readonly string Tenant = "t" + Guid.NewGuid().ToString("N").Substring(0, 12) + ".example.org";
        CaseServers Cases;
        GoogleDomain Google;

        string AliceAddress => Alice + "@" + Tenant;

        public void Dispose()
        {
            Google?.Dispose();
            Cases?.Dispose();
            Data.Dispose();
            Root.Dispose();
        }

        [Fact]
        public void MailOfAUserIsMigratedToTheSearchIndex()
        {
            Root.Lay($"graph/{Tenant}/users/{AliceAddress}/mail/Inbox/budget.eml",
                Mime("Quarterly budget", "The budget for the second quarter is attached.", "2021-03-04T05:06:07Z"));
            Root.Lay($"graph/{Tenant}/users/{AliceAddress}/mail/Inbox/lunch.eml",
                Mime("Lunch", "Shall we meet at noon?", "2021-03-05T12:00:00Z"));
            Cases = new CaseServers(Root.Path, CaseID);
            var (Repository, Project, Job) = LayProject(ProviderType.Microsoft_Office365, GraphConfig(), ProviderType.Elasticsearch, IndexConfig(AliceAddress, Tenant));

            Run(Repository, Project, Job);

            var User = Repository.MasterRepo.UserRepo.GetBySourceID(AliceAddress);
            Assert.Equal(ExecutionStatus.Completed, User.OverallStatus);
            Assert.Equal(2, User.Summary.Email.ProcessedCount);
            Assert.Equal(0, User.Summary.Email.FailedCount);
            var Items = Repository.GetResourceRepository<User>(AliceAddress).ProcessedItemRepo.GetAll(WorkLoadType.Email).ToList();
            Assert.Equal(2, Items.Count);
            Assert.All(Items, Item => Assert.Equal(ExecutionStatus.Completed, Item.Status));
            Assert.All(Items, Item => Assert.False(string.IsNullOrEmpty(Item.DestinationID)));
            Assert.Equal(ExecutionStatus.Completed, Repository.MasterRepo.ProjectJobRepo.GetByID(Job.ID).Status);

            // The case server's data load job of the mailbox has taken both messages.
            var CaseData = JObject.Parse(File.ReadAllText(Cases.DataFile));
            Assert.Contains(CaseData["Collections"][$"cases/{CaseID}/dataloadjobs"], LoadJob => (string)LoadJob["Name"] == AliceAddress && (int)LoadJob["ProcessedCount"] == 2);
            // Read from the mailbox, neither is indexed as deleted.
            var Hits = IndexedMails();
            Assert.Equal(2, Hits.Count());
            Assert.All(Hits, Hit => Assert.False((bool)Hit["_source"]["isDeleted"]));

            // The project's next run writes none of them again: items done are passed over.
            var Next = new ProjectJob { ProjectID = Project.ID, From = Project.From, To = DateTime.Now, Status = ExecutionStatus.Inprogress, StartedOn = DateTime.Now };
            Repository.MasterRepo.ProjectJobRepo.Insert(Next);
            Run(Repository, Project, Next);
            Assert.Equal(2, Repository.GetResourceRepository<User>(AliceAddress).ProcessedItemRepo.GetAll(WorkLoadType.Email).Count());
            CaseData = JObject.Parse(File.ReadAllText(Cases.DataFile));
            Assert.Equal(2, CaseData["Collections"][$"cases/{CaseID}/dataloadjobs"].Sum(LoadJob => (int?)LoadJob["ProcessedCount"] ?? 0));
            Assert.Equal(ExecutionStatus.Completed, Repository.MasterRepo.UserRepo.GetBySourceID(AliceAddress).OverallStatus);
        }

        [Fact]
        public void TheUsersJobSummaryCountsTheMailItMigrated()
        {
            Root.Lay($"graph/{Tenant}/users/{AliceAddress}/mail/Inbox/budget.eml", Mime("Budget", "Attached.", "2021-03-04T05:06:07Z"));
            Root.Lay($"graph/{Tenant}/users/{AliceAddress}/mail/Inbox/lunch.eml", Mime("Lunch", "Noon?", "2021-03-05T12:00:00Z"));
            Cases = new CaseServers(Root.Path, CaseID);
            var (Repository, Project, Job) = LayProject(ProviderType.Microsoft_Office365, GraphConfig(), ProviderType.Elasticsearch, IndexConfig(AliceAddress, Tenant));

            Run(Repository, Project, Job);

            var UserJob = Repository.MasterRepo.GetResourceJobRepo<UserJob>(new ResourceDBParam { ResourceName = "Users" }).GetAll().Single();
            Assert.Equal(2, UserJob.Summary.Email.ProcessedCount);
        }

        /// <summary>
        /// Alice's Gmail, a mail in INBOX and an unread one under Projects, moved to the index.
        /// </summary>
        Repository IndexGoogleMail()
        {
            Google = new GoogleDomain();
            Google.AddUser(Alice);
            Google.Lay(Alice, "gmail/INBOX/lunch.eml", Mime("Lunch", "Noon?", "2021-03-05T12:00:00Z"));
            Google.Lay(Alice, "gmail/Projects/plan.eml", Mime("Plan", "Milestones.", "2021-03-08T09:30:00Z"));
            Google.Lay(Alice, "gmail/Projects/plan.json", "{\"labelIds\": [\"UNREAD\"]}");
            Cases = new CaseServers(Root.Path, CaseID);
            var (Repository, Project, Job) = LayProject(ProviderType.Google_GSuite, Google.Config("admin"), ProviderType.Elasticsearch, IndexConfig(Google.Email(Alice), Google.Domain), Google.Email(Alice));
            Run(Repository, Project, Job);
            return Repository;
        }

        [Fact]
        public void GoogleMailIsIndexedUnderItsFolderLabelAndNoMarkIsAFolder()
        {
            var Mailbox = IndexGoogleMail().GetResourceRepository<User>(Google.Email(Alice));

            Assert.Equal(new[] { "INBOX", "Projects" }, Mailbox.ProcessedItemRepo.GetAll(WorkLoadType.Email).Select(Item => Item.SourceParentID).OrderBy(ID => ID));
            Assert.DoesNotContain(Mailbox.FolderRepo.GetAll(WorkLoadType.Email), Folder => Folder.SourceID == "UNREAD");
        }

        [Fact]
        public void IndexedGoogleMailIsWrittenIntoAnotherGoogleUsersFolders()
        {
            IndexGoogleMail();
            Google.AddUser("bob");
            var (Repository, Project, Job) = LayProject(ProviderType.Elasticsearch, IndexConfig(Google.Email(Alice), Google.Domain), ProviderType.Google_GSuite, Google.Config("admin"), Google.Email(Alice), Google.Email("bob"));

            Run(Repository, Project, Job);

            string Gmail = Path.Combine(Google.UserFolder("bob"), "gmail");
            Assert.Contains("Subject: Lunch", File.ReadAllText(Directory.GetFiles(Path.Combine(Gmail, "INBOX"), "*.eml").Single()));
            Assert.Contains("Subject: Plan", File.ReadAllText(Directory.GetFiles(Path.Combine(Gmail, "Projects"), "*.eml").Single()));
            Assert.Contains("UNREAD", File.ReadAllText(Directory.GetFiles(Path.Combine(Gmail, "Projects"), "*.json").Single()));
        }

        [Fact]
        public void AnExchangeMailboxIsIndexedWhole()
        {
            foreach (var Mail in new[] { "Inbox/budget", "Inbox/lunch", "Projects/kickoff" })
                Root.Lay($"ews/{AliceAddress}/{Mail}.eml", Mime(Mail, "About " + Mail, "2021-03-04T05:06:07Z"));
            var Source = new AuthenticationConfig(AuthenticationType.ServiceAccountBased).SetUserID(AliceAddress).SetAdminID("admin@" + Tenant).SetPassword("secret");
            Source.ExchangeServer = new ExchangeServerConfig { ServerIP = "127.0.0.1", ExchangeServerVersion = ExchangeServerVersion.EXCHANGE2016 };
            Cases = new CaseServers(Root.Path, CaseID);
            var (Repository, Project, Job) = LayProject(ProviderType.Microsoft_Exchange, Source, ProviderType.Elasticsearch, IndexConfig(AliceAddress, Tenant));

            Run(Repository, Project, Job);

            Assert.Equal(3, Repository.MasterRepo.UserRepo.GetBySourceID(AliceAddress).Summary.Email.ProcessedCount);
            Assert.Equal(3, IndexedMails().Count());
        }

        [Fact]
        public void ALicensedRouteRefusesEveryResourceWhenNoLicenceServerAnswers()
        {
            string Folder = Path.Combine(Root.Path, "folders");
            Root.Lay($"folders/{AliceAddress}/Inbox/note.eml", Mime("Note", "Kept on disk.", "2021-03-04T05:06:07Z"));
            var Source = new AuthenticationConfig(AuthenticationType.BasicAuth).SetUserID(AliceAddress)
                .SetAuthenticationMode(AuthenticationMode.FileSystemRead).SetFileSystem(new FileSystemConfig { FolderPath = Folder });
            var (Repository, Project, Job) = LayProject(ProviderType.FileSystem, Source, ProviderType.Microsoft_Office365, GraphConfig());

            Run(Repository, Project, Job);

            var User = Repository.MasterRepo.UserRepo.GetBySourceID(AliceAddress);
            Assert.Equal(ActivationStatus.ActivationFailed, User.ActivationState);
            Assert.Equal(ExecutionStatus.Error, User.OverallStatus);
            Assert.Equal(ErrorCode.NoLicense, User.Error.ErrorCode);
            Assert.Empty(Repository.MasterRepo.GetResourceJobRepo<UserJob>(new ResourceDBParam { ResourceName = "Users" }).GetAll());
            Assert.False(Directory.Exists(Path.Combine(Root.Path, "graph", Tenant, "users", AliceAddress, "mail")));
        }

        JToken IndexedMails() => JObject.Parse(new HttpClient().GetStringAsync(Cases.Search.Urls.First() + "/mails/_search").Result)["hits"]["hits"];

        static string Mime(string Subject, string Body, string Date) =>
            $"From: Alice <alice@example.com>\r\nTo: Bob <bob@example.org>\r\nSubject: {Subject}\r\nDate: {DateTime.Parse(Date).ToUniversalTime():r}\r\n" +
            $"Message-ID: <{Guid.NewGuid():N}@example.com>\r\nMIME-Version: 1.0\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n{Body}\r\n";

        AuthenticationConfig GraphConfig()
        {
            Directory.CreateDirectory(Path.Combine(Root.Path, "graph", Tenant, "users", AliceAddress));
            return new AuthenticationConfig(AuthenticationType.ServiceAccount).SetAdminID("admin@" + Tenant).SetUserID("admin@" + Tenant).SetDomainName(Tenant);
        }

        AuthenticationConfig IndexConfig(string User, string Domain)
        {
            var Config = new AuthenticationConfig().SetUserID(User);
            Config.MailXaminer = Cases.Account(Domain);
            return Config;
        }

        /// <summary>
        /// The project of the route, its configs validated as the validation job leaves them, an
        /// open project job, and the user marked for execution. The project's domain is the
        /// workspace, whose databases the handler's resource contexts open.
        /// </summary>
        (Repository, Project, ProjectJob) LayProject(ProviderType SourceType, AuthenticationConfig Source, ProviderType DestinationType, AuthenticationConfig Destination, string From = null, string To = null)
        {
            string Workspace = Data.NewWorkspace();
            var Repository = new Repository(Workspace);
            var Project = new Project { Name = Workspace, SourceDomainName = Workspace, SourceType = SourceType, DestinationType = DestinationType };
            Project.SourceAuthConfigs.Add(Validated(Source));
            Project.DestinationAuthConfigs.Add(Validated(Destination));
            Project.Resources.Users.IsSelected = true;
            Project.WorkLoadOptions.Email.MarkedForExecution = true;
            Repository.MasterRepo.ProjectRepo.Insert(Project);
            var Job = new ProjectJob { ProjectID = Project.ID, From = Project.From, To = DateTime.Now, Status = ExecutionStatus.Inprogress, StartedOn = DateTime.Now };
            Repository.MasterRepo.ProjectJobRepo.Insert(Job);
            Repository.MasterRepo.UserRepo.Insert(new User { Name = Alice, SourceEmailID = From ?? AliceAddress, DestinationEmailID = To ?? From ?? AliceAddress, MarkedForExecution = true });
            return (Repository, Project, Job);
        }

        internal static ProjectAuthConfig Validated(AuthenticationConfig Config)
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

        static void Run(Repository Repository, Project Project, ProjectJob Job)
        {
            var Source = ProviderFacadesUtil.GetInitializedProviderFacade(Project.GetDefaultSourceAuthConfig(), Project.SourceType);
            var Destination = ProviderFacadesUtil.GetInitializedProviderFacade(Project.GetDefaultDestinationAuthConfig(), Project.DestinationType);
            var Handler = new Handler<User, UserJob>(Project.ID, Source, Destination, Repository, null);
            Handler.Initialize();
            Handler.Start(new HandlerStartParams { ProjectID = Project.ID, ProjectJobID = Job.ID });
        }
    }
}
