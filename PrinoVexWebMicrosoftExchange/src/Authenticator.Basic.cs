using Microsoft.Exchange.WebServices.Data;
using PrinoVex.Web.Common;
using System;
using Error = PrinoVex.Web.Common.Error;
using WebCredentials = Microsoft.Exchange.WebServices.Data.WebCredentials;

namespace PrinoVex.Web.MicrosoftExchange
{
    /// <summary>
    /// The user's own sign-in to the Exchange server.
    /// </summary>
    public partial class Authenticator
    {
        /// <summary>
        /// Exchange signs in with a name and password, so there is no token: null.
        /// </summary>
        public string Token { get; private set; }

        /// <summary>
        ///     Signs in as the user with the user's own password, without impersonation, and binds
        ///     the user's message root folder to prove it
        /// </summary>
        /// <returns>the service of the signed-in user</returns>
        public object BasicAuthentication()
        {
            try
            {
                ExchangeVersion version;
                switch (AuthenticationConfig.ExchangeServer.ExchangeServerVersion)
                {
                    case ExchangeServerVersion.EXCHANGE2007:
                        version = ExchangeVersion.Exchange2007_SP1;
                        break;
                    case ExchangeServerVersion.EXCHANGE2010:
                        version = ExchangeVersion.Exchange2010;
                        break;
                    case ExchangeServerVersion.EXCHANGE2013:
                        version = ExchangeVersion.Exchange2013;
                        break;
                    default:
                        version = ExchangeVersion.Exchange2016;
                        break;
                }
                var service = new ExchangeService(version, TimeZoneInfo.Utc)
                {
                    Url = new Uri("https://" + AuthenticationConfig.ExchangeServer.ServerIP + ExchangeConstant.ServerEWSResourceVersion),
                    Credentials = new WebCredentials(UserEmailID, AuthenticationConfig.Password)
                };
                _ = Folder.Bind(service, WellKnownFolderName.MsgFolderRoot).Result;
                IsAuthenticated = true;
                Credential = service;
                return service;
            }
            catch (Exception ex)
            {
                IsAuthenticated = false;
                throw new AuthenticatorException(ex.Message, new Error(ErrorCode.AuthenticationFailed, ex));
            }
        }
    }
}
