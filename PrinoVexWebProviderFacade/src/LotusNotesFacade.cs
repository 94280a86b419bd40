/*
 * Exposes the Lotus Notes backend as a provider facade. It registers the user provider. Each
 * GetResourceService call pairs a new resource service, offering email, documents, calendar and
 * contacts, with the authenticator that GetCurrentUserAuthenticator returns for a new Lotus Notes
 * Authenticator.
 */
using PrinoVex.Web.LotusNotes;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.ProviderFacade
{
    public class LotusNotesFacade : ProviderFacade
    {
        public LotusNotesFacade()
            : base()
        {
            this.SetUserProvider<UserProvider>();
        }

        public override IResourceServices GetResourceService(
            ResourceServiceContext ResourceServiceContext)
        {
            var resourceService = new LotusNotesResourceService();
            resourceService.Initialize(GetCurrentUserAuthenticator(ResourceServiceContext, new Authenticator()),
                ResourceServiceContext.ProviderResourceContext);
            return resourceService;
        }
    }

    public class LotusNotesResourceService : ResourceServices
    {
        public LotusNotesResourceService()
            : base()
        {
            this.SetEmailProvider<EmailProvider>();
            this.SetDocumentProvider<DocumentProvider>();
            this.SetCalendarProvider<CalendarProvider>();
            this.SetContactProvider<ContactProvider>();
        }
    }
}
