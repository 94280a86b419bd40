/*
 * Exposes the Google backend as a provider facade. The constructor fixes the field selectors used
 * for listing users and registers the user provider. GetResourceService pairs a new resource
 * service, offering email, documents, calendar and contacts, with the authenticator that
 * GetCurrentUserAuthenticator returns for a new Google Authenticator.
 */
using PrinoVex.Web.Google;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.ProviderFacade
{
    public class GoogleFacade : ProviderFacade
    {
        public GoogleFacade()
            : base()
        {
            // Both selector arrays hold the same two entries: the paging-token field, and a
            // users(...) selector limited to id, primaryEmail, orgUnitPath and name.
            UserIdSelectionFields = new string[] { "nextPageToken",
            "users(id, primaryEmail,orgUnitPath,name)" };
            UserSelectionFields = new string[] { "nextPageToken",
            "users(id, primaryEmail,orgUnitPath,name)" };
            this.SetUserProvider<UserProvider>();
        }

        public override IResourceServices GetResourceService(
            ResourceServiceContext ResourceServiceContext)
        {
            var resourceService = new GoogleResourceService();
            resourceService.Initialize(GetCurrentUserAuthenticator(ResourceServiceContext, new Authenticator()),
                ResourceServiceContext.ProviderResourceContext);
            return resourceService;
        }

    }

    public class GoogleResourceService : ResourceServices
    {
        public GoogleResourceService()
            : base()
        {
            this.SetEmailProvider<EmailProvider>();
            this.SetDocumentProvider<DocumentProvider>();
            this.SetCalendarProvider<CalendarProvider>();
            this.SetContactProvider<ContactProvider>();
        }
    }

}
