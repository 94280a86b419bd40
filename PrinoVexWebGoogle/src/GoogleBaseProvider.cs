using System;
using System.Runtime.CompilerServices;
using Google.Apis.Http;
using Google.Apis.Services;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.Google
{
    /// <summary>
    /// Shared base for the Google Workspace providers: signs in with the provider's authenticator
    /// and keeps the initializer the Google services are built with.
    /// </summary>
    public abstract class GoogleBaseProvider<T> : BaseProvider<T> where T : ProviderItem
    {
        protected BaseClientService.Initializer ServiceInitializer { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IProvider<T> Initialize()
        {
            // Authenticate returns at once when the authenticator is already signed in.
            if (!Authenticator.Authenticate())
            {
                throw new ProviderException("Error signing in " + UserEmailID, new Error(ErrorCode.ERR70001_AUTHENTICATION_FAILED));
            }
            ServiceInitializer = new BaseClientService.Initializer
            {
                HttpClientInitializer = (IConfigurableHttpClientInitializer)Authenticator.Credential,
                ApplicationName = Authenticator.AuthenticationConfig.ApplicationName
            };
            return this;
        }

        /// <summary>
        /// A failed call as the callers expect it.
        /// </summary>
        protected static ProviderException Fail(string Message, Exception Ex)
        {
            return new ProviderException(Message, new Error(ErrorCode.ProviderUnknownError, Ex));
        }
    }
}
