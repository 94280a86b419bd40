using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using Xunit;

namespace PrinoVex.Tests.ExecutionService
{
    /// <summary>
    /// The users, groups, teams and sites of a workspace through their controllers: listed a page
    /// at a time with their counts, counted by filter, exported as CSV, read, updated, patched and
    /// marked for execution; an unknown ID is answered 404.
    /// </summary>
    public class ResourceControllersTests : IClassFixture<ServiceHost>
    {
        private readonly ServiceHost Host;

        public ResourceControllersTests(ServiceHost Host)
        {
            this.Host = Host;
        }

        private static void Lay(IRepository Repository, string Kind)
        {
            foreach (var (Name, Marked) in new[] { ("ann", true), ("bob", false), ("cem", false) })
            {
                string Source = Name + "@src.example.org", Destination = Name + "@dst.example.org";
                switch (Kind)
                {
                    case "Users": Repository.MasterRepo.UserRepo.Insert(new User { Name = Name, SourceEmailID = Source, DestinationEmailID = Destination, MarkedForExecution = Marked }); break;
                    case "Groups": Repository.MasterRepo.GroupRepo.Insert(new Group { Name = Name, SourceEmailID = Source, DestinationEmailID = Destination, MarkedForExecution = Marked }); break;
                    case "Teams": Repository.MasterRepo.TeamRepo.Insert(new Team { Name = Name, SourceEmailID = Source, DestinationEmailID = Destination, MarkedForExecution = Marked }); break;
                    case "Sites": Repository.MasterRepo.SiteRepo.Insert(new Site { Name = Name, SourceEmailID = Source, SourceUrl = "https://src.example.org/sites/" + Name, DestinationUrl = "https://dst.example.org/sites/" + Name, MarkedForExecution = Marked }); break;
                }
            }
        }

        // Each controller names its list, counts, patched item and mark key its own way.
        [Theory]
        [InlineData("Users", "result", "paging", "resourceCount", "result", "IsMarked", "application/userlist.csv", "ann@src.example.org,TRUE")]
        [InlineData("Groups", "items", "pages", "counts", "group", "markForExecution", "application/grouplist.csv", "ann@src.example.org,TRUE")]
        [InlineData("Teams", "items", "pageinfo", "resourceCounts", "updatedTeam", "execute", "application/teamlist.csv", "ann@src.example.org")]
        [InlineData("Sites", "data", "paging", "resourceStats", "data", "markForExecution", "application/sitelist.csv", "https://src.example.org/sites/ann,https://dst.example.org/sites/ann,TRUE")]
        public async Task ResourcesAreListedCountedExportedReadUpdatedPatchedAndMarked(string Kind, string ListKey, string PagingKey, string CountsKey, string PatchKey, string MarkKey, string CsvType, string CsvRow)
        {
            string Workspace = Host.LayWorkspace();
            Lay(new Repository(Workspace), Kind);
            var Client = Host.Client(Workspace);

            // Each list has its own order when the request names none.
            var Page = await ServiceHost.Read(await Client.GetAsync($"api/{Kind}?PageNumber=1&PageSize=2"));
            Assert.Equal(new[] { "ann", "bob" }, Page[ListKey].Select(x => (string)x["name"]));
            Assert.Equal(3, (int)Page[PagingKey]["totalItems"]);
            Assert.Equal(1, (int)Page[CountsKey]["selectedResources"]);

            var Counts = await ServiceHost.Read(await Client.GetAsync($"api/{Kind}/count?FilterQuery=Name==bob"));
            Assert.Equal((3, 1, 1, 0), ((int)Counts["totalResources"], (int)Counts["selectedResources"], (int)Counts["totalResourcesForFilter"], (int)Counts["selectedResourcesForFilter"]));

            // The CSV export is told from the list by the request's content type.
            var Export = await Client.SendAsync(new HttpRequestMessage(HttpMethod.Get, $"api/{Kind}") { Content = new StringContent("", Encoding.UTF8, CsvType) });
            Assert.Equal(HttpStatusCode.OK, Export.StatusCode);
            var Rows = (await Export.Content.ReadAsStringAsync()).Split('\n').Select(r => r.TrimEnd('\r')).ToList();
            Assert.Contains(CsvRow, Rows);

            long ID = (long)Page[ListKey][0]["id"];
            var Item = (JObject)await ServiceHost.Read(await Client.GetAsync($"api/{Kind}/{ID}"));
            Assert.Equal("ann@src.example.org", (string)Item["sourceEmailID"]);
            Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync($"api/{Kind}/{ID + 100}")).StatusCode);

            Item["destinationEmailID"] = "ann.lee@dst.example.org";
            Assert.Equal(HttpStatusCode.OK, (await Client.PutAsync($"api/{Kind}/{ID}", new StringContent(Item.ToString(), Encoding.UTF8, "application/json"))).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await Client.PutAsync($"api/{Kind}/{ID + 100}", new StringContent(Item.ToString(), Encoding.UTF8, "application/json"))).StatusCode);

            var Patch = new StringContent("[{\"op\":\"replace\",\"path\":\"/Name\",\"value\":\"Ann Lee\"}]", Encoding.UTF8, "application/json-patch+json");
            var Patched = await Client.PatchAsync($"api/{Kind}/{ID}", Patch);
            Assert.Equal("Ann Lee", (string)(await ServiceHost.Read(Patched))[PatchKey]["name"]);
            Assert.Equal(HttpStatusCode.NotFound, (await Client.PatchAsync($"api/{Kind}/{ID + 100}", new StringContent("[]", Encoding.UTF8, "application/json-patch+json"))).StatusCode);

            var Stored = await ServiceHost.Read(await Client.GetAsync($"api/{Kind}/{ID}"));
            Assert.Equal(("Ann Lee", "ann.lee@dst.example.org"), ((string)Stored["name"], (string)Stored["destinationEmailID"]));

            // Marking takes every resource the filter matches.
            var Marked = await ServiceHost.Read(await Client.PutAsync($"api/{Kind}/markForExecution", ServiceHost.Json(new JObject { [MarkKey] = "true" })));
            Assert.Equal(3, (int)Marked["selectedResources"]);
            Marked = await ServiceHost.Read(await Client.PutAsync($"api/{Kind}/markForExecution?FilterQuery=Name==bob", ServiceHost.Json(new JObject { [MarkKey] = "false" })));
            Assert.Equal(2, (int)Marked["selectedResources"]);
        }

        // A body sent without its ID updates the resource the route names.
        [Theory]
        [InlineData("Users", "result")]
        [InlineData("Groups", "items")]
        [InlineData("Teams", "items")]
        [InlineData("Sites", "data")]
        public async Task AnUpdateWritesTheResourceOfTheRoute(string Kind, string ListKey)
        {
            string Workspace = Host.LayWorkspace();
            Lay(new Repository(Workspace), Kind);
            var Client = Host.Client(Workspace);
            long ID = (long)(await ServiceHost.Read(await Client.GetAsync($"api/{Kind}?PageNumber=1&PageSize=1")))[ListKey][0]["id"];
            var Item = (JObject)await ServiceHost.Read(await Client.GetAsync($"api/{Kind}/{ID}"));
            Item.Remove("id");
            Item["name"] = "Ann Lee";

            Assert.Equal(HttpStatusCode.OK, (await Client.PutAsync($"api/{Kind}/{ID}", new StringContent(Item.ToString(), Encoding.UTF8, "application/json"))).StatusCode);
            Assert.Equal("Ann Lee", (string)(await ServiceHost.Read(await Client.GetAsync($"api/{Kind}/{ID}")))["name"]);
            Assert.Equal(3, (int)(await ServiceHost.Read(await Client.GetAsync($"api/{Kind}/count")))["totalResources"]);
        }

        [Fact]
        public async Task AUsersDataIsResetOnlyWhenItsExecutionIsNotRunning()
        {
            string Workspace = Host.LayWorkspace();
            var Repository = new Repository(Workspace);
            Repository.MasterRepo.UserRepo.Insert(new User { Name = "ann", SourceEmailID = "ann@src.example.org", OverallStatus = ExecutionStatus.Inprogress });
            Repository.MasterRepo.UserRepo.Insert(new User { Name = "bob", SourceEmailID = "bob@src.example.org", OverallStatus = ExecutionStatus.Completed });
            var Client = Host.Client(Workspace);

            Assert.Equal(HttpStatusCode.BadRequest, (await Client.PutAsync("api/Users/reset?UserEmailID=ann@src.example.org", null)).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await Client.PutAsync("api/Users/reset?UserEmailID=bob@src.example.org", null)).StatusCode);
            Assert.Equal(ExecutionStatus.Pending, Repository.MasterRepo.UserRepo.GetBySourceID("bob@src.example.org").OverallStatus);
        }
    }
}
