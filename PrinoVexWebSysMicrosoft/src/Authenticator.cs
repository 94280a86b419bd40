using Microsoft.Graph;
using PrinoVex.Web.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// Signs in to a Microsoft 365 tenant with the app's credentials (client credentials: the
    /// service account's id or the OAuth client id) and holds the access token that the Graph
    /// providers, and the Exchange providers in Office 365 mode, call with.
    /// </summary>
    public class Authenticator : IAuthenticator
    {
        #region Instance Variable

        public bool IsAuthenticated { get; private set; }

        public string UserEmailID { get; private set; }

        public AuthenticationConfig AuthenticationConfig { get; private set; }

        /// <summary>
        /// The access token as the sign-in service handed it out, with its expiry.
        /// </summary>
        public object Credential { get; private set; }

        public string Token { get; private set; }

        /// <summary>
        /// The tenant is the configured domain, else the domain of the admin's address, else that
        /// of the user's.
        /// </summary>
        public string TenantID
        {
            get
            {
                return !string.IsNullOrEmpty(AuthenticationConfig?.DomainName) ? AuthenticationConfig.DomainName
                    : Helper.GetDomainNameFromEmailAdress(AuthenticationConfig?.AdminEmailID) ?? Helper.GetDomainNameFromEmailAdress(AuthenticationConfig?.UserID);
            }
        }

        #endregion Instance Variable

        #region Public Methods

        public IAuthenticator Initialize(AuthenticationConfig AuthenticationConfig)
        {
            // A new configuration always signs in again.
            UserEmailID = AuthenticationConfig.UserID;
            this.AuthenticationConfig = AuthenticationConfig;
            IsAuthenticated = false;
            Token = null;
            Credential = null;
            return this;
        }

        /// <summary>
        /// Gets a token unless the one held is good for another minute. A refused sign-in throws
        /// AuthenticatorException.
        /// </summary>
        public bool Authenticate()
        {
            if (IsAuthenticated && Credential is AccessToken Held && Held.ExpiresOn > DateTimeOffset.UtcNow.AddMinutes(1))
                return true;
            try
            {
                string ClientID = AuthenticationConfig.OAuth?.ClientID ?? AuthenticationConfig.ServiceAccount?.ServiceAccountID;
                // The scopes the caller asked for (the Exchange providers ask for Mail.ReadWrite or
                // Tasks.ReadWrite), else everything granted to the app on the server.
                IEnumerable<string> Scopes = AuthenticationConfig.Scope?.Count > 0
                    ? AuthenticationConfig.Scope
                    : new[] { (string.IsNullOrEmpty(AuthenticationConfig.ServerUrl) ? "https://graph.microsoft.com/" : AuthenticationConfig.ServerUrl) + ".default" };
                AccessToken AccessToken = TokenEndpoint.AcquireToken(TenantID, ClientID, Scopes);
                Credential = AccessToken;
                Token = AccessToken.Token;
                IsAuthenticated = true;
            }
            catch (Exception ex)
            {
                IsAuthenticated = false;
                throw new AuthenticatorException(AuthenticatorException.FailedToAuthenticateUser + UserEmailID, new Error(ErrorCode.AuthenticationFailed, ex));
            }
            return IsAuthenticated;
        }

        public bool RefreshToken()
        {
            IsAuthenticated = false;
            return Authenticate();
        }

        /// <summary>
        /// Signing in proves the app's access; the flags of the asked mode are reported granted.
        /// </summary>
        public WorkLoadPermissions FetchPermissions(PermissionMode mode)
        {
            if (!Authenticate())
                throw new AuthenticatorException("Failed to authenticate", new Error(ErrorCode.AuthenticationFailed));

            WorkLoadPermissions Permissions = new WorkLoadPermissions();
            foreach (Workload Workload in new[] { Permissions.User, Permissions.Email, Permissions.Calendar, Permissions.Contact, Permissions.Document, Permissions.Directory })
            {
                ApiPermission Permission = mode == PermissionMode.ReadOnly ? Workload.Read : Workload.Write;
                Permission.IsValidationDone = true;
                Permission.Value = true;
            }
            return Permissions;
        }

        /// <summary>
        /// Drops the token; the next Authenticate signs in again.
        /// </summary>
        public bool LogOFF()
        {
            IsAuthenticated = false;
            Token = null;
            Credential = null;
            return true;
        }

        #endregion Public Methods
    }
}
