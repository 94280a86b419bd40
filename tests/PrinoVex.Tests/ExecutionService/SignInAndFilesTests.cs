using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.ExecutionService;
using PrinoVex.Web.ExecutionService.Helpers;
using Xunit;

namespace PrinoVex.Tests.ExecutionService
{
    /// <summary>
    /// Sign-in, the mapping templates and the detailed report download through the running
    /// program.
    /// </summary>
    public class SignInAndFilesTests : IClassFixture<ServiceHost>
    {
        private readonly ServiceHost Host;

        public SignInAndFilesTests(ServiceHost Host)
        {
            this.Host = Host;
        }

        private static string InnerToken(string Email, string Secret)
        {
            var Handler = new JwtSecurityTokenHandler();
            return Handler.WriteToken(Handler.CreateToken(new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[] { new Claim("user_email", Email) }),
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.ASCII.GetBytes(Secret)), SecurityAlgorithms.HmacSha256Signature)
            }));
        }

        [Fact]
        public async Task SignInIssuesATokenOnlyToAConfiguredUser()
        {
            var Client = Host.Factory.CreateClient();
            string Secret = ConfigurationUtility.Configuration.Auth.Secret;
            string Email = ConfigurationUtility.Configuration.Users[0].Email;

            var Response = await Client.PostAsync("api/Authentication", ServiceHost.Json(new { token = InnerToken(Email.ToUpperInvariant(), Secret) }));
            Assert.Equal(HttpStatusCode.OK, Response.StatusCode);
            string Token = (string)(await ServiceHost.Read(Response))["jwtToken"];
            var Request = new HttpRequestMessage(HttpMethod.Get, "api/HealthCheck");
            Request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
            Assert.Equal(HttpStatusCode.OK, (await Client.SendAsync(Request)).StatusCode);

            Assert.Equal(HttpStatusCode.Unauthorized, (await Client.PostAsync("api/Authentication", ServiceHost.Json(new { token = InnerToken("nobody@example.org", Secret) }))).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await Client.PostAsync("api/Authentication", ServiceHost.Json(new { token = InnerToken(Email, Secret + "-other") }))).StatusCode);
        }

        [Fact]
        public async Task TheMappingTemplatesShipWithTheProgram()
        {
            var Client = Host.Client(Host.LayWorkspace(ProjectMode.Backup));

            foreach (var (Template, Header) in new[] { ("UserMapping", "SourceEmailID,DestinationEmailID,MarkedForExecution"), ("GroupMapping", "SourceEmailID,MarkedForExecution"), ("TeamMapping", "SourceEmailID,DestinationName"), ("SiteMapping", "SourceUrl,DestinationUrl,MarkedForExecution") })
            {
                var Response = await Client.GetAsync("api/Templates/" + Template);
                Assert.Equal(HttpStatusCode.OK, Response.StatusCode);
                Assert.Equal(Header, (await Response.Content.ReadAsStringAsync()).TrimEnd());
                Assert.Equal(Template.Replace("Mapping", "_mapping").ToLowerInvariant() + ".xlsx", Response.Content.Headers.ContentDisposition.FileName);
            }

            // A backup project's user template is its own file; one not in the data folder is refused.
            File.Delete(Path.Combine(Helper.GetAppDataFolderPath(), "BackupUserMappingTemplate.csv"));
            Assert.Equal(HttpStatusCode.BadRequest, (await Client.GetAsync("api/Templates/UserMapping")).StatusCode);
        }

        [Fact]
        public async Task TheDetailedReportIsDownloadedFromWhereItsJobWroteIt()
        {
            string Workspace = Host.LayWorkspace();
            var Client = Host.Client(Workspace);
            Assert.Equal(HttpStatusCode.BadRequest, (await Client.GetAsync("api/File/detailedexecutionreport/Users")).StatusCode);

            string Report = Path.Combine(Helper.GetAppDataFolderPath(), Workspace + "_report.zip");
            File.WriteAllText(Report, "report");
            new Repository(Workspace).MasterRepo.StandardJobRepo.Insert(new StandardJob
            {
                Name = StandardJobName.GenerateDetailedReport,
                ResourceName = ResourceName.Users,
                Status = JobStatus.Completed,
                JobConfiguration = new Newtonsoft.Json.Linq.JObject { ["ids"] = new Newtonsoft.Json.Linq.JArray(1), ["reportPath"] = Report }.ToString()
            });

            var Response = await Client.GetAsync("api/File/detailedexecutionreport/Users");
            Assert.Equal(HttpStatusCode.OK, Response.StatusCode);
            Assert.Equal("report", await Response.Content.ReadAsStringAsync());

            // Without a token the report is refused.
            var Anonymous = Host.Factory.CreateClient();
            Anonymous.DefaultRequestHeaders.Add(StartupInitializer.WorkspaceHeader, Workspace);
            Assert.Equal(HttpStatusCode.Unauthorized, (await Anonymous.GetAsync("api/File/detailedexecutionreport/Users")).StatusCode);
            File.Delete(Report);
        }
    }
}
