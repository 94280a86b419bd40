using System;
using System.Diagnostics;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.IdentityModel.Tokens;
using PrinoVex.Web.ExecutionService;
using PrinoVex.Web.ExecutionService.Helpers;
using Xunit;

namespace PrinoVex.Tests.ExecutionService
{
    public class HealthCheckTests : IClassFixture<ServiceHost>
    {
        private readonly WebApplicationFactory<StartupInitializer> factory;

        public HealthCheckTests(ServiceHost host)
        {
            this.factory = host.Factory;
        }

        // A token as the service issues it: HMAC-SHA256 over the configured secret, with the
        // configured issuer and the user's audience.
        private static string Token(string secret)
        {
            var user = ConfigurationUtility.Configuration.Users[0];
            var descriptor = new SecurityTokenDescriptor
            {
                Issuer = ConfigurationUtility.Configuration.Auth.Issuer,
                Audience = user.GetAudience(),
                Expires = DateTime.UtcNow.AddMinutes(5),
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.ASCII.GetBytes(secret)), SecurityAlgorithms.HmacSha256Signature)
            };
            var handler = new JwtSecurityTokenHandler();
            return handler.WriteToken(handler.CreateToken(descriptor));
        }

        [Fact]
        public async Task HealthCheck_AnswersOnlyWithAValidToken()
        {
            HttpClient client = factory.CreateClient();
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("api/HealthCheck")).StatusCode);

            var request = new HttpRequestMessage(HttpMethod.Get, "api/HealthCheck");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token(ConfigurationUtility.Configuration.Auth.Secret));
            Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(request)).StatusCode);

            request = new HttpRequestMessage(HttpMethod.Get, "api/HealthCheck");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token("another-secret-of-thirty-two-or-more-characters"));
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.SendAsync(request)).StatusCode);
        }

        [Fact]
        public async Task TheProgramStopsWithoutWaitingForItsNextCommand()
        {
            using var Host = new ServiceHost();
            await Host.Factory.CreateClient().GetAsync("api/HealthCheck");

            var Stopping = Stopwatch.StartNew();
            await Host.Factory.DisposeAsync();
            Assert.True(Stopping.Elapsed < TimeSpan.FromSeconds(10), $"stopped in {Stopping.Elapsed}");
        }
    }
}
