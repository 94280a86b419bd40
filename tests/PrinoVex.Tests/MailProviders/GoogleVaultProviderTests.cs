using System;
using System.IO;
using Google.Apis.Auth.OAuth2;
using PrinoVex.Web.Common;
using PrinoVex.Web.GoogleVault;
using Xunit;

namespace PrinoVex.Tests.MailProviders
{
    [Collection(StandinRoot.Name)]
    public class GoogleVaultProviderTests : IDisposable
    {
        private readonly StandinRoot Root = new StandinRoot();

        // A Vault export signs in with the grant stored under TokenPath (no browser), then its
        // mail provider checks the mail library's licence before opening any archive: the licence
        // file beside the assembly is read and handed to the library, which refuses it.
        [Fact]
        public void InitializationRefusesAtTheLicenceCheck()
        {
            var tokenPath = Path.Combine(Root.Path, "token");
            Root.Lay("token/Google.Apis.Auth.OAuth2.Responses.TokenResponse-User",
                "{\"access_token\":\"a\",\"token_type\":\"Bearer\",\"expires_in\":3600,\"refresh_token\":\"r\",\"IssuedUtc\":\"" + DateTime.UtcNow.ToString("o") + "\"}");
            var config = new AuthenticationConfig(AuthenticationType.O_Auth).SetUserID("ann@example.com")
                .SetServiceAccount(new ServiceAccount { CertificateFile = new CertificateFile() })
                .SetFileSystem(new FileSystemConfig { FolderPath = Path.Combine(Root.Path, "exports") });
            config.OAuth = new OAuthConfig { ClientID = "client", Secretkey = "secret", TokenPath = tokenPath };
            config.ApplicationName = "PrinoVex";
            var authenticator = new Authenticator();
            authenticator.Initialize(config);
            Assert.True(authenticator.Authenticate());
            Assert.IsType<UserCredential>(authenticator.Credential);

            var licence = Path.Combine(Path.GetDirectoryName(typeof(EmailProvider).Assembly.Location), "unis000.dat");
            File.WriteAllBytes(licence, new byte[] { 1, 2, 3, 4 });
            try
            {
                var provider = new EmailProvider();
                provider.SetAuthenticator(authenticator);
                var refused = Assert.Throws<InvalidOperationException>(() => provider.Initialize());
                Assert.Contains("licence", refused.Message);
                Assert.Null(provider.PSTIterator);
            }
            finally
            {
                File.Delete(licence);
            }
        }

        public void Dispose() => Root.Dispose();
    }
}
