using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using Xunit;

namespace PrinoVex.Tests.ExecutionService
{
    /// <summary>
    /// Live processing through the running program, on two Microsoft 365 tenants laid in the Graph
    /// stand-in: each user is validated on both tenants, marked when it passes, and the execution
    /// job is created once; the status of each user is read back.
    /// </summary>
    [Collection(StandinRoot.Name)]
    public class LiveProcessingTests : IClassFixture<ServiceHost>, IDisposable
    {
        private readonly ServiceHost Host;
        private readonly StandinRoot Root = new StandinRoot();

        public LiveProcessingTests(ServiceHost Host)
        {
            this.Host = Host;
        }

        public void Dispose() => Root.Dispose();

        private AuthenticationConfig Tenant(string Domain, params string[] Users)
        {
            foreach (var User in Users)
                Directory.CreateDirectory(Path.Combine(Root.Path, "graph", Domain, "users", User));
            return new AuthenticationConfig(AuthenticationType.ServiceAccount).SetAdminID("admin@" + Domain).SetUserID("admin@" + Domain).SetDomainName(Domain);
        }

        [Fact]
        public async Task UsersAreValidatedMarkedAndHandedToExecution()
        {
            string Source = "s" + Guid.NewGuid().ToString("N").Substring(0, 10) + ".example.org", Destination = "d" + Guid.NewGuid().ToString("N").Substring(0, 10) + ".example.org";
            string Workspace = Host.Folder.NewWorkspace();
            var Project = new Project { Name = Workspace, SourceType = ProviderType.Microsoft_Office365, DestinationType = ProviderType.Microsoft_Office365, ProjectMode = ProjectMode.Migration };
            Project.SourceAuthConfigs.Add(Handler.HandlerRunTests.Validated(Tenant(Source, "admin@" + Source, "ann@" + Source)));
            Project.DestinationAuthConfigs.Add(Handler.HandlerRunTests.Validated(Tenant(Destination, "admin@" + Destination, "ann@" + Destination)));
            // The project requires the user on both sides, and its own platform check is done.
            Project.WorkLoadOptions.User.SourcePermission = new ApiPermission { IsRequired = true, IsValidationDone = true, Value = true };
            Project.WorkLoadOptions.User.DestinationPermission = new ApiPermission { IsRequired = true, IsValidationDone = true, Value = true };
            var Repository = new Repository(Workspace);
            Repository.MasterRepo.ProjectRepo.Insert(Project);
            // Ann is on both tenants; Bob is on neither.
            foreach (var Name in new[] { "ann", "bob" })
                Repository.MasterRepo.UserRepo.Insert(new User { Name = Name, SourceEmailID = Name + "@" + Source, DestinationEmailID = Name + "@" + Destination, ProjectID = Project.ID });
            var Client = Host.Client(Workspace);
            string[] IDs = { "ann@" + Source, "bob@" + Source, "zed@" + Source };

            var Started = await ServiceHost.Read(await Client.PostAsync("api/LiveProcessing/startexecution", ServiceHost.Json(IDs)));
            Assert.Equal(new[] { "Resource marked for execution", "Resource validation Failed", "No Matching ResourceID Found" },
                Started["identifiedResourceId"].Select(x => (string)x["status"]));

            var Ann = new Repository(Workspace).MasterRepo.UserRepo.GetBySourceID("ann@" + Source);
            Assert.True(Ann.MarkedForExecution);
            // The destination address is the one mapped, and no user is activated here: the
            // licence gate of the execution activates it.
            Assert.Equal("ann@" + Destination, Ann.DestinationEmailID);
            Assert.NotEqual(ActivationStatus.Activated, Ann.ActivationState);
            Assert.False(new Repository(Workspace).MasterRepo.UserRepo.GetBySourceID("bob@" + Source).MarkedForExecution);
            Assert.NotNull(new Repository(Workspace).MasterRepo.StandardJobRepo.GetbyName(StandardJobName.StartExecution, ResourceName.Everyone));
            // That job runs the marked users; this route needs a licence, and the gate refuses Ann.
            for (var Until = DateTime.Now.AddSeconds(60); Ann.ActivationState != ActivationStatus.ActivationFailed && DateTime.Now < Until; await Task.Delay(100))
                Ann = new Repository(Workspace).MasterRepo.UserRepo.GetBySourceID("ann@" + Source);
            Assert.Equal(ActivationStatus.ActivationFailed, Ann.ActivationState);

            // Ann, marked and not stopped, is not taken again.
            Started = await ServiceHost.Read(await Client.PostAsync("api/LiveProcessing/startexecution", ServiceHost.Json(IDs.Take(1))));
            Assert.Equal("Resource already marked for execution", (string)Started["identifiedResourceId"][0]["status"]);

            var Status = await ServiceHost.Read(await Client.PostAsync("api/LiveProcessing/getexecutionstatus", ServiceHost.Json(IDs)));
            Assert.Equal("No Matching ResourceID Found", (string)Status["identifiedResourceId"][2]["status"]);
            Assert.Equal(Ann.OverallStatus.ToString(), (string)Status["identifiedResourceId"][0]["status"]);

            // The validation status counts the users' workload options: Bob, marked by hand, is
            // the one not valid.
            await Client.PutAsync("api/Users/markForExecution?FilterQuery=Name==bob", ServiceHost.Json(new { IsMarked = "true" }));
            var Validation = await ServiceHost.Read(await Client.GetAsync("api/Users/validationstatus"));
            Assert.False((bool)Validation["allValid"]);
            Assert.Equal(new[] { "bob@" + Source }, Validation["badResourcesEmailIDs"].Select(x => (string)x));

            // At most ten users a request.
            var TooMany = await Client.PostAsync("api/LiveProcessing/startexecution", ServiceHost.Json(Enumerable.Range(0, 11).Select(i => i + "@" + Source)));
            Assert.Equal(HttpStatusCode.BadRequest, TooMany.StatusCode);
        }
    }
}
