/*
 * Exposes Microsoft Exchange as a provider facade. Each GetResourceService call pairs a new
 * resource service, offering email, documents, calendar and contacts, with the authenticator that
 * GetCurrentUserAuthenticator returns for a new Exchange Authenticator.
 */
using System.Collections.Concurrent;
using PrinoVex.Web.MicrosoftExchange;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.ProviderFacade
{
    public class MicrosoftExchangeFacade : ProviderFacade
    {
        /// <summary>
        /// A thread-safe map from string keys to authenticators, created empty in the constructor,
        /// one map per facade instance.
        /// </summary>
        ConcurrentDictionary<string, IAuthenticator> UserAuthenticators;

        public MicrosoftExchangeFacade()
            : base()
        {
            UserAuthenticators = new ConcurrentDictionary<string, IAuthenticator>();
            this.SetUserProvider<UserProvider>();
        }

        public override IResourceServices GetResourceService(
            ResourceServiceContext ResourceServiceContext)
        {
            var resourceService = new MicrosoftExchangeResourceService();
            resourceService.Initialize(GetCurrentUserAuthenticator(ResourceServiceContext, new Authenticator()),
                ResourceServiceContext.ProviderResourceContext);
            return resourceService;
        }
    }

    public class MicrosoftExchangeResourceService : ResourceServices
    {
        public MicrosoftExchangeResourceService()
            : base()
        {
            // This Exchange EmailProvider is the same type that MicrosoftResourceService switches
            // to in full-mailbox mode.
            this.SetEmailProvider<EmailProvider>();
            this.SetDocumentProvider<DocumentProvider>();
            this.SetCalendarProvider<CalendarProvider>();
            this.SetContactProvider<ContactProvider>();
        }
    }
}
