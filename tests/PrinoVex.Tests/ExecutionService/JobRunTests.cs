using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using PrinoVex.Tests.Google;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using Xunit;

namespace PrinoVex.Tests.ExecutionService
{
    /// <summary>
    /// Standard jobs run by the program on Microsoft 365 tenants of the Graph stand-in, each queued
    /// through api/StandardJobs and followed to its result in the workspace's databases.
    /// </summary>
    [Collection(StandinRoot.Name)]
    public class JobRunTests : IClassFixture<ServiceHost>, IDisposable
    {
        private readonly ServiceHost Host;
        private readonly StandinRoot Root = new StandinRoot();
        private readonly string Src = "s" + Guid.NewGuid().ToString("N").Substring(0, 10) + ".example.org";
        private readonly string Dst = "d" + Guid.NewGuid().ToString("N").Substring(0, 10) + ".example.org";

        private long ProjectID;

        public JobRunTests(ServiceHost Host)
        {
            this.Host = Host;
        }

        public void Dispose() => Root.Dispose();

        /// <summary>
        /// The tenant with these users (a user.json gives a user its names), signed in as its admin.
        /// </summary>
        internal static AuthenticationConfig Tenant(StandinRoot Root, string Domain, params string[] Users)
        {
            Directory.CreateDirectory(Path.Combine(Root.Path, "graph", Domain, "users"));
            foreach (var User in Users)
                Root.Lay($"graph/{Domain}/users/{User}@{Domain}/user.json", $"{{\"givenName\":\"{User}\",\"surname\":\"Lee\",\"displayName\":\"{User} Lee\"}}");
            return new AuthenticationConfig(AuthenticationType.ServiceAccount).SetAdminID("admin@" + Domain).SetUserID("admin@" + Domain).SetDomainName(Domain);
        }

        /// <summary>A Microsoft 365 project, or with a Google domain a project on that domain's both sides.</summary>
        private (string, IRepository, HttpClient) Lay(string[] SourceUsers, string[] DestinationUsers, GoogleDomain Google = null)
        {
            string Workspace = Host.Folder.NewWorkspace();
            var Type = Google == null ? ProviderType.Microsoft_Office365 : ProviderType.Google_GSuite;
            var Project = new Project { Name = Workspace, SourceType = Type, DestinationType = Type, ProjectMode = ProjectMode.Migration };
            Project.SourceAuthConfigs.Add(new ProjectAuthConfig { Name = "source", Enabled = true, AuthConfig = Google?.Config("admin") ?? Tenant(Root, Src, SourceUsers) });
            Project.DestinationAuthConfigs.Add(new ProjectAuthConfig { Name = "destination", Enabled = true, AuthConfig = Google?.Config("admin") ?? Tenant(Root, Dst, DestinationUsers) });
            Project.WorkLoadOptions.User.SourcePermission = new ApiPermission { IsRequired = true, IsValidationDone = true, Value = true };
            Project.WorkLoadOptions.User.DestinationPermission = new ApiPermission { IsRequired = true, IsValidationDone = true, Value = true };
            var Repository = new Repository(Workspace);
            Repository.MasterRepo.ProjectRepo.Insert(Project);
            ProjectID = Project.ID;
            return (Workspace, Repository, Host.Client(Workspace));
        }

        private User AddUser(IRepository Repository, string Name, string Destination, bool Marked = true)
        {
            var User = new User { Name = Name, SourceEmailID = $"{Name}@{Src}", DestinationEmailID = Destination, MarkedForExecution = Marked, ProjectID = ProjectID };
            Repository.MasterRepo.UserRepo.Insert(User);
            return User;
        }

        /// <summary>
        /// Queues the job with this configuration and waits for its row to be Completed or Failed.
        /// </summary>
        internal static async Task<StandardJob> Run(HttpClient Client, string Workspace, StandardJobName Name, ResourceName Resource, HttpContent Body)
        {
            Assert.Equal(HttpStatusCode.Created, (await Client.PostAsync($"api/StandardJobs/{Name}/{Resource}", Body)).StatusCode);
            return await Finished(Workspace, Name, Resource);
        }

        internal static async Task<StandardJob> Finished(string Workspace, StandardJobName Name, ResourceName Resource)
        {
            for (var Until = DateTime.Now.AddSeconds(90); DateTime.Now < Until; await Task.Delay(100))
            {
                var Job = new Repository(Workspace).MasterRepo.StandardJobRepo.GetbyName(Name, Resource);
                if (Job.Status == JobStatus.Completed || Job.Status == JobStatus.Failed)
                    return Job;
            }
            throw new TimeoutException($"{Name}/{Resource} did not finish");
        }

        [Fact]
        public async Task UsersAndGroupsAreFetchedFromTheSourceIntoTheProject()
        {
            var (Workspace, Repository, Client) = Lay(new[] { "ann", "bob" }, new[] { "ann" });
            Root.Lay($"graph/{Src}/groups/sales/group.json", $"{{\"displayName\":\"Sales\",\"mail\":\"sales@{Src}\"}}");

            var Job = await Run(Client, Workspace, StandardJobName.FetchSourceResources, ResourceName.Users, ServiceHost.Json(new { }));

            Assert.True(Job.Status == JobStatus.Completed, Job.Error?.ErrorExceptionJson ?? Job.Error?.Message);
            var Users = Repository.MasterRepo.UserRepo.GetAll().OrderBy(x => x.SourceEmailID).ToList();
            Assert.Equal(new[] { $"ann@{Src}", $"bob@{Src}" }, Users.Select(x => x.SourceEmailID));
            Assert.Equal(new[] { "ann Lee", "bob Lee" }, Users.Select(x => x.Name));

            // The fetched users are the project's: marked through the controller, the jobs and the
            // validation status see them.
            await Client.PutAsync("api/Users/markForExecution", ServiceHost.Json(new { IsMarked = "true" }));
            Assert.Equal(2, (int)(await ServiceHost.Read(await Client.GetAsync("api/Users/validationstatus")))["ressult"]["selectedCount"]);
            Job = await Run(Client, Workspace, StandardJobName.ValidateResources, ResourceName.Users, ServiceHost.Json(new { }));
            Assert.Equal(2, Job.TotalWork);
            Assert.NotEqual(ResourceValidationStatus.None, Repository.MasterRepo.UserRepo.GetBySourceID($"ann@{Src}").ResourceValidationStatus);

            Job = await Run(Client, Workspace, StandardJobName.FetchSourceResources, ResourceName.Groups, ServiceHost.Json(new { }));
            Assert.Equal("Sales", Repository.MasterRepo.GroupRepo.GetBySourceID($"sales@{Src}").Name);
        }

        [Fact]
        public async Task CsvMappingsAreImportedIntoTheirResourcesDatabase()
        {
            var (Workspace, Repository, Client) = Lay(new string[0], new string[0]);

            var Job = await Run(Client, Workspace, StandardJobName.ImportResourceMappings, ResourceName.Users,
                Upload($"Src,Dst,Marked\r\nann@{Src},ann@{Dst},True\r\nbjörn@{Src},björn@{Dst},False\r\nbad row\r\n"));
            Assert.True(Job.Status == JobStatus.Completed, Job.Error?.ErrorExceptionJson ?? Job.Error?.Message);
            Assert.Equal(3, Job.CompletedWork);
            var Ann = Repository.MasterRepo.UserRepo.GetBySourceID($"ann@{Src}");
            Assert.Equal($"ann@{Dst}", Ann.DestinationEmailID);
            Assert.True(Ann.MarkedForExecution);
            // An address that is not all ASCII is read as it was written.
            Assert.False(Repository.MasterRepo.UserRepo.GetBySourceID($"björn@{Src}").MarkedForExecution);

            // Group rows have no destination column: a group keeps its address, in the Groups database.
            Job = await Run(Client, Workspace, StandardJobName.ImportResourceMappings, ResourceName.Groups, Upload($"Src,Marked\r\nsales@{Src},True\r\n"));
            Assert.True(Job.Status == JobStatus.Completed, Job.Error?.ErrorExceptionJson ?? Job.Error?.Message);
            var Sales = Repository.MasterRepo.GroupRepo.GetBySourceID($"sales@{Src}");
            Assert.Equal($"sales@{Src}", Sales.DestinationEmailID);
            Assert.True(Sales.MarkedForExecution);
            Assert.Null(Repository.MasterRepo.UserRepo.GetBySourceID($"sales@{Src}"));
        }

        [Fact]
        public async Task MarkedUsersAreValidatedOnBothTenants()
        {
            var (Workspace, Repository, Client) = Lay(new[] { "ann", "bob" }, new[] { "ann" });
            AddUser(Repository, "ann", $"ann@{Dst}");
            AddUser(Repository, "bob", $"bob@{Dst}");
            AddUser(Repository, "cid", $"cid@{Dst}", Marked: false);

            var Job = await Run(Client, Workspace, StandardJobName.ValidateResources, ResourceName.Users, ServiceHost.Json(new { }));

            Assert.True(Job.Status == JobStatus.Completed, Job.Error?.ErrorExceptionJson ?? Job.Error?.Message);
            Assert.Equal(2, Job.TotalWork);
            Assert.Equal(ResourceValidationStatus.Successfull, Repository.MasterRepo.UserRepo.GetBySourceID($"ann@{Src}").ResourceValidationStatus);
            // Bob has no destination mailbox; Cid, not marked, is not looked at.
            Assert.NotEqual(ResourceValidationStatus.Successfull, Repository.MasterRepo.UserRepo.GetBySourceID($"bob@{Src}").ResourceValidationStatus);
            Assert.Equal(ResourceValidationStatus.None, Repository.MasterRepo.UserRepo.GetBySourceID($"cid@{Src}").ResourceValidationStatus);
        }

        [Fact]
        public async Task AGoogleUserTheDirectoryLacksIsValidatedAsFailed()
        {
            using var Google = new GoogleDomain();
            Google.AddUser("ann", "{\"suspended\": false}");
            var (Workspace, Repository, Client) = Lay(null, null, Google);
            Repository.MasterRepo.UserRepo.Insert(new User { Name = "ann", SourceEmailID = Google.Email("ann"), DestinationEmailID = Google.Email("bob"), MarkedForExecution = true, ProjectID = ProjectID });

            var Job = await Run(Client, Workspace, StandardJobName.ValidateResources, ResourceName.Users, ServiceHost.Json(new { }));

            Assert.True(Job.Status == JobStatus.Completed, Job.Error?.ErrorExceptionJson ?? Job.Error?.Message);
            Assert.Equal(ResourceValidationStatus.Failed, Repository.MasterRepo.UserRepo.GetBySourceID(Google.Email("ann")).ResourceValidationStatus);
        }

        [Fact]
        public async Task MarkedUsersAreCreatedOnTheDestination()
        {
            var (Workspace, Repository, Client) = Lay(new[] { "ann", "bob", "cid", "dan" }, new[] { "bob" });
            AddUser(Repository, "ann", $"ann@{Dst}");
            AddUser(Repository, "bob", $"bob@{Dst}");
            AddUser(Repository, "cid", "not an address");
            AddUser(Repository, "dan", $"dan@{Dst}", Marked: false);

            var Job = await Run(Client, Workspace, StandardJobName.CreateResources, ResourceName.Users, ServiceHost.Json(new { }));

            Assert.True(Job.Status == JobStatus.Completed, Job.Error?.ErrorExceptionJson ?? Job.Error?.Message);
            Assert.Equal(3, Job.CompletedWork);
            // Ann is made with her source profile; Bob is there already; Cid has no address to make.
            var Ann = Repository.MasterRepo.UserRepo.GetBySourceID($"ann@{Src}");
            Assert.Equal(ResourceStatus.CreationSucessful, Ann.ResourceStatus);
            Assert.Contains("\"ann Lee\"", File.ReadAllText(Path.Combine(Root.Path, "graph", Dst, "users", $"ann@{Dst}", "user.json")));
            Assert.False(string.IsNullOrEmpty(Ann.DestinationInternalID));
            Assert.Equal(ResourceStatus.AlreadyExsist, Repository.MasterRepo.UserRepo.GetBySourceID($"bob@{Src}").ResourceStatus);
            Assert.Equal(ResourceStatus.CreationFailed, Repository.MasterRepo.UserRepo.GetBySourceID($"cid@{Src}").ResourceStatus);
            Assert.False(Directory.Exists(Path.Combine(Root.Path, "graph", Dst, "users", $"dan@{Dst}")));
        }

        [Fact]
        public async Task AMarkedTeamIsMadeUnderItsMappedName()
        {
            var (Workspace, Repository, Client) = Lay(new string[0], new string[0]);
            Root.Lay($"graph/{Src}/groups/sales/group.json", $"{{\"displayName\":\"Sales\",\"mail\":\"sales@{Src}\",\"mailNickname\":\"sales\",\"groupTypes\":[\"Unified\"]}}");
            Root.Lay($"graph/{Src}/groups/sales/team.json", "{\"displayName\":\"Sales\"}");
            Repository.MasterRepo.TeamRepo.Insert(new Team { Name = "Sales", SourceEmailID = $"sales@{Src}", SourceInternalID = "sales", DestinationEmailID = $"sales@{Dst}", DestinationName = "Sales Team", MarkedForExecution = true, ProjectID = ProjectID });

            var Job = await Run(Client, Workspace, StandardJobName.CreateResources, ResourceName.Teams, ServiceHost.Json(new { }));

            Assert.True(Job.Status == JobStatus.Completed, Job.Error?.ErrorExceptionJson ?? Job.Error?.Message);
            string Made = Repository.MasterRepo.TeamRepo.GetBySourceID($"sales@{Src}").DestinationInternalID;
            Assert.Contains("\"Sales Team\"", File.ReadAllText(Path.Combine(Root.Path, "graph", Dst, "groups", Made, "team.json")));
        }

        [Fact]
        public async Task TheSelectedTeamsMigrationIsMarkedComplete()
        {
            var (Workspace, Repository, Client) = Lay(new string[0], new string[0]);
            Root.Lay($"graph/{Dst}/groups/sales/group.json", $"{{\"displayName\":\"Sales\",\"mail\":\"sales@{Dst}\"}}");
            Root.Lay($"graph/{Dst}/groups/sales/team.json", "{\"teamCreationMode\":\"migration\"}");
            var Team = new Team { Name = "Sales", SourceEmailID = $"sales@{Src}", DestinationEmailID = $"sales@{Dst}", DestinationInternalID = "sales", MarkedForExecution = true };
            Repository.MasterRepo.TeamRepo.Insert(Team);
            Repository.MasterRepo.GroupRepo.Insert(new Group { Name = "Sales", SourceEmailID = $"sales@{Src}" });

            var Job = await Run(Client, Workspace, StandardJobName.MarkMigrationCompleted, ResourceName.Teams, ServiceHost.Json(new { SelectedResources = new[] { Team.ID } }));

            Assert.True(Job.Status == JobStatus.Completed, Job.Error?.ErrorExceptionJson ?? Job.Error?.Message);
            Team = Repository.MasterRepo.TeamRepo.GetByID(Team.ID);
            Assert.Equal(ResourceStatus.MigrationCompleted, Team.ResourceStatus);
            Assert.False(Team.MarkedForExecution);
            Assert.Equal(TeamStatus.MigrationCompleted, Repository.MasterRepo.GroupRepo.GetBySourceID($"sales@{Src}").TeamStatus);
            Assert.DoesNotContain("migration", File.ReadAllText(Path.Combine(Root.Path, "graph", Dst, "groups", "sales", "team.json")));
        }

        private static MultipartFormDataContent Upload(string Text)
        {
            return new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes(Text)), "CsvFile", "mapping.csv" } };
        }
    }
}
