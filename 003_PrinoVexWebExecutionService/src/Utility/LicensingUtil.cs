/*
 * Reads activation codes as JWTs and builds the requests sent to the licensing service.
 * IsActivationCodeValid checks the token's pid claim against the product IDs allowed for a project
 * mode. The request builders take the pid and oid claims from the same kind of token, set the
 * configured user agent, and for the quota and domain lookups pass an auth token in the
 * Authorization header. GetAuthenticationRequest posts the project's app token to the
 * /auth/profile endpoint.
 */
using Newtonsoft.Json;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.ExecutionHandler;
using PrinoVex.Web.ExecutionService.Helpers;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using System.Text;

namespace PrinoVex.Web.ExecutionService.Utility
{
    public static class LicensingUtil
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsActivationCodeValid(string code, ProjectMode projectMode, ProjectUIMode projectUIMode)
        {
            try
            {
                var handler = new JwtSecurityTokenHandler();
                // ReadToken only parses the string; a value that is not a well-formed JWT makes it
                // throw, and the catch turns that into false.
                var jwtToken = handler.ReadToken(code) as JwtSecurityToken;

                if (jwtToken == null)
                    return false;

                // A missing pid claim passes null to Int64.Parse, which throws, and a non-numeric
                // value throws as well; both end in the catch returning false.
                long productID = System.Int64.Parse(jwtToken.Claims.FirstOrDefault(claim => claim.Type == "pid")?.Value);

                switch (projectMode)
                {
                    case ProjectMode.Export:
                        return productID == 270L || productID == 271L || productID == 272L;

                    case ProjectMode.Import:
                    case ProjectMode.CloudImport:
                        // Import and CloudImport accept the same single product ID for every
                        // listed UI mode; any UI mode not listed is rejected.
                        switch (projectUIMode)
                        {
                            case ProjectUIMode.Default:
                                return productID == 276L;
                            case ProjectUIMode.SamanageSSAPI:
                                return productID == 276L;
                            case ProjectUIMode.SamanageRPA:
                                return productID == 276L;
                            case ProjectUIMode.SamanageRPAPST:
                                return productID == 276L;
                            default:
                                return false;
                        }

                    case ProjectMode.ExportDev:
                        return productID == 266L;
                    case ProjectMode.ExportPro:
                        return productID == 304L;
                    case ProjectMode.ExportCorporate:
                        return productID == 305L;

                    default:
                        return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IEnumerable<Claim> ExtractClaimsFromCode(string token)
        {
            // Unlike IsActivationCodeValid, nothing is caught here, so a malformed token throws
            // from ReadToken straight to the caller.
            var handler = new JwtSecurityTokenHandler();
            var jwtToken = handler.ReadToken(token) as JwtSecurityToken;
            return jwtToken.Claims;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static HttpRequestMessage GetAuthenticationRequest(AppSettings appSettings, Project project)
        {
            var licenseHelper = new LicenseHelper();
            // SetAppToken is called with the project before AppToken is read for the request body.
            licenseHelper.SetAppToken(project);

            var url = licenseHelper.CrmBaseUrl + "/auth/profile";
            var request = new HttpRequestMessage(HttpMethod.Post, url);
            request.Headers.Add("user-agent", appSettings.LicenseService.UserAgent);
            // The body is a JSON object with a single authToken property, sent as UTF-8
            // application/json.
            request.Content = new StringContent(JsonConvert.SerializeObject(new
            {
                authToken = licenseHelper.AppToken
            }), Encoding.UTF8, "application/json");
            return request;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static HttpRequestMessage GetLicenseQuotaRequest(AppSettings appSettings, string authToken, string activationToken)
        {
            var claims = ExtractClaimsFromCode(activationToken);
            // A missing or non-numeric pid or oid claim makes Int64.Parse throw, and this method
            // does not catch it.
            long productId = System.Int64.Parse(claims.FirstOrDefault(claim => claim.Type == "pid")?.Value);
            long companyId = System.Int64.Parse(claims.FirstOrDefault(claim => claim.Type == "oid")?.Value);

            // Example: pid 270 and oid 12 give /licenses/270/organizations/12/usages, which is
            // appended to CrmHelper.CrmApiBaseUrl.
            var resource = "/licenses/" + productId.ToString() + "/organizations/" + companyId.ToString() + "/usages";
            var url = PrinoVex.Web.ExecutionService.Helpers.CrmHelper.CrmApiBaseUrl + resource;
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Add("user-agent", appSettings.LicenseService.UserAgent);
            request.Headers.Add("Authorization", "AuthToken " + authToken);
            return request;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static HttpRequestMessage GetDomainsRequest(AppSettings appSettings, string authToken, string activationToken)
        {
            var claims = ExtractClaimsFromCode(activationToken);
            long productId = System.Int64.Parse(claims.FirstOrDefault(claim => claim.Type == "pid")?.Value);
            long companyId = System.Int64.Parse(claims.FirstOrDefault(claim => claim.Type == "oid")?.Value);

            // Same path as the quota request but without the /usages segment, so it addresses the
            // organization's license itself.
            var resource = "/licenses/" + productId.ToString() + "/organizations/" + companyId.ToString();
            var url = PrinoVex.Web.ExecutionService.Helpers.CrmHelper.CrmApiBaseUrl + resource;
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Add("user-agent", appSettings.LicenseService.UserAgent);
            request.Headers.Add("Authorization", "AuthToken " + authToken);
            return request;
        }
    }
}
