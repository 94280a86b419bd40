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
            IAuthenticator auth = new Authenticator();
            // The config is rebuilt from JSON, so the per-account user ID and admin flag are set
            // on that new object.
            var authConfig = AuthenticationConfig.DeserializeFromJSonString(
                ResourceServiceContext.ProjectAuthConfig.AuthConfig.SerializeToJSonString());
            // Authentication runs as the resource ID, non-admin, before the service is created.
            auth.Initialize(authConfig.SetUserID(ResourceServiceContext.ResourceID).SetIsAdminUser(false)).Authenticate();

            var resourceService = new GoogleVaultResourceService();
            // The authenticator handed to the service comes from GetCurrentUserAuthenticator.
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
