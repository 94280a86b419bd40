using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;
using PrinoVex.Tests.DataProvider;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.ExecutionService;
using PrinoVex.Web.ExecutionService.Helpers;

namespace PrinoVex.Tests.ExecutionService
{
    /// <summary>
    /// The running program, with all its hosted services, over a fresh data folder; each test lays
    /// its own workspace (listed in Workspaces.json, its project in MasterDatabase.db) and talks to
    /// it through the WorkspaceName header. The background services only ever see workspaces that
    /// the tests lay.
    /// </summary>
    public sealed class ServiceHost : IDisposable
    {
        public readonly WebDataFolder Folder = new WebDataFolder();
        public readonly WebApplicationFactory<StartupInitializer> Factory;

        public ServiceHost()
        {
            Factory = new WebApplicationFactory<StartupInitializer>();
        }

        public string LayWorkspace(ProjectMode Mode = ProjectMode.Migration, ProviderType Source = ProviderType.Microsoft_Office365, ProviderType Destination = ProviderType.Microsoft_Office365)
        {
            string Name = Folder.NewWorkspace();
            new Repository(Name).MasterRepo.ProjectRepo.Insert(new Project { Name = Name, SourceType = Source, DestinationType = Destination, ProjectMode = Mode });
            WebDataFolder.List(Name, Mode.ToString());
            return Name;
        }

        /// <summary>
        /// A token as the service issues it: HMAC-SHA256 over the configured secret, with the
        /// configured issuer and the first user's audience, and that user's user_email claim.
        /// </summary>
        public static string Token()
        {
            var User = ConfigurationUtility.Configuration.Users[0];
            var Handler = new JwtSecurityTokenHandler();
            return Handler.WriteToken(Handler.CreateToken(new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[] { new Claim("user_email", User.Email) }),
                Issuer = ConfigurationUtility.Configuration.Auth.Issuer,
                Audience = User.GetAudience(),
                Expires = DateTime.UtcNow.AddMinutes(5),
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.ASCII.GetBytes(ConfigurationUtility.Configuration.Auth.Secret)), SecurityAlgorithms.HmacSha256Signature)
            }));
        }

        /// <summary>
        /// A client signed in for the workspace (no workspace: no WorkspaceName header).
        /// </summary>
        public HttpClient Client(string Workspace)
        {
            var Client = Factory.CreateClient();
            Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token());
            if (Workspace != null)
                Client.DefaultRequestHeaders.Add(StartupInitializer.WorkspaceHeader, Workspace);
            return Client;
        }

        public static StringContent Json(object Body) => new StringContent(JToken.FromObject(Body).ToString(), Encoding.UTF8, "application/json");

        public static async Task<JToken> Read(HttpResponseMessage Response) => JToken.Parse(await Response.Content.ReadAsStringAsync());

        public void Dispose()
        {
            Factory.Dispose();
            Folder.Dispose();
        }
    }
}
