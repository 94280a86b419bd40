/*
 * Builds and caches the EWS client a provider uses to work on one user's mailbox, choosing between
 * two connection paths by ProviderResourceContext.MailboxMode. For Office 365,
 * GetExchangeService() gets an OAuth token through a MicrosoftServiceAuthenticator it creates on
 * first use, and targets the fixed Office 365 endpoint. For other mailbox modes,
 * GetExchangeService(config) signs in with admin credentials against the configured server and
 * impersonates the user. InitializeUserServiceEWS is the entry point that decides when the cached
 * client in m_UserServiceEWS is rebuilt. ValidateWriteItem lets an item be written only to the
 * mailbox of the user it came from.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace PrinoVex.Web.MicrosoftExchange
{
    public abstract class ExchangeBaseProvider<T>: PrinoVex.Web.Common.BaseProvider<T> where T : PrinoVex.Web.Common.ProviderItem
    {
        #region Private_Members
        /// <summary>
        /// Token the cached Office 365 client was built with; InitializeUserServiceEWS compares it
        /// with the authenticator's current token to detect a refresh.
        /// </summary>
        private string O365AccessToken { get; set; }
        public Authenticator ExchangeServiceAuthenticator { get; set; }

        /// <summary>
        /// Created on the first GetExchangeService() call and reused afterwards, so its user and
        /// scope are fixed by that first call on this instance.
        /// </summary>
        public PrinoVex.Web.SysMicrosoft.Authenticator MicrosoftServiceAuthenticator { get; set; }
        #endregion

        Microsoft.Exchange.WebServices.Data.ExchangeService m_UserServiceEWS;

        /// <summary>
        /// An item is written only into the mailbox of the user it was read for; another user's
        /// item is refused with DestinationUserAccountObjectMismatch.
        /// </summary>
        public bool ValidateWriteItem(T Item)
        {
            // The string comparison is ordinal and case-sensitive, so IDs that differ only in
            // letter case count as different accounts and the write is refused.
            if (UserEmailID != Item.UserEmailID)
            {
                throw new PrinoVex.Web.Common.ProviderException("Object is not intended for target user", new PrinoVex.Web.Common.Error(PrinoVex.Web.Common.ErrorCode.DestinationUserAccountObjectMismatch, new Exception(" Invalid Destination Account " + Item.UserEmailID)));
            }
            return true;
        }

        /// <summary>
        /// Returns the cached client and rebuilds it when needed. The Office 365 path rebuilds
        /// whenever the token differs from the one last used, for example after a refresh. The
        /// other path builds the client once per instance and keeps it, even if the config changes
        /// later.
        /// </summary>
        protected Microsoft.Exchange.WebServices.Data.ExchangeService InitializeUserServiceEWS()
        {
            if (ProviderResourceContext.MailboxMode == PrinoVex.Web.Common.MailboxMode.OFFICE365)
            {
                // A null authenticator forces a rebuild; GetExchangeService() then creates it,
                // which is why its Token can be read on the next line.
                if (m_UserServiceEWS == null || MicrosoftServiceAuthenticator == null || O365AccessToken != MicrosoftServiceAuthenticator.Token)
                {
                    m_UserServiceEWS = GetExchangeService();
                    O365AccessToken = MicrosoftServiceAuthenticator.Token;
                }
            }
            else
            {
                if (m_UserServiceEWS == null)
                {
                    PrinoVex.Web.Common.AuthenticationConfig authenticationConfig = PrinoVex.Web.Common.AuthenticationConfig.DeserializeFromJSonString(Authenticator.AuthenticationConfig.SerializeToJSonString());
                    m_UserServiceEWS = GetExchangeService(authenticationConfig);
                }
            }
            return m_UserServiceEWS;

        }

        /// <summary>
        /// Accepts a server certificate only when no SSL policy error is reported, so a name
        /// mismatch or an untrusted chain fails the TLS handshake.
        /// </summary>
        bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }


        protected Microsoft.Exchange.WebServices.Data.ExchangeService GetExchangeService(PrinoVex.Web.Common.AuthenticationConfig authenticationConfig)
        {
            Microsoft.Exchange.WebServices.Data.ExchangeService exchangeService = null;
            // ServicePointManager's callback is process-wide, so this check applies to every HTTPS
            // connection made through that stack, not only to this service.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(RemoteCertificateValidationCallback);

            // Exchange 2016 and 2019 both use the Exchange2016 schema. Any other version string
            // leaves exchangeService null, so the Url assignment below throws
            // NullReferenceException.
            switch (authenticationConfig.ExchangeServer.ExchangeServerVersion.ToString())
            {
                case "EXCHANGE2007":
                    exchangeService = new Microsoft.Exchange.WebServices.Data.ExchangeService(Microsoft.Exchange.WebServices.Data.ExchangeVersion.Exchange2007_SP1, TimeZoneInfo.Utc);
                    break;
                case "EXCHANGE2010":
                    exchangeService = new Microsoft.Exchange.WebServices.Data.ExchangeService(Microsoft.Exchange.WebServices.Data.ExchangeVersion.Exchange2010, TimeZoneInfo.Utc);
                    break;
                case "EXCHANGE2013":
                    exchangeService = new Microsoft.Exchange.WebServices.Data.ExchangeService(Microsoft.Exchange.WebServices.Data.ExchangeVersion.Exchange2013, TimeZoneInfo.Utc);
                    break;
                case "EXCHANGE2016":
                case "EXCHANGE2019":
                    exchangeService = new Microsoft.Exchange.WebServices.Data.ExchangeService(Microsoft.Exchange.WebServices.Data.ExchangeVersion.Exchange2016, TimeZoneInfo.Utc);
                    break;
            }

            exchangeService.Url = new Uri("https://" + authenticationConfig.ExchangeServer.ServerIP + ExchangeConstant.ServerEWSResourceVersion);

            // Use when Admin user to impersonate some other user
            exchangeService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.PrincipalName, authenticationConfig.AdminEmailID);

            //ADMIN CREDENTIAL
            exchangeService.Credentials = new Microsoft.Exchange.WebServices.Data.WebCredentials(authenticationConfig.AdminEmailID, authenticationConfig.Password);

            // ADMIN IMPERSONATING USER
            ImpersonatedUserId uid = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, UserEmailID);
            // This replaces the principal-name identity set above, so calls run with the admin's
            // credentials against the mailbox of UserEmailID, addressed by SMTP address.
            exchangeService.ImpersonatedUserId = uid;

            var request = (HttpWebRequest)HttpWebRequest.Create(exchangeService.Url);
            request.KeepAlive = false;
            request.SendChunked = true;
            request.ReadWriteTimeout = int.MaxValue;
            request.Timeout = int.MaxValue;
            // int.MaxValue milliseconds is about 24.8 days, so this client sets no practical time
            // limit of its own; InvokeApiCall in ExchangeHelper sets a five-minute limit per
            // attempt.
            exchangeService.Timeout = int.MaxValue;
            exchangeService.TraceEnabled = false;
            // Blocks while binding the root message folder, so a wrong URL, credential or
            // impersonation right throws here, when the client is created, and not on its first
            // real request.
            _ = Microsoft.Exchange.WebServices.Data.Folder.Bind(exchangeService, WellKnownFolderName.MsgFolderRoot).Result;
            return exchangeService;
        }

        protected Microsoft.Exchange.WebServices.Data.ExchangeService GetExchangeService()
        {
            if (MicrosoftServiceAuthenticator == null)
            {
                MicrosoftServiceAuthenticator = new PrinoVex.Web.SysMicrosoft.Authenticator();
                PrinoVex.Web.Common.AuthenticationConfig authenticationConfig = PrinoVex.Web.Common.AuthenticationConfig.DeserializeFromJSonString(Authenticator.AuthenticationConfig.SerializeToJSonString());
                authenticationConfig = authenticationConfig.SetUserID(UserEmailID);
                {
                    // The scope is chosen by the provider's runtime type; a provider that is
                    // neither a TasksProvider nor an EmailProvider keeps whatever scope the config
                    // already had.
                    if (this is PrinoVex.Web.SysMicrosoft.TasksProvider)
                    {
                        authenticationConfig.SetScope(new string[] { "Tasks.ReadWrite" });
                    }
                    else if (this is EmailProvider)
                    {
                        authenticationConfig.SetScope(new string[] { "Mail.ReadWrite" });
                    }
                }
                authenticationConfig.SetServerUrl("https://outlook.office365.com/");
                MicrosoftServiceAuthenticator.Initialize(authenticationConfig);
                MicrosoftServiceAuthenticator.Authenticate();
                SetAuthenticator(MicrosoftServiceAuthenticator);
            }

            // Create Exchange Service 
            Microsoft.Exchange.WebServices.Data.ExchangeService exchangeService = new Microsoft.Exchange.WebServices.Data.ExchangeService(Microsoft.Exchange.WebServices.Data.ExchangeVersion.Exchange2013_SP1, TimeZoneInfo.Utc)
            {
                Url = new Uri("https://outlook.office365.com//EWS/Exchange.asmx"),
                ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.PrincipalName, UserEmailID),
                Credentials = new OAuthCredentials(MicrosoftServiceAuthenticator.Token)
            };

            return exchangeService;

        }
    }
}
