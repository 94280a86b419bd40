// Stand-in for the Microsoft identity platform's token endpoint and the Graph client's errors and
// result pages. No tenant can be reached here: the sign-in service issues, without a browser, an
// access token for a tenant that exists under <PRINOVEX_STANDIN_ROOT>/graph (see TenantStore.cs).
// No credential is checked: the tenant must exist, the client and scopes are taken as given. The
// token carries them, base64url-encoded JSON behind the prefix "standin.", and lasts one hour.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;

namespace Microsoft.Graph
{
    public class AccessToken
    {
        public string Token { get; set; }
        public DateTimeOffset ExpiresOn { get; set; }
        public string TenantId { get; set; }
        public string ClientId { get; set; }
        public string[] Scopes { get; set; }
    }

    public static class TokenEndpoint
    {
        private const string Prefix = "standin.";

        public static TimeSpan Lifetime { get; set; } = TimeSpan.FromHours(1);

        /// <summary>
        /// Client-credentials sign-in for the tenant (its directory name under graph/, or a domain
        /// of it). An unknown tenant is refused as the real endpoint refuses it, with 400.
        /// </summary>
        public static AccessToken AcquireToken(string tenant, string clientId, IEnumerable<string> scopes)
        {
            var store = TenantStore.Open(tenant, HttpStatusCode.BadRequest);
            var token = new AccessToken
            {
                TenantId = store.Name,
                ClientId = clientId,
                Scopes = scopes?.Where(s => !string.IsNullOrEmpty(s)).ToArray() ?? new string[0],
                ExpiresOn = DateTimeOffset.UtcNow + Lifetime,
            };
            token.Token = Prefix + Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(token, TenantStore.Json))
                .TrimEnd('=').Replace('+', '-').Replace('/', '_');
            return token;
        }

        /// <summary>The token's claims; a token that is not one of ours, or has expired, gives 401.</summary>
        internal static AccessToken Validate(string token)
        {
            AccessToken claims = null;
            try
            {
                if (token != null && token.StartsWith(Prefix, StringComparison.Ordinal))
                {
                    var body = token.Substring(Prefix.Length).Replace('-', '+').Replace('_', '/');
                    body = body.PadRight(body.Length + (4 - body.Length % 4) % 4, '=');
                    claims = JsonSerializer.Deserialize<AccessToken>(Convert.FromBase64String(body), TenantStore.Json);
                }
            }
            catch (Exception)
            {
                claims = null;
            }
            if (claims == null || string.IsNullOrEmpty(claims.TenantId))
                throw new ServiceException(HttpStatusCode.Unauthorized, "InvalidAuthenticationToken", "Access token validation failure.");
            if (claims.ExpiresOn <= DateTimeOffset.UtcNow)
                throw new ServiceException(HttpStatusCode.Unauthorized, "InvalidAuthenticationToken", "Lifetime validation failed, the token is expired.");
            return claims;
        }
    }

    public class ServiceException : Exception
    {
        public ServiceException(HttpStatusCode statusCode, string code, string message) : base(code + ": " + message)
        {
            StatusCode = statusCode;
            Code = code;
        }

        public HttpStatusCode StatusCode { get; }

        /// <summary>Graph's error code, e.g. "ErrorItemNotFound", "Request_ResourceNotFound".</summary>
        public string Code { get; }
    }

    /// <summary>One page of a collection; NextPageToken is null on the last page.</summary>
    public class CollectionPage<T> : List<T>
    {
        public CollectionPage(IEnumerable<T> items, string nextPageToken) : base(items)
        {
            NextPageToken = nextPageToken;
        }

        public string NextPageToken { get; }
    }
}
