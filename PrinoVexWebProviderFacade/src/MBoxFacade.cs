/*
 * Exposes MBOX data as a provider facade whose resource service offers email only. The user and
 * email providers are named with the full PrinoVex.Web.MBOX namespace. Authentication goes through
 * GetCurrentUserAuthenticator, with a new MBOX Authenticator on each call.
 */
using PrinoVex.Web.MBOX;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.ProviderFacade
{
    public class MBoxFacade : ProviderFacade
    {
        public MBoxFacade()
            : base()
        {
            this.SetUserProvider<PrinoVex.Web.MBOX.UserProvider>();
        }

        public override IResourceServices GetResourceService(
            ResourceServiceContext ResourceServiceContext)
        {
            var resourceService = new MBoxResourceService();
            resourceService.Initialize(GetCurrentUserAuthenticator(ResourceServiceContext, new Authenticator()),
                ResourceServiceContext.ProviderResourceContext);
            return resourceService;
        }
    }

    public class MBoxResourceService : ResourceServices
    {
        public MBoxResourceService()
            : base()
        {
            this.SetEmailProvider<PrinoVex.Web.MBOX.EmailProvider>();
        }
    }
}
