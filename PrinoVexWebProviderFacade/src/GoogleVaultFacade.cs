using PrinoVex.Web.GoogleVault;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.ProviderFacade
{
    public class GoogleVaultFacade : ProviderFacade
    {
        public GoogleVaultFacade()
            : base()
        {
            // nextPageToken is selected along with users so that listing can continue across
            // pages.
            UserIdSelectionFields = new string[] { "nextPageToken",
            "users(id, primaryEmail,orgUnitPath,name)" };
            // Full user queries request the same fields as ID-only queries.
            UserSelectionFields = new string[] { "nextPageToken",
            "users(id, primaryEmail,orgUnitPath,name)" };
            this.SetUserProvider<UserProvider>();
        }

        public override IResourceServices GetResourceService(
            ResourceServiceContext ResourceServiceContext)
        {
            //Autheticate user since we need to create the requested resource agent
            var resourceService = new GoogleVaultResourceService();
            // GetCurrentUserAuthenticator signs in once per resource ID, as the resource ID and
            // non-admin, on its own copy of the project's config.
            resourceService.Initialize(GetCurrentUserAuthenticator(ResourceServiceContext, new GoogleVault.Authenticator()), ResourceServiceContext.ProviderResourceContext);
            return resourceService;
        }
    }

    public class GoogleVaultResourceService : ResourceServices
    {
        public GoogleVaultResourceService()
            : base()
        {
            this.SetEmailProvider<EmailProvider>();
            this.SetDocumentProvider<DocumentProvider>();
            this.SetCalendarProvider<CalendarProvider>();
            this.SetContactProvider<ContactProvider>();
        }
    }
}
