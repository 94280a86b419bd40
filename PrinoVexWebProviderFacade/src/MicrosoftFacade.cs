/*
 * Exposes the SysMicrosoft backend as the widest provider facade here. The facade registers user,
 * group, team and site providers. Its resource service adds categories, tasks, group members, team
 * members, channels, channel messages and site list items to the usual email, documents, calendar
 * and contacts. GetResourceService authenticates through GetCurrentResourceAuthenticator. The
 * resource service's Initialize chooses the email provider from the mailbox mode before handing
 * off to the base class.
 */
using PrinoVex.Web.SysMicrosoft;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.ProviderFacade
{
    public class MicrosoftFacade : ProviderFacade
    {
        public MicrosoftFacade()
            : base()
        {
            // Unlike the Google facades, this array has a single entry holding the whole
            // comma-separated field list, including manager, photo and passwordprofile.
            UserSelectionFields = new string[] { "id,givenname,surname,displayname,mail,userprincipalname,preferredlanguage,"
           + "jobtitle,department,businessphones,manager,officelocation,faxnumber,mobilephone,streetaddress,city,state,postalcode,"
           + "country,photo,mailnickname,proxyaddresses,responsibilities,passwordprofile" };
            this.SetUserProvider<UserProvider>();
            this.SetGroupProvider<GroupProvider>();
            this.SetTeamProvider<TeamProvider>();
            this.SetSiteProvider<SiteProvider>();
        }

        public override IResourceServices GetResourceService(
            ResourceServiceContext ResourceServiceContext)
        {
            var resourceService = new MicrosoftResourceService();
            resourceService.Initialize(GetCurrentResourceAuthenticator(ResourceServiceContext, new Authenticator()),
                ResourceServiceContext.ProviderResourceContext);
            return resourceService;
        }
    }

    public class MicrosoftResourceService : ResourceServices
    {
        public MicrosoftResourceService()
            : base()
        {
            this.SetEmailProvider<EmailProvider>();
            this.SetDocumentProvider<DocumentProvider>();
            this.SetCalendarProvider<CalendarProvider>();
            this.SetContactProvider<ContactProvider>();
            this.SetCategoryProvider<CategoryProvider>();
            this.SetTaskProvider<TasksProvider>();

            this.SetGroupMemberProvider<GroupMemberProvider>();

            this.SetTeamMemberProvider<TeamMemberProvider>();
            this.SetTeamChannelProvider<TeamChannelProvider>();
            this.SetTeamChannelMessagesProvider<TeamChannelMessagesProvider>();

            this.SetSiteProvider<SiteProvider>();
            this.SetSiteListItemProvider<SiteListItemProvider>();
            this.SetSiteGenericListItemProvider<SiteListItemItemProvider>();
            
        }

        public override IResourceServices Initialize(IAuthenticator Authenticator
            , ProviderResourceContext ProviderResourceContext)
        {
            // This runs after the constructor has registered the SysMicrosoft EmailProvider. In
            // FullMailbox mode it is replaced with the Exchange EmailProvider, and every other
            // mode keeps the default. The swap is done before base.Initialize is called, so it is
            // already in place when the base class takes over.
            if (ProviderResourceContext.MailboxMode == MailboxMode.FullMailbox)
                this.SetEmailProvider<PrinoVex.Web.MicrosoftExchange.EmailProvider>();
            return base.Initialize(Authenticator, ProviderResourceContext);
        }
    }
}
