/*
 * Holds the Google credential used for Vault access and reports whether sign-in succeeded.
 * Initialize must run first: it copies settings from the config, replaces its scopes with the
 * read-user and Vault scopes, and sets the service-account certificate password. Authenticate then
 * picks a flow by AuthenticationType. OAuth2 runs the browser consent flow and caches tokens on
 * disk; the service-account flow signs with a certificate, impersonates the admin email and checks
 * that account is a Directory admin. The credential is kept in a private field and exposed through
 * Credential. RefreshToken renews whichever flow the config selects and copies the access token
 * into Token.
 */
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using PrinoVex.Web.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace PrinoVex.Web.GoogleVault
{
    public class Authenticator : IAuthenticator
    {
        #region Public Properties

        /// <summary>
        /// Reset to false only by Initialize and set true by a successful flow. Once true,
        /// Authenticate returns at once without signing in again.
        /// </summary>
        public bool IsAuthenticated { get; private set; }

        public string UserEmailID { get; private set; }

        public AuthenticationConfig AuthenticationConfig { get; private set; }

        public string Token { get; set; }

        public object Credential { get; private set; }

        /// <summary>
        /// Static, so it is shared by every instance, and the most recent Initialize call decides
        /// its value.
        /// </summary>
        public static string FolderPath{ get; private set; }

        #endregion Public Properties

        private UserCredential m_UserCredential;
        private ServiceAccountCredential m_ServiceUserCredential;

        public IAuthenticator Initialize(AuthenticationConfig AuthenticationConfig)
        {
            UserEmailID = AuthenticationConfig.UserID;
            this.AuthenticationConfig = AuthenticationConfig;
            // Overwrites any scopes the caller put in the config. Only the service-account flow
            // reads them; the OAuth2 flow passes its own scope list.
            this.AuthenticationConfig = SetScopesForGoogleVault(this.AuthenticationConfig);
            this.AuthenticationConfig.SetServiceAccount(AuthenticationConfig.ServiceAccount);
            // ServiceAccountAuthentication uses this fixed password when it opens the certificate
            // file.
            this.AuthenticationConfig.ServiceAccount.CertificateFile.Password = "notasecret";
            FolderPath = AuthenticationConfig.FileSystem.FolderPath;
            IsAuthenticated = false;
            return this;
        }

        public bool Authenticate()
        {
            if (!IsAuthenticated)
            {
                // An unknown type returns false. BasicAuth reaches BasicAuthentication, which
                // throws NotSupportedException.
                switch (AuthenticationConfig.AuthenticationType)
                {
                    case AuthenticationType.O_Auth:
                        {
                            OAuth2Authentication();
                            break;
                        }
                    case AuthenticationType.ServiceAccount:
                        {
                            ServiceAccountAuthentication();
                            break;
                        }

                    case AuthenticationType.BasicAuth:
                        {
                            BasicAuthentication();
                            break;
                        }
                    default: return false;
                }
            }
            return IsAuthenticated;
        }

        public object OAuth2Authentication()
        {
            FileDataStore fileDataStore = null;
            ClientSecrets clientSecret = null;
            try
            {
                clientSecret = new ClientSecrets()
                {
                    ClientId = AuthenticationConfig.OAuth.ClientID,
                    ClientSecret = AuthenticationConfig.OAuth.Secretkey
                };
                if (!Directory.Exists(AuthenticationConfig.OAuth.TokenPath))
                {
                    Directory.CreateDirectory(AuthenticationConfig.OAuth.TokenPath);
                }
                // The second argument makes TokenPath a full path rather than one under the user's
                // application data folder. Tokens are stored under the key "User", so a later run
                // can reuse them without prompting.
                fileDataStore = new FileDataStore(AuthenticationConfig.OAuth.TokenPath, true);

                // .Result blocks until the user finishes consent, and any failure surfaces as an
                // AggregateException that the catch rethrows.
                m_UserCredential = GoogleWebAuthorizationBroker.AuthorizeAsync(
                    clientSecret,
                    new string[] { "https://www.googleapis.com/auth/ediscovery", "https://www.googleapis.com/auth/devstorage.full_control" },
                    "User",
                    CancellationToken.None,
                    fileDataStore).Result;

                if (m_UserCredential == null)
                {
                    throw new Exception( "Fail to authenticate user");
                }
                IsAuthenticated = true;
                // The assignment stores the credential in Credential and returns that same object.
                return Credential = m_UserCredential;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public object ServiceAccountAuthentication()
        {
            X509Certificate2 certificate = null;
            try
            {
                certificate = new X509Certificate2(
                    AuthenticationConfig.ServiceAccount.CertificateFile.GetBytes(),
                    AuthenticationConfig.ServiceAccount.CertificateFile.Password,
                    X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);
                // Setting User makes the credential act on behalf of the admin email, with the
                // scopes Initialize set.
                m_ServiceUserCredential = new ServiceAccountCredential(new ServiceAccountCredential.Initializer(AuthenticationConfig.ServiceAccount.ServiceAccountID)
                {
                    User = AuthenticationConfig.AdminEmailID,
                    Scopes = AuthenticationConfig.Scope
                }.FromCertificate(certificate));
                // RefreshServiceAccountToken swallows its own errors, so a failed token request
                // shows up here as false, not an exception.
                IsAuthenticated = RefreshServiceAccountToken();
                // The admin check runs even when no token was granted. IsAdminUser returns false
                // on any error, so this throw becomes an AuthenticatorException in the catch
                // below.
                if (!IsAdminUser())
                {
                    throw new Exception ( "User Not a Admin" );
                }
                if (!IsAuthenticated)
                {
                    m_ServiceUserCredential = null;
                    return null;
                }
                else
                    return Credential = m_ServiceUserCredential;
            }
            catch (Exception ex)
            {
                // Every failure in the service-account flow reaches the caller as an
                // AuthenticatorException carrying ERR70001.
                throw new AuthenticatorException(ex.Message, new Error(ErrorCode.ERR70001_AUTHENTICATION_FAILED, ex));
            }
        }

        public object BasicAuthentication()
        {
            throw new NotSupportedException();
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

                case AuthenticationType.BasicAuth:
                    return false;

                default: return false;
            }
        }

        private bool RefreshOAuth2Token()
        {
            try
            {
                // Before the OAuth2 flow has run there is no credential, so this returns false
                // without trying a refresh.
                if (m_UserCredential != null)
                {
                    m_UserCredential.RefreshTokenAsync(System.Threading.CancellationToken.None).Wait();
                    Token = m_UserCredential.Token.AccessToken;
                    return true;
                }
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        private bool RefreshServiceAccountToken()
        {
            bool IsGranted = false;
            if (m_ServiceUserCredential != null)
            {
                try
                {
                    // The task result reports whether a token was granted. Errors leave IsGranted
                    // false and Token unchanged.
                    IsGranted = m_ServiceUserCredential.RequestAccessTokenAsync(System.Threading.CancellationToken.None).Result;
                    Token = m_ServiceUserCredential.Token.AccessToken;
                }
                catch (Exception ex)
                {
                }
            }
            return IsGranted;
        }

        private AuthenticationConfig SetScopesForGoogleVault(AuthenticationConfig AuthenticationConfig)
        {
            List<string> Scopes = new List<string>();
            // Read-user scopes come first, then Vault scopes. Duplicates are not removed.
            Scopes.AddRange(GoogleVaultConstant.ReadUserScopes);
            Scopes.AddRange(GoogleVaultConstant.GVaultScopes);
            AuthenticationConfig.SetScope(Scopes.ToArray());
            return AuthenticationConfig;
        }

        public WorkLoadPermissions FetchPermissions(PermissionMode mode)
        {
            WorkLoadPermissions Permissions = new WorkLoadPermissions();
            try
            {
                // This may start an interactive sign-in or a token request. If already
                // authenticated, it only returns the cached flag.
                bool m_IsAuthenticated = Authenticate();
                if (m_IsAuthenticated && mode == PermissionMode.Read)
                {
                    Permissions.User.Read = new ApiPermission() { Value = true, IsValidationDone = true };
                }
                if (m_IsAuthenticated && mode == PermissionMode.Write)
                {
                    Permissions.User.Write = new ApiPermission() { Value = true, IsValidationDone = true };
                }
                // The names are looked up by reflection on WorkLoadPermissions. A name that type
                // does not have gives null and is skipped.
                string[] properties = { "Email", "Document" };
                foreach (var prop in properties)
                {
                    PropertyInfo property = Permissions.GetType().GetProperty(prop);
                    if (property != null)
                    {
                        Workload workLoad = (Workload)property.GetValue(Permissions, null);
                        // Read is granted only to workloads listed in SelectedWorkloads, but Write
                        // below ignores that list. For example, with mode Read and
                        // SelectedWorkloads holding only "Email", User.Read and Email.Read are set
                        // and Document stays untouched.
                        if (workLoad != null && m_IsAuthenticated && mode == PermissionMode.Read &&
                            AuthenticationConfig.SelectedWorkloads.Contains(prop))
                        {
                            workLoad.Read = new ApiPermission() { Value = true, IsValidationDone = true };
                        }
                        if (workLoad != null && m_IsAuthenticated && mode == PermissionMode.Write)
                        {
                            workLoad.Write = new ApiPermission() { Value = true, IsValidationDone = true };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from Authenticate, including AuthenticatorExceptions, are wrapped again
                // here with ERR70001.
                throw new AuthenticatorException(ex.Message, new Error(ErrorCode.ERR70001_AUTHENTICATION_FAILED, ex));
            }

            return Permissions;
        }

        private bool IsAdminUser()
        {
            try
            {
                Google.Apis.Admin.Directory.directory_v1.DirectoryService m_DirectoryService;

                m_DirectoryService = new Google.Apis.Admin.Directory.directory_v1.DirectoryService(new BaseClientService.Initializer()
                {
                    HttpClientInitializer = m_ServiceUserCredential,
                    ApplicationName = AuthenticationConfig.ApplicationName
                });

                // The Directory lookup of the admin email goes through
                // GoogleVaultHelper.InvokeApiCall, which is given this authenticator.
                User m_User = GoogleVaultHelper.InvokeApiCall<Authenticator, User>(
                    () => m_DirectoryService.Users.Get(AuthenticationConfig.AdminEmailID).Execute(),
                      this
                    );
                // IsAdmin is a nullable bool, so a missing value counts as not admin.
                return m_User != null && m_User.IsAdmin == true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// The credentials and IsAuthenticated are left as they are, so Authenticate after LogOFF
        /// still returns true without signing in again.
        /// </summary>
        public bool LogOFF()
        {
            // Nothing to do
            return true;
        }
    }
}
