/*
 * Fits the ElasticSearch backend into the shared provider-facade shape. The facade registers a
 * user provider. Each GetResourceService call builds a new resource service that offers only email
 * and calendar, and authenticates it through GetCurrentResourceAuthenticator rather than the
 * per-user helper most other facades use.
 */
using PrinoVex.Web.ElasticSearch;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.ProviderFacade
{
    public class ElasticSearchFacade : ProviderFacade
    {
        public ElasticSearchFacade() 
            : base()
        {
            this.SetUserProvider<UserProvider>();
        }

        public override IResourceServices GetResourceService(
            ResourceServiceContext ResourceServiceContext)
        {
            var resourceService = new ElasticSearchResourceService();
            resourceService.Initialize(GetCurrentResourceAuthenticator(ResourceServiceContext, new Authenticator()),
                ResourceServiceContext.ProviderResourceContext);
            return resourceService;
        }

    }

    public class ElasticSearchResourceService : ResourceServices
    {
        public ElasticSearchResourceService()
            :base()
        {
            // No document or contact provider is registered, unlike the file-system and Google
            // resource services.
            this.SetEmailProvider<EmailProvider>();
            this.SetCalendarProvider<CalendarProvider>();
        }
    }

}
