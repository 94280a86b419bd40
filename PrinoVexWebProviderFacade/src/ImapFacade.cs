/*
 * Exposes the IMAP backend as a provider facade that signs in to each mailbox with its own
 * credentials. GetResourceService builds an IMAP-only config from the context's resource ID and
 * password plus the project's IMAP server settings. It then authenticates and wraps the result in
 * a resource service offering email, documents, calendar and contacts.
 */
using PrinoVex.Web.IMAP;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.ProviderFacade
{
    public class ImapFacade : ProviderFacade
    {
        /// <summary>
        /// One lock object is shared by every ImapFacade instance in the process, so resource
        /// services are built one at a time across all of them.
        /// </summary>
        static public object LockObject;
        static ImapFacade()
        {
            LockObject = new object();
        }

        public ImapFacade()
            : base()
        {
            this.SetUserProvider<UserProvider>();
        }

        public override IResourceServices GetResourceService(
            ResourceServiceContext ResourceServiceContext)
        {
            // Do not remove below lock.
            // Command Channel catches exception then
            // auth cannot be null
            ImapResourceService resourceService = null;
            lock (LockObject)
            {
                //Autheticate user since we need to create the requested resource agent
                IAuthenticator auth = new Authenticator();
                var authConfig = AuthenticationConfig.DeserializeFromJSonString(
                    ResourceServiceContext.ProjectAuthConfig.AuthConfig.SerializeToJSonString());
                // The new IMAP-type config carries only the user ID, password, server URL, IMAP
                // settings and domain name; no other project setting is copied into it.
                var tempConfig = new AuthenticationConfig(AuthenticationType.IMAP);
                tempConfig.SetUserID(ResourceServiceContext.ResourceID);
                tempConfig.SetPassword(ResourceServiceContext.Password);
                // The server URL is read from authConfig.IMAP.Url, so the project's auth config
                // must contain IMAP settings or this line throws.
                tempConfig.SetServerUrl(authConfig.IMAP.Url);
                tempConfig.SetIMAP(authConfig.IMAP);
                tempConfig.SetDomainName(authConfig.DomainName);
                //Autheticate user since we need to create the requested resource agent
                auth.Initialize(tempConfig.SetUserID(ResourceServiceContext.ResourceID).SetIsAdminUser(false)).Authenticate();
                resourceService = new ImapResourceService();
                resourceService.Initialize(auth,
                    ResourceServiceContext.ProviderResourceContext);
            }
            return resourceService;

        }
    }

    public class ImapResourceService : ResourceServices
    {
        public ImapResourceService()
            : base()
        {
            this.SetEmailProvider<EmailProvider>();
            this.SetDocumentProvider<DocumentProvider>();
            this.SetCalendarProvider<CalendarProvider>();
            this.SetContactProvider<ContactProvider>();
        }
    }
}
