/*
 * Exchanges a signed incoming token for a newly issued one. GetToken reads "token" from the JSON
 * body and hands it to SplitAccessToken, which checks its signature and lifetime against the
 * configured shared secret and returns its claims. GetToken then needs a user_email claim that
 * matches a configured user. GenerateToken signs the same claims again with that same secret,
 * adding an issuer, the user's audience and a seven-day expiry. Validation and signing both use
 * the ASCII bytes of Auth.Secret, so changing the secret affects both.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using PrinoVex.Web.ExecutionService.Helpers;
using PrinoVex.Web.ExecutionService.Model;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.IdentityModel.Tokens;
using System.Security.Claims;
using System.Text;
using System;

namespace PrinoVex.Web.ExecutionService.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class AuthenticationController : ControllerBase
    {
        private readonly AppSettings appSettings;

        #region CON'T
        public AuthenticationController(IOptions<AppSettings> AppSettings)
        {
            appSettings = AppSettings.Value;
        }
        #endregion

        [HttpPost]
        public IActionResult GetToken([FromBody] JObject requestBody)
        {
            var token = (string)requestBody["token"];

            // A missing "token" key turns into a null string here, so it gets the same 400 as an
            // empty value.
            if (string.IsNullOrEmpty(token))
            {
                return BadRequest(new ApiError(HttpStatusCode.BadRequest, ErrorCode.AuthenticationFailed) { Message = "Authorization failed" });
            }
            var success = SplitAccessToken(token, out var claims);

            if (!success || claims == null)
            {
                return BadRequest(new ApiError(HttpStatusCode.BadRequest, ErrorCode.AuthenticationFailed) { Message = "Authorization failed" });
            }

            // The claim type is lower-cased before comparing, so "User_Email" and "USER_EMAIL"
            // match too.
            var claim = claims.FirstOrDefault(x => x.Type.ToLower() == "user_email");

            if (claim == null)
            {
                // No email claim gives 401 "Unauthorized", and an email that matches no configured
                // user gives 401 "Unauthorized User", so callers can tell these cases apart.
                return Unauthorized(new ApiError(HttpStatusCode.Unauthorized, ErrorCode.AuthenticationFailed) { Message = "Unauthorized" });
            }

            var user = ConfigurationUtility.Configuration.Users.FirstOrDefault(x => x.Email.Equals(claim.Value, System.StringComparison.OrdinalIgnoreCase));

            if (user == null)
            {
                return Unauthorized(new ApiError(HttpStatusCode.Unauthorized, ErrorCode.AuthenticationFailed) { Message = "Unauthorized User" });
            }

            var jwtToken = GenerateToken(claims, user);

            return Ok(new { jwtToken });
        }

        [NonAction]
        private bool SplitAccessToken(string Token, out List<Claim> claims)
        {
            // Only the signature and lifetime are checked. Issuer, audience and actor are ignored,
            // and a token with no expiry claim still passes.
            var tokenValidationParameters = new TokenValidationParameters
            {
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(ConfigurationUtility.Configuration.Auth.Secret)),
                ValidateLifetime = true,
                RequireExpirationTime = false,
                ValidateActor = false,
                ValidateIssuer = false,
                ValidateAudience = false
            };

            JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();
            SecurityToken securityToken;
            // Any validation exception, such as a bad signature, an expired token or malformed
            // text, is reported as false with null claims, and GetToken answers that with a 400.
            try
            {
                tokenHandler.ValidateToken(Token, tokenValidationParameters, out securityToken);
            }
            catch (Exception)
            {
                claims = null;
                return false;
            }

            // If the validated token is not a JwtSecurityToken, the cast yields null, the claims
            // stay null and the method returns false.
            var jwtSecurityToken = securityToken as JwtSecurityToken;
            claims = jwtSecurityToken?.Claims.ToList();

            return claims != null;
        }

        [NonAction]
        private string GenerateToken(List<Claim> claims, User user)
        {
            byte[] key = Encoding.ASCII.GetBytes(ConfigurationUtility.Configuration.Auth.Secret);
            JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();
            SecurityTokenDescriptor tokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(claims),
                Issuer = ConfigurationUtility.Configuration.Auth.Issuer,
                Audience = user.GetAudience(),
                Expires = DateTime.UtcNow.AddDays(7),
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256Signature)
            };
            var token = tokenHandler.CreateToken(tokenDescriptor);
            return tokenHandler.WriteToken(token);
        }


    }
}
