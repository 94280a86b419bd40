using System;
using System.Net;
using System.Net.Sockets;
using PrinoVex.Web.Common;
using PrinoVex.Web.IMAP;
using Xunit;

namespace PrinoVex.Tests.MailProviders
{
    public class ImapProviderTests
    {
        // The IMAP sign-in checks the Chilkat licence before it connects; the stand-in's licence
        // check always refuses, so no connection is made to the server.
        [Fact]
        public void SignInRefusesAtTheLicenceCheckBeforeConnecting()
        {
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            try
            {
                var config = new AuthenticationConfig(AuthenticationType.IMAP).SetUserID("ann@example.com").SetPassword("secret")
                    .SetIMAP(new IMAPConfig { Url = "127.0.0.1", Port = ((IPEndPoint)server.LocalEndpoint).Port });
                var authenticator = new Authenticator();
                authenticator.Initialize(config);

                var refused = Assert.ThrowsAny<Exception>(() => authenticator.Authenticate());
                Assert.Equal("Chilkat Validation failed", refused.Message);
                Assert.False(authenticator.IsAuthenticated);
                Assert.Null(authenticator.Credential);
                Assert.False(server.Pending());
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
