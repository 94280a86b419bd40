using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using PrinoVex.Web.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace PrinoVex.Web.Google
{
    /// <summary>
    /// Signs in to Google Workspace with either user consent or a service account that acts for
    /// the user (domain-wide delegation). Basic authentication is not supported. The token server
    /// is the configured LoginAuthority when one is set, else Google's.
    /// </summary>
    public class Authenticator : IAuthenticator
    {
        #region Public Properties

        public bool IsAuthenticated { get; private set; }

        public string UserEmailID { get; private set; }

        public AuthenticationConfig AuthenticationConfig { get; private set; }

        public string Token { get; set; }

        public object Credential { get; private set; }

        #endregion Public Properties

        private UserCredential m_UserCredential;
        private ServiceAccountCredential m_ServiceUserCredential;

        /// <summary>
        /// Call this before Authenticate. It fixes the scopes and the certificate password, and it
        /// resets the signed-in state.
        /// </summary>
        public IAuthenticator Initialize(AuthenticationConfig AuthenticationConfig)
        {
            UserEmailID = AuthenticationConfig.UserID;
            List<string> Scopes = new List<string>();
            Scopes.AddRange(GoogleConstant.ReadUserScopes);
            Scopes.AddRange(GoogleConstant.WorkspaceScopes);
            this.AuthenticationConfig = AuthenticationConfig.SetScope(Scopes.ToArray());
            if (this.AuthenticationConfig.ServiceAccount?.CertificateFile != null)
            {
                this.AuthenticationConfig.ServiceAccount.CertificateFile.Password = GoogleConstant.CertificatePassword;
            }
            IsAuthenticated = false;
            return this;
        }

        /// <summary>
        /// Once signed in, later calls return true without signing in again. An unknown
        /// authentication type returns false.
        /// </summary>
        public bool Authenticate()
        {
            if (!IsAuthenticated)
            {
                switch (AuthenticationConfig.AuthenticationType)
                {
                    case AuthenticationType.O_Auth:
                        OAuth2Authentication();
                        break;
                    case AuthenticationType.ServiceAccount:
                        ServiceAccountAuthentication();
                        break;
                    case AuthenticationType.BasicAuth:
                        throw new NotSupportedException();
                    default:
                        return false;
                }
            }
            return IsAuthenticated;
        }

        /// <summary>
        /// Consent flow. Tokens are cached under TokenPath under the user's address, so a cached
        /// grant is reused instead of prompting again.
        /// </summary>
        public object OAuth2Authentication()
        {
            if (!Directory.Exists(AuthenticationConfig.OAuth.TokenPath))
            {
                Directory.CreateDirectory(AuthenticationConfig.OAuth.TokenPath);
            }
            m_UserCredential = GoogleWebAuthorizationBroker.AuthorizeAsync(
                new ClientSecrets()
                {
                    ClientId = AuthenticationConfig.OAuth.ClientID,
                    ClientSecret = AuthenticationConfig.OAuth.Secretkey
                },
                AuthenticationConfig.Scope,
                UserEmailID,
                CancellationToken.None,
                new FileDataStore(AuthenticationConfig.OAuth.TokenPath, true)).Result;
            if (m_UserCredential == null)
            {
                throw new AuthenticatorException("Fail to authenticate user", new Error(ErrorCode.ERR70001_AUTHENTICATION_FAILED));
            }
            Token = m_UserCredential.Token?.AccessToken;
            IsAuthenticated = true;
            return Credential = m_UserCredential;
        }

        /// <summary>
        /// Builds a service-account credential that acts for the admin (for an admin sign-in) or
        /// for the user, then requests a token; an admin sign-in also requires the admin to be one.
        /// </summary>
        public object ServiceAccountAuthentication()
        {
            try
            {
                X509Certificate2 certificate = X509CertificateLoader.LoadPkcs12(
                    AuthenticationConfig.ServiceAccount.CertificateFile.GetBytes(),
                    AuthenticationConfig.ServiceAccount.CertificateFile.Password,
                    X509KeyStorageFlags.Exportable);
                ServiceAccountCredential.Initializer initializer = string.IsNullOrEmpty(AuthenticationConfig.LoginAuthority)
                    ? new ServiceAccountCredential.Initializer(AuthenticationConfig.ServiceAccount.ServiceAccountID)
                    : new ServiceAccountCredential.Initializer(AuthenticationConfig.ServiceAccount.ServiceAccountID, AuthenticationConfig.LoginAuthority);
                initializer.User = AuthenticationConfig.IsAdminUser || string.IsNullOrEmpty(AuthenticationConfig.UserID)
                    ? AuthenticationConfig.AdminEmailID
                    : AuthenticationConfig.UserID;
                initializer.Scopes = AuthenticationConfig.Scope;
                m_ServiceUserCredential = new ServiceAccountCredential(initializer.FromCertificate(certificate));
                IsAuthenticated = RefreshServiceAccountToken();
                if (!IsAuthenticated)
                {
                    m_ServiceUserCredential = null;
                    return null;
                }
                if (AuthenticationConfig.IsAdminUser && !IsAdminUser())
                {
                    IsAuthenticated = false;
                    throw new Exception("User Not a Admin");
                }
                return Credential = m_ServiceUserCredential;
            }
            catch (Exception ex)
            {
                // Every failure, including the admin check, surfaces as ERR70001 with the original
                // exception attached.
                throw new AuthenticatorException(ex.Message, new Error(ErrorCode.ERR70001_AUTHENTICATION_FAILED, ex));
            }
        }

        /// <summary>
        /// Refresh the token according to its authentication type
        /// </summary>
        public bool RefreshToken()
        {
            switch (AuthenticationConfig.AuthenticationType)
            {
                case AuthenticationType.O_Auth:
                    return RefreshOAuth2Token();
                case AuthenticationType.ServiceAccount:
                    return RefreshServiceAccountToken();
                default:
                    return false;
            }
        }

        private bool RefreshOAuth2Token()
        {
            try
            {
                if (m_UserCredential != null && m_UserCredential.RefreshTokenAsync(CancellationToken.None).Result)
                {
                    Token = m_UserCredential.Token.AccessToken;
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        private bool RefreshServiceAccountToken()
        {
            try
            {
                if (m_ServiceUserCredential != null && m_ServiceUserCredential.RequestAccessTokenAsync(CancellationToken.None).Result)
                {
                    Token = m_ServiceUserCredential.Token.AccessToken;
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Signs in first, then marks user and workload permissions for the requested mode only.
        /// Read is granted only for the selected workloads, write for every workload.
        /// </summary>
        public WorkLoadPermissions FetchPermissions(PermissionMode mode)
        {
            WorkLoadPermissions Permissions = new WorkLoadPermissions();
            try
            {
                bool m_IsAuthenticated = Authenticate();
                if (m_IsAuthenticated && mode == PermissionMode.Read)
                {
                    Permissions.User.Read = new ApiPermission() { Value = true, IsValidationDone = true };
                }
                if (m_IsAuthenticated && mode == PermissionMode.Write)
                {
                    Permissions.User.Write = new ApiPermission() { Value = true, IsValidationDone = true };
                }
                foreach (var prop in new[] { "Email", "Calendar", "Contact", "Document" })
                {
                    PropertyInfo property = Permissions.GetType().GetProperty(prop);
                    Workload workLoad = (Workload)property.GetValue(Permissions, null);
                    if (m_IsAuthenticated && mode == PermissionMode.Read && AuthenticationConfig.SelectedWorkloads.Contains(prop))
                    {
                        workLoad.Read = new ApiPermission() { Value = true, IsValidationDone = true };
                    }
                    if (m_IsAuthenticated && mode == PermissionMode.Write)
                    {
                        workLoad.Write = new ApiPermission() { Value = true, IsValidationDone = true };
                    }
                }
            }
            catch (Exception ex)
            {
                throw new AuthenticatorException(ex.Message, new Error(ErrorCode.ERR70001_AUTHENTICATION_FAILED, ex));
            }
            return Permissions;
        }

        /// <summary>
        /// Looks AdminEmailID up in the directory with the service credential; any lookup error
        /// counts as "not admin".
        /// </summary>
        private bool IsAdminUser()
        {
            try
            {
                var DirectoryService = new global::Google.Apis.Admin.Directory.directory_v1.DirectoryService(new BaseClientService.Initializer()
                {
                    HttpClientInitializer = m_ServiceUserCredential,
                    ApplicationName = AuthenticationConfig.ApplicationName
                });
                User m_User = DirectoryService.Users.Get(AuthenticationConfig.AdminEmailID).Execute();
                return m_User != null && m_User.IsAdmin == true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool LogOFF()
        {
            // Nothing to do
            return true;
        }
    }
}
