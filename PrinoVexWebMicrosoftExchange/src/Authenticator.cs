using log4net;
using Microsoft.Exchange.WebServices.Data;
using PrinoVex.Web.Common;
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Error = PrinoVex.Web.Common.Error;
using ImpersonatedUserId = Microsoft.Exchange.WebServices.Data.ImpersonatedUserId;
using WebCredentials = Microsoft.Exchange.WebServices.Data.WebCredentials;


namespace PrinoVex.Web.MicrosoftExchange
{
    /// <summary>
    /// Holds all user authentication related method and necessity
    /// </summary>
    public partial class Authenticator : IAuthenticator
    {
        #region Instance Variable

        public bool IsAuthenticated { get; private set; }

        public string UserEmailID { get; private set; }

        public AuthenticationConfig AuthenticationConfig { get; private set; }

        /// <summary>
        /// Holds the information of the current Credential Object
        /// </summary>
        public object Credential { get; private set; }

        public Authenticator ExchangeServiceAuthenticator { get; set; }

        #endregion // Instance Variable Finished

        #region Public Methods

        /// <summary>
        ///     Start user Authentication if entire value is valid
        /// </summary>
        /// <returns>true if user is authenticated</returns>
        public bool Authenticate()
        {
            // Once authenticated, no new connection is attempted; RefreshToken clears the flag to
            // force a fresh sign-in.
            if (IsAuthenticated)
                return IsAuthenticated;

            // as token is invalid due to some reason still not authenticated
            switch (AuthenticationConfig.AuthenticationType)
            {
                // This type leaves IsAuthenticated unchanged, so it stays false after Initialize
                // and Authenticate returns false.
                case AuthenticationType.ApplicationTokenBased:
                    break;

                case AuthenticationType.ServiceAccountBased:
                    // The returned service object is discarded here; only the IsAuthenticated flag
                    // set as a side effect is kept.
                    ServiceAccountAuthentication();
                    break;

                case AuthenticationType.BasicAuth:
                    BasicAuthentication();
                    break;

                default:
                    // An unknown type returns false without throwing, which FetchPermissions turns
                    // into an AuthenticationFailed exception.
                    return false;
            }

            return IsAuthenticated;
        }

        /// <summary>
        ///     Accepts the server certificate only when it validates without errors
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns>true if the certificate is valid</returns>
        private bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Any policy error, such as a name mismatch or an untrusted chain, rejects the server
            // certificate. It is set on ServicePointManager, so it applies to every HTTPS call in
            // the process.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        ///     Initialize Exchange Server
        /// </summary>
        /// <returns></returns>
        public object ServiceAccountAuthentication()
        {
            ExchangeService service = null;
            try
            {
                // The first step is to create an ExchangeService object
                ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;

                // Any version other than the five listed leaves service null, so the Url
                // assignment below throws and the catch reports it as a failed service-account
                // sign-in.
                switch (AuthenticationConfig.ExchangeServer.ExchangeServerVersion.ToString())
                {
                    case ("EXCHANGE2007"):
                        service = new ExchangeService(Microsoft.Exchange.WebServices.Data.ExchangeVersion.Exchange2007_SP1, TimeZoneInfo.Utc);
                        break;
                    case ("EXCHANGE2010"):
                        service = new ExchangeService(Microsoft.Exchange.WebServices.Data.ExchangeVersion.Exchange2010, TimeZoneInfo.Utc);
                        break;
                    case ("EXCHANGE2013"):
                        service = new ExchangeService(Microsoft.Exchange.WebServices.Data.ExchangeVersion.Exchange2013, TimeZoneInfo.Utc);
                        break;
                    case ("EXCHANGE2016"):
                    case ("EXCHANGE2019"):
                        service = new ExchangeService(Microsoft.Exchange.WebServices.Data.ExchangeVersion.Exchange2016, TimeZoneInfo.Utc);
                        break;
                    default:
                        break;
                }

                // Create URI from the server IP address
                service.Url = new Uri("https://" + AuthenticationConfig.ExchangeServer.ServerIP + ExchangeConstant.ServerEWSResourceVersion);

                // set credentials of the admin account
                service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.PrincipalName, AuthenticationConfig.AdminEmailID);
                // The admin principal set above is replaced a few lines down, so the request runs
                // as the admin account acting on behalf of UserEmailID, identified by SMTP
                // address.
                service.Credentials = new WebCredentials(AuthenticationConfig.AdminEmailID, AuthenticationConfig.Password);

                // Create the ImpersonatedUserId for the user
                var adminEmailID = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, this.UserEmailID);
                // UserEmailID comes from Initialize; if it is null or not a mailbox address, the
                // bind below fails and ends in the catch.
                service.ImpersonatedUserId = adminEmailID;

                // Setup additional service properties and increase the connection wait time
                var request = (HttpWebRequest)WebRequest.Create(service.Url);
                request.KeepAlive = false;
                request.SendChunked = true;
                request.ReadWriteTimeout = Int32.MaxValue;
                request.Timeout = Int32.MaxValue;
                service.Timeout = Int32.MaxValue;

                // Bind the root message folder of the current user
                var msgFolderRoot = Folder.Bind(service, WellKnownFolderName.MsgFolderRoot).Result;

                // User authenticated
                IsAuthenticated = true;

                return service;
            }
            catch (Exception ex)
            {
                IsAuthenticated = false;
                // Every failure, including the null service from an unknown version, is rethrown
                // with the same error code, and the original exception kept inside the Error.
                throw new AuthenticatorException(ex.Message, new Error((ErrorCode)ExchangeErrorCode.ServiceAccountFailedToAuthenticate, ex));
            }
        }

        /// <summary>
        ///  Initializes the authenticator with the given configuration
        /// </summary>
        /// <param name="AuthenticationConfig"></param>
        /// <returns></returns>
        public IAuthenticator Initialize(AuthenticationConfig AuthenticationConfig)
        {
            // IsAuthenticated is reset so the next Authenticate signs in again with the new
            // configuration.
            UserEmailID = AuthenticationConfig.UserID;
            this.AuthenticationConfig = AuthenticationConfig;
            IsAuthenticated = false;

            return this;
        }

        /// <summary>
        /// Always returns true; a failed service-account sign-in surfaces as an
        /// AuthenticatorException from Authenticate instead.
        /// </summary>
        public bool RefreshToken()
        {
            IsAuthenticated = false;
            Authenticate();
            return true;
        }

        /// <summary>
        ///  used to get required permission to be set for this particular action
        /// </summary>
        /// <returns>WorkLoadPermissions</returns>
        public WorkLoadPermissions FetchPermissions(PermissionMode mode)
        {
            // Authenticate may throw AuthenticatorException itself for a service-account failure,
            // before the false check below.
            bool IsValidToken = Authenticate();

            if (!IsValidToken)
                throw new AuthenticatorException("Failed to authenticate", new Error((ErrorCode)AuthenticationError.AuthenticationFailed));

            return SetPermissions(mode);
        }

        /// <summary>
        /// Permissions are reported as granted without querying the server; only the flags for the
        /// requested mode are filled, and Document and Directory are marked not required.
        /// </summary>
        private WorkLoadPermissions SetPermissions(PermissionMode mode)
        {
            WorkLoadPermissions workLoadPermissions = new WorkLoadPermissions();

            if (mode == PermissionMode.ReadOnly)
            {
                workLoadPermissions.User.Read.IsValidationDone = true;
                workLoadPermissions.User.Read.Value = true;

                workLoadPermissions.Email.Read.IsValidationDone = true;
                workLoadPermissions.Email.Read.Value = true;

                workLoadPermissions.Contact.Read.IsValidationDone = true;
                workLoadPermissions.Contact.Read.Value = true;

                workLoadPermissions.Calendar.Read.IsValidationDone = true;
                workLoadPermissions.Calendar.Read.Value = true;

                workLoadPermissions.Document.Read.IsRequired = false;
                workLoadPermissions.Directory.Read.IsRequired = false;
            }
            else
            {
                workLoadPermissions.User.Write.IsValidationDone = true;
                workLoadPermissions.User.Write.Value = true;

                workLoadPermissions.Email.Write.IsValidationDone = true;
                workLoadPermissions.Email.Write.Value = true;

                workLoadPermissions.Contact.Write.IsValidationDone = true;
                workLoadPermissions.Contact.Write.Value = true;

                workLoadPermissions.Calendar.Write.IsValidationDone = true;
                workLoadPermissions.Calendar.Write.Value = true;

                workLoadPermissions.Document.Write.IsRequired = false;
                workLoadPermissions.Directory.Write.IsRequired = false;
            }

            return workLoadPermissions;
        }

        /// <summary>
        ///  used to Logoff from the exchange cloud service
        /// </summary>
        /// <returns></returns>
        public bool LogOFF()
        {
            // No session state is held here, so there is nothing to release and true is always
            // returned.
            return true;
        }

        #endregion Public Methods
    }
}
