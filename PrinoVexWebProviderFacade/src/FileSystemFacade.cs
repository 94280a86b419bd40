/*
 * Exposes the file-system backend as a provider facade that authenticates inline on each call
 * instead of through a base helper. It reads the project's auth config, signs in as the requested
 * resource, and hands the authenticated object to a new resource service offering email,
 * documents, calendar and contacts.
 */
using PrinoVex.Web.FileSystem;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.ProviderFacade
{
    public class FileSystemFacade : ProviderFacade
    {
        public FileSystemFacade()
            : base()
        {
            this.SetUserProvider<UserProvider>();
        }

        public override IResourceServices GetResourceService(
            ResourceServiceContext ResourceServiceContext)
        {
            IAuthenticator auth = new Authenticator();
            // The setters below act on the object returned by this JSON round trip, not on
            // ProjectAuthConfig.AuthConfig itself.
            var authConfig = AuthenticationConfig.DeserializeFromJSonString(
                ResourceServiceContext.ProjectAuthConfig.AuthConfig.SerializeToJSonString());
            // The user is the resource ID and is never marked admin. Authenticate finishes before
            // the resource service is initialized, and no lock is taken, so concurrent calls each
            // sign in on their own.
            auth.Initialize(authConfig.SetUserID(ResourceServiceContext.ResourceID).SetIsAdminUser(false)).Authenticate();
            var resourceService = new FilesystemResourceService();
            resourceService.Initialize(auth,
                ResourceServiceContext.ProviderResourceContext);
            return resourceService;
        }
    }

    public class FilesystemResourceService : ResourceServices
    {
        public FilesystemResourceService()
            : base()
        {
            this.SetEmailProvider<EmailProvider>();
            this.SetDocumentProvider<DocumentProvider>();
            this.SetCalendarProvider<CalendarProvider>();
            this.SetContactProvider<ContactProvider>();
        }
    }
}
