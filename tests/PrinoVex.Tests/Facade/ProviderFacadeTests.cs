using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PrinoVex.Tests.Google;
using PrinoVex.Tests.MailProviders;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.ElasticSearch;
using PrinoVex.Web.ExecutionService.Utility;
using Xunit;

namespace PrinoVex.Tests.Facade
{
    /// <summary>
    /// A project's users fetched as the execution service fetches them: the facade of the
    /// project's provider type, signed in with the project's config, reads every page of users
    /// from what the stand-ins hold.
    /// </summary>
    [Collection(StandinRoot.Name)]
    public class ProviderFacadeTests : IDisposable
    {
        readonly StandinRoot Root = new StandinRoot();
        readonly List<IDisposable> Servers = new List<IDisposable>();
        static readonly string[] Users = { "ann@example.com", "bob@example.com" };

        public void Dispose()
        {
            Servers.Reverse();
            Servers.ForEach(Server => Server.Dispose());
            Root.Dispose();
        }

        // IMAP signs in through Chilkat and Google Vault's providers start with Aspose's licence
        // check: neither licence can be had, so those projects are refused. PST lists its users
        // from the folder's names and meets Aspose only when a mailbox is opened.
        [Theory]
        [InlineData(ProviderType.FileSystem, null)]
        [InlineData(ProviderType.MBOX, null)]
        [InlineData(ProviderType.PST, null)]
        [InlineData(ProviderType.Google_GSuite, null)]
        [InlineData(ProviderType.Microsoft_Office365, null)]
        [InlineData(ProviderType.Microsoft_Exchange, null)]
        [InlineData(ProviderType.Elasticsearch, null)]
        [InlineData(ProviderType.IBM_LotusNotes, null)]
        [InlineData(ProviderType.IMAP, "Chilkat Validation failed")]
        [InlineData(ProviderType.Google_GVault, "licence")]
        public void ReadsTheUsersOfAProjectsProvider(ProviderType Type, string Refusal)
        {
            var Config = Project(Type, out var Expected);
            if (Refusal != null)
            {
                var Refused = Assert.ThrowsAny<Exception>(() => ProviderFacadesUtil.GetInitializedProviderFacade(Config, Type));
                Assert.Contains(Refusal, (Refused.InnerException ?? Refused).Message);
                return;
            }
            var Facade = ProviderFacadesUtil.GetInitializedProviderFacade(Config, Type);

            var Read = ProviderFacadesUtil.GetResources<UserItem>(Facade, ResourceName.UserResource);

            Assert.Equal(Expected, Read.Select(User => User.UserEmailID).OrderBy(Email => Email, StringComparer.Ordinal));
        }

        /// <summary>Lays the users of a project of this type and gives the project's sign-in.</summary>
        AuthenticationConfig Project(ProviderType Type, out string[] Expected)
        {
            Expected = Users;
            string Folder = Path.Combine(Root.Path, "folders");
            switch (Type)
            {
                case ProviderType.FileSystem:
                case ProviderType.MBOX:
                case ProviderType.PST:
                    foreach (var Name in Users.Append("not-a-user"))
                        Directory.CreateDirectory(Path.Combine(Folder, Name));
                    if (Environment.GetEnvironmentVariable("PRINOVEX_APPDATA") == null)
                        Environment.SetEnvironmentVariable("PRINOVEX_APPDATA", Path.Combine(Path.GetTempPath(), "prinovex-tests-" + Guid.NewGuid()));
                    var FolderConfig = new AuthenticationConfig(AuthenticationType.BasicAuth).SetUserID(Users[0])
                        .SetAuthenticationMode(Type == ProviderType.MBOX ? AuthenticationMode.Basic : Type == ProviderType.PST ? AuthenticationMode.PST : AuthenticationMode.FileSystemRead)
                        .SetFileSystem(new FileSystemConfig { FolderPath = Folder });
                    FolderConfig.WorkSpaceName = "facade-" + Guid.NewGuid();
                    return FolderConfig;
                case ProviderType.Google_GSuite:
                    var Google = new GoogleDomain();
                    Servers.Add(Google);
                    foreach (var Name in new[] { "ann", "bob" })
                        Google.AddUser(Name, "{\"name\": {\"givenName\": \"" + Name + "\"}}");
                    Expected = new[] { "admin", "ann", "bob" }.Select(Google.Email).ToArray();
                    return Google.Config("admin");
                case ProviderType.Microsoft_Office365:
                    string Tenant = "t" + Guid.NewGuid().ToString("N").Substring(0, 12) + ".example.org";
                    foreach (var Name in Users)
                        Directory.CreateDirectory(Path.Combine(Root.Path, "graph", Tenant, "users", Name));
                    return new AuthenticationConfig(AuthenticationType.ServiceAccount).SetAdminID("admin@" + Tenant).SetUserID("admin@" + Tenant).SetDomainName(Tenant);
                case ProviderType.Microsoft_Exchange:
                    var Directory_ = new DirectoryServer(string.Concat(Users.Select(Email => Email.Split('@')[0]).Select(Name =>
                        $"dn: cn={Name},dc=example,dc=com\nobjectClass: user\ncn: {Name}\nsn: {Name}\nobjectCategory: cn=Person,dc=example,dc=com\nproxyAddresses: SMTP:{Name}@example.com\n\n")));
                    Servers.Add(Directory_);
                    Directory.CreateDirectory(Path.Combine(Root.Path, "ews", Users[0]));
                    var ExchangeConfig = new AuthenticationConfig(AuthenticationType.ServiceAccountBased)
                        .SetUserID(Users[0]).SetAdminID("cn=admin,dc=example,dc=com").SetPassword("secret");
                    ExchangeConfig.ExchangeServer = new ExchangeServerConfig { ServerIP = "127.0.0.1", ActiveDirectoryIP = Directory_.Address, ExchangeServerVersion = ExchangeServerVersion.EXCHANGE2016 };
                    return ExchangeConfig;
                case ProviderType.Elasticsearch:
                    const long CaseID = 7;
                    Root.Lay("case/case-server.json", new JObject
                    {
                        ["Users"] = new JArray(new JObject { ["LoginID"] = "MigratorApi", ["PasswordHash"] = "<API_PASSCODE>" }),
                        ["Collections"] = new JObject
                        {
                            ["cases"] = new JArray(new JObject { ["ID"] = CaseID, ["Name"] = "Migration" }),
                            [$"cases/{CaseID}/custodians"] = new JArray(Users.Select((Email, i) => new JObject { ["ID"] = i + 1, ["Name"] = Email, ["EmailAddress"] = Email }))
                        }
                    }.ToString());
                    var Cases = CaseServer.CaseServerHost.Build(new[] { "--Port", "0" });
                    Cases.StartAsync().Wait();
                    Servers.Add(new Cleanup(() => Cases.StopAsync().Wait()));
                    // The proxy keeps the first sign-in's token for the process; this case server
                    // gives its own.
                    typeof(MailXaminerProxy).GetProperty(nameof(MailXaminerProxy.AuthToken)).SetValue(null, null);
                    if (Environment.GetEnvironmentVariable("PRINOVEX_APPDATA") == null)
                        Environment.SetEnvironmentVariable("PRINOVEX_APPDATA", Path.Combine(Path.GetTempPath(), "prinovex-tests-" + Guid.NewGuid()));
                    var SearchConfig = new AuthenticationConfig().SetUserID(Users[0]);
                    SearchConfig.MailXaminer = new MailXaminer { MailXaminerServerUrl = Cases.Urls.First() + "/api", CaseID = CaseID };
                    return SearchConfig;
                case ProviderType.IBM_LotusNotes:
                    // An NSF-file project: its users are those of the folder's user mapping.
                    Root.Lay("nsf/NSFUserMapping.csv", "Email,InternalID\n" + string.Concat(Users.Select(Email => Email + ",CN=" + Email + "\n")));
                    if (Environment.GetEnvironmentVariable("PRINOVEX_APPDATA") == null)
                        Environment.SetEnvironmentVariable("PRINOVEX_APPDATA", Path.Combine(Path.GetTempPath(), "prinovex-tests-" + Guid.NewGuid()));
                    var NotesConfig = new AuthenticationConfig(AuthenticationType.BasicAuth).SetUserID(Users[0]).SetAdminID(Users[0]).SetPassword("secret")
                        .SetFileSystem(new FileSystemConfig { FolderPath = Path.Combine(Root.Path, "nsf") });
                    NotesConfig.ExchangeServer = new ExchangeServerConfig();
                    return NotesConfig;
                case ProviderType.IMAP:
                    return new AuthenticationConfig(AuthenticationType.IMAP).SetUserID(Users[0]).SetPassword("secret")
                        .SetIMAP(new IMAPConfig { Url = "127.0.0.1", Port = 993 });
                case ProviderType.Google_GVault:
                    // A stored grant signs in without a browser; the licence file beside the
                    // provider is read and handed to the mail library, which refuses it.
                    Root.Lay("token/Google.Apis.Auth.OAuth2.Responses.TokenResponse-User",
                        "{\"access_token\":\"a\",\"token_type\":\"Bearer\",\"expires_in\":3600,\"refresh_token\":\"r\",\"IssuedUtc\":\"" + DateTime.UtcNow.ToString("o") + "\"}");
                    string Licence = Path.Combine(Path.GetDirectoryName(typeof(PrinoVex.Web.GoogleVault.UserProvider).Assembly.Location), "unis000.dat");
                    File.WriteAllBytes(Licence, new byte[] { 1, 2, 3, 4 });
                    Servers.Add(new Cleanup(() => File.Delete(Licence)));
                    var VaultConfig = new AuthenticationConfig(AuthenticationType.O_Auth).SetUserID(Users[0])
                        .SetServiceAccount(new ServiceAccount { CertificateFile = new CertificateFile() })
                        .SetFileSystem(new FileSystemConfig { FolderPath = Path.Combine(Root.Path, "exports") });
                    VaultConfig.OAuth = new OAuthConfig { ClientID = "client", Secretkey = "secret", TokenPath = Path.Combine(Root.Path, "token") };
                    return VaultConfig;
            }
            throw new ArgumentOutOfRangeException(nameof(Type));
        }

        sealed class Cleanup : IDisposable
        {
            readonly Action Action;
            public Cleanup(Action Action) => this.Action = Action;
            public void Dispose() => Action();
        }
    }
}
