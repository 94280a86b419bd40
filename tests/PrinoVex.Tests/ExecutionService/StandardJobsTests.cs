using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.ExecutionService;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace PrinoVex.Tests.ExecutionService
{
    /// <summary>
    /// Standard jobs through the running program: a job is stored and queued, read back by its ID
    /// and by its name, and a CSV mapping is taken in as the import job's input.
    /// </summary>
    public class StandardJobsTests : IClassFixture<ServiceHost>
    {
        private readonly ServiceHost Host;

        public StandardJobsTests(ServiceHost Host)
        {
            this.Host = Host;
        }

        [Fact]
        public async Task AJobIsCreatedAndReadBackByIdAndByName()
        {
            string Workspace = Host.LayWorkspace();
            var Client = Host.Client(Workspace);

            var Created = await Client.PostAsync("api/StandardJobs/GenerateDetailedReport/Users", ServiceHost.Json(new { ids = new[] { 1 } }));
            Assert.Equal(HttpStatusCode.Created, Created.StatusCode);
            var Job = (await ServiceHost.Read(Created))["job"];
            Assert.Equal("GenerateDetailedReport", (string)Job["name"]);
            long ID = (long)Job["id"];
            Assert.True(ID > 0);

            // The stored job carries the body as its configuration.
            var Stored = new Repository(Workspace).MasterRepo.StandardJobRepo.GetByID(ID);
            Assert.Equal(StandardJobName.GenerateDetailedReport, Stored.Name);
            Assert.Equal(ResourceName.Users, Stored.ResourceName);
            Assert.Contains("\"ids\"", Stored.JobConfiguration);

            var ById = await Client.GetAsync($"api/StandardJobs/{ID}");
            Assert.Equal(HttpStatusCode.OK, ById.StatusCode);
            Assert.Equal(ID, (long)(await ServiceHost.Read(ById))["job"]["id"]);

            var ByName = await Client.GetAsync("api/StandardJobs/GenerateDetailedReport/Users");
            Assert.Equal(ID, (long)(await ServiceHost.Read(ByName))["job"]["id"]);

            // Unknown jobs are answered 404.
            Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync($"api/StandardJobs/{ID + 1000}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync("api/StandardJobs/GenerateDetailedReport/Sites")).StatusCode);
        }

        [Fact]
        public async Task AJobNeedsTheWorkspaceHeaderAndItsProject()
        {
            var Response = await Host.Client(null).GetAsync("api/StandardJobs/1");
            Assert.Equal(HttpStatusCode.BadRequest, Response.StatusCode);
            Assert.Equal((int)Web.ExecutionService.Model.ErrorCode.MissingHttpHeader, (int)(await ServiceHost.Read(Response))["ErrorCode"]);

            // A workspace without a project takes no job.
            var Empty = Host.Client(Host.Folder.NewWorkspace());
            Assert.Equal(HttpStatusCode.NotFound, (await Empty.PostAsync("api/StandardJobs/FetchSourceResources/Users", ServiceHost.Json(new { }))).StatusCode);
        }

        [Fact]
        public async Task ACsvMappingIsTakenInAsTheImportJobsInput()
        {
            string Workspace = Host.LayWorkspace();
            var Client = Host.Client(Workspace);
            string Csv = "Src,Dst,Marked\r\na@src.example.org,a@dst.example.org,TRUE\r\n";

            var Response = await Client.PostAsync("api/StandardJobs/ImportResourceMappings/Users", Upload(Csv, "users.csv"));
            Assert.Equal(HttpStatusCode.Created, Response.StatusCode);
            Assert.Equal("ImportResourceMappings", (string)(await ServiceHost.Read(Response))["job"]["name"]);
            Assert.Equal(Csv, File.ReadAllText(Path.Combine(Helper.GetAppDataFolderPath(), "CSVImports", "ImportResourceMappings.csv")));
            Assert.NotNull(new Repository(Workspace).MasterRepo.StandardJobRepo.GetbyName(StandardJobName.ImportResourceMappings, ResourceName.Users));

            // Only a .csv file is taken, and not an empty one.
            Assert.Equal(HttpStatusCode.BadRequest, (await Client.PostAsync("api/StandardJobs/ImportResourceMappings/Users", Upload(Csv, "users.xlsx"))).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await Client.PostAsync("api/StandardJobs/ImportResourceMappings/Users", Upload("", "users.csv"))).StatusCode);
        }

        [Fact]
        public async Task TheUploadedCsvIsClosedBeforeItsImportIsQueued()
        {
            // The command is taken off the queue here, in place of the service's loop, and the CSV
            // opened at once, as the import opens it; the taker waits before each upload, as the
            // loop does. A file still open is caught only now and then, so this runs 60 times.
            using var Factory = Host.Factory.WithWebHostBuilder(Builder => Builder.ConfigureServices(Services =>
                Services.Remove(Services.Single(x => x.ImplementationType == typeof(ExecutionHandlerService)))));
            var Client = Factory.CreateClient();
            Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", ServiceHost.Token());
            Client.DefaultRequestHeaders.Add(StartupInitializer.WorkspaceHeader, Host.LayWorkspace());
            var Queue = Factory.Services.GetRequiredService<HandlerCommandQueue<HandlerCommand>>();
            for (int Round = 0; Round < 60; Round++)
            {
                var Opened = Task.Run(() =>
                {
                    // Commands that the schedules of other tests' workspaces queue here are passed over.
                    while (Queue.getTopElement().Parameters.StandardJobName != StandardJobName.ImportResourceMappings) { }
                    File.OpenRead(Path.Combine(Helper.GetAppDataFolderPath(), "CSVImports", "ImportResourceMappings.csv")).Dispose();
                });
                await Task.Delay(5);
                Assert.Equal(HttpStatusCode.Created, (await Client.PostAsync("api/StandardJobs/ImportResourceMappings/Users", Upload("Src,Dst,Marked\r\n", "users.csv"))).StatusCode);
                await Opened;
            }
        }

        private static MultipartFormDataContent Upload(string Text, string FileName)
        {
            return new MultipartFormDataContent { { new ByteArrayContent(Encoding.ASCII.GetBytes(Text)), "CsvFile", FileName } };
        }
    }
}
