// Stand-in for Google's OAuth 2.0 token service (none can be reached here): a loopback server that
// answers the JWT-bearer grant a service-account credential sends (Google.Apis.Auth posts it to the
// credential's token server URL), so that sign-in needs neither a browser nor Google.
//
// Start: dotnet run --project stubs/GoogleSignIn -- --Port 5090     (Port 0 takes a free port)
// The token URL is then http://127.0.0.1:<port>/token. A service account may sign in when its
// certificate (DER or PEM, the public half of the key it signs with) is at
//   <PRINOVEX_STANDIN_ROOT>/google/serviceaccounts/<service account id>.cer
// The assertion's signature (RS256) must verify with it, it must not have expired, it must ask for
// scopes, and the user it acts for (sub) must be a user of the local directory
// (<root>/google/<domain>/users/<local part>/). The answer is a fresh bearer token for an hour.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace GoogleSignIn
{
    public static class GoogleSignInHost
    {
        /// <summary>Builds the server; setting: Port (default 5090).</summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            int port = builder.Configuration.GetValue("Port", 5090);
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
            var app = builder.Build();
            app.MapPost("/token", Token);
            return app;
        }

        public static void Main(string[] args) => Build(args).Run();

        private static string GoogleRoot
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("PRINOVEX_STANDIN_ROOT");
                return Path.Combine(string.IsNullOrEmpty(root) ? Path.Combine(Path.GetTempPath(), "prinovex-standin") : root, "google");
            }
        }

        private static async Task<IResult> Token(HttpRequest request)
        {
            if (!request.HasFormContentType)
                return Refuse("invalid_request", "The request must be a form.");
            var form = await request.ReadFormAsync();
            if (form["grant_type"] != "urn:ietf:params:oauth:grant-type:jwt-bearer")
                return Refuse("unsupported_grant_type", "Only the JWT-bearer grant of service accounts is served here.");
            string[] parts = form["assertion"].ToString().Split('.');
            JsonElement header, claims;
            byte[] signature;
            try
            {
                if (parts.Length != 3)
                    throw new FormatException();
                header = JsonDocument.Parse(Base64Url(parts[0])).RootElement;
                claims = JsonDocument.Parse(Base64Url(parts[1])).RootElement;
                signature = Base64Url(parts[2]);
            }
            catch (Exception ex) when (ex is FormatException || ex is JsonException)
            {
                return Refuse("invalid_grant", "Invalid JWT: the assertion is not a signed JWT.");
            }
            if (Text(header, "alg") != "RS256")
                return Refuse("invalid_grant", "Invalid JWT: only RS256 is taken.");

            string issuer = Text(claims, "iss");
            string certificateFile = issuer == null || issuer.IndexOfAny(new[] { '/', '\\' }) >= 0 || issuer.StartsWith(".")
                ? null : Path.Combine(GoogleRoot, "serviceaccounts", issuer + ".cer");
            if (certificateFile == null || !File.Exists(certificateFile))
                return Refuse("invalid_client", "The service account " + issuer + " is not known.");
            byte[] certificateBytes = File.ReadAllBytes(certificateFile);
            string certificateText = Encoding.ASCII.GetString(certificateBytes);
            using (var certificate = certificateText.Contains("-----BEGIN CERTIFICATE-----")
                ? X509Certificate2.CreateFromPem(certificateText) : X509CertificateLoader.LoadCertificate(certificateBytes))
            using (var key = certificate.GetRSAPublicKey())
            {
                if (key == null || !key.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                    return Refuse("invalid_grant", "Invalid JWT Signature.");
            }

            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            if (!claims.TryGetProperty("exp", out var exp) || !exp.TryGetInt64(out long expires) || expires < now
                || !claims.TryGetProperty("iat", out var iat) || !iat.TryGetInt64(out long issued) || issued > now + 300 || expires - issued > 3600)
                return Refuse("invalid_grant", "Invalid JWT: Token must be a short-lived token (60 minutes) and in a reasonable timeframe.");
            if (string.IsNullOrWhiteSpace(Text(claims, "scope")))
                return Refuse("invalid_scope", "The assertion asks for no scope.");
            string user = Text(claims, "sub");
            if (user != null)
            {
                int at = user.LastIndexOf('@');
                if (at <= 0 || user.IndexOfAny(new[] { '/', '\\' }) >= 0
                    || !Directory.Exists(Path.Combine(GoogleRoot, user.Substring(at + 1).ToLowerInvariant(), "users", user.Substring(0, at).ToLowerInvariant())))
                    return Refuse("invalid_grant", "Invalid email or User ID");
            }
            return Results.Json(new
            {
                access_token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_'),
                expires_in = 3600,
                token_type = "Bearer"
            });
        }

        private static string Text(JsonElement element, string name)
        {
            return element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
        }

        private static byte[] Base64Url(string text)
        {
            string base64 = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }

        private static IResult Refuse(string error, string description)
        {
            return Results.Json(new { error, error_description = description }, statusCode: 400);
        }
    }
}
