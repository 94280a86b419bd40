/*
 * Maps a provider type to its authenticator and facade classes and uses them to connect to a mail,
 * file or archive platform, read one user's metadata, or page through all users, sites, teams or
 * groups. GetInitializedProviderFacade is the entry point that ties these together: it builds an
 * authenticator from the config, authenticates it, then creates the facade for the same type and
 * hands it that authenticator. The two factory switches pair up: each type given the Microsoft
 * authenticator gets MicrosoftFacade, and each type given the file system authenticator gets
 * FileSystemFacade.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.ProviderFacade;
using Authenticator_Microsoft = PrinoVex.Web.SysMicrosoft.Authenticator;

namespace PrinoVex.Web.ExecutionService.Utility
{
    /// <summary>
    /// Stateless helpers; nothing is cached, so each call builds new authenticator and facade
    /// objects.
    /// </summary>
    public static class ProviderFacadesUtil
    {
        /// <summary>
        /// The order matters here: the authenticator is initialized and authenticated before the
        /// facade sees it, and SetUserAuthenticator runs before Initialize. Only provider types
        /// listed in GetAuthenticator and GetProviderFacade can be used.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IProviderFacade GetInitializedProviderFacade(AuthenticationConfig authenticationConfig, ProviderType providerType)            
        {
            var authenticator = GetInitializedAuthenticator(authenticationConfig, providerType);
            authenticator.Authenticate();
            var facade = GetProviderFacade(providerType);
            facade.SetUserAuthenticator(authenticator);
            facade.Initialize(authenticator);
            return facade;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IAuthenticator GetInitializedAuthenticator(AuthenticationConfig authenticationConfig, ProviderType providerType)
        {
            var authenticator = GetAuthenticator(providerType);
            // The instance that Initialize returns replaces the one just created, so the code does
            // not assume they are the same object.
            authenticator = authenticator.Initialize(authenticationConfig);
            return authenticator;
        }

        /// <summary>
        /// Looks the user up by email and returns the provider's metadata for them. For a user the
        /// platform does not return, an item is built from the email and the database user's first
        /// and last names so metadata can still be fetched. A found user keeps the platform's
        /// details and only takes the given password. A MailBoxDoesNotExist provider error gives
        /// metadata for the email with the existence flag false; other exceptions go to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UserMetaData GetUserMetaData(IProviderFacade providerFacade, string UserEmailId, string Password, User DBUser)
        {
            UserMetaData userMetaData;

            try
            {
                var userItem = providerFacade.ReadUser(new ProviderSelect(UserEmailId));
                if (userItem == null)
                {
                    // DBUser is read only on this path, when the provider returns no user for the
                    // email.
                    userItem = new UserItem(UserEmailId)
                    {
                        Password = Password,
                        FirstName = DBUser.FirstName,
                        LastName = DBUser.LastName
                    };
                }
                else
                {
                    userItem.Password = Password;
                }
                userMetaData = providerFacade.GetUserMetaData(userItem);
            }
            catch (ProviderException pe) when (pe.Error.ErrorCode == ErrorCode.MailBoxDoesNotExist)
            {
                userMetaData = new UserMetaData(UserEmailId);
                // This result is what SyncUserExecutionOptionPermissions checks before it reads
                // any application data.
                userMetaData.SetIsUserExist(false);
            }
            return userMetaData;
        }

        /// <summary>
        /// Several provider types share one authenticator: OneDrive and the Office 365 archive use
        /// the Microsoft one, and Google Drive, the two source servers, eDiscovery SharePoint and
        /// the MSG and PDF folders use the file system one.
        /// Unlisted types return null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IAuthenticator GetAuthenticator(ProviderType providerType)
        {
            // Adding a provider type means a case here and a matching case in GetProviderFacade.
            switch (providerType)
            {
                case ProviderType.Google_GSuite:
                    return new Google.Authenticator();
                case ProviderType.Microsoft_Exchange:
                    return new MicrosoftExchange.Authenticator();
                case ProviderType.Microsoft_Office365:
                    return new Authenticator_Microsoft();
                case ProviderType.Google_GVault:
                    return new GoogleVault.Authenticator();
                case ProviderType.PST:
                    return new PST.Authenticator();
                case ProviderType.IBM_LotusNotes:
                    return new LotusNotes.Authenticator();
                case ProviderType.FileSystem:
                    return new FileSystem.Authenticator();
                case ProviderType.OneDrive:
                    return new Authenticator_Microsoft();
                case ProviderType.GoogleDrive:
                    return new FileSystem.Authenticator();
                case ProviderType.IMAP:
                    return new IMAP.Authenticator();
                case ProviderType.VeritasSourceServer:
                    return new FileSystem.Authenticator();
                case ProviderType.EnCaseSourceServer:
                    return new FileSystem.Authenticator();
                case ProviderType.Elasticsearch:
                    return new ElasticSearch.Authenticator();
                case ProviderType.EDiscoverySharePoint:
                    return new FileSystem.Authenticator();
                case ProviderType.MBOX:
                    return new MBOX.Authenticator();
                case ProviderType.Microsoft_Office365_Archive:
                    return new Authenticator_Microsoft();
                case ProviderType.MSG:
                    return new FileSystem.Authenticator();
                case ProviderType.PDF:
                    return new FileSystem.Authenticator();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Follows GetAuthenticator case by case, so each facade gets the authenticator type it is
        /// paired with; unlisted types give null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IProviderFacade GetProviderFacade(ProviderType providerType)
        {
            switch (providerType)
            {
                case ProviderType.Google_GSuite:
                    return new GoogleFacade();
                case ProviderType.Microsoft_Exchange:
                    return new MicrosoftExchangeFacade();
                case ProviderType.Microsoft_Office365:
                    return new MicrosoftFacade();
                case ProviderType.Google_GVault:
                    return new GoogleVaultFacade();
                case ProviderType.PST:
                    return new PSTFacade();
                case ProviderType.IBM_LotusNotes:
                    return new LotusNotesFacade();
                case ProviderType.FileSystem:
                    return new FileSystemFacade();
                case ProviderType.OneDrive:
                    return new MicrosoftFacade();
                case ProviderType.GoogleDrive:
                    return new FileSystemFacade();
                case ProviderType.IMAP:
                    return new ImapFacade();
                case ProviderType.VeritasSourceServer:
                    return new FileSystemFacade();
                case ProviderType.EnCaseSourceServer:
                    return new FileSystemFacade();
                case ProviderType.Elasticsearch:
                    return new ElasticSearchFacade();
                case ProviderType.EDiscoverySharePoint:
                    return new FileSystemFacade();
                case ProviderType.MBOX:
                    return new MBoxFacade();
                case ProviderType.Microsoft_Office365_Archive:
                    return new MicrosoftFacade();
                case ProviderType.MSG:
                    return new FileSystemFacade();
                case ProviderType.PDF:
                    return new FileSystemFacade();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads every item of one resource kind from the provider, 500 per page, into one list.
        /// Each resource name and its Resource variant lead to the same read call. The returned
        /// iterator is cast to IPageIterator&lt;TResourceItem&gt;, so TResourceItem must match what
        /// that call yields or the cast throws InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<TResourceItem> GetResources<TResourceItem>(IProviderFacade providerFacade, ResourceName ResourceName) where TResourceItem : ProviderItem
        {
            var query = new ProviderQuery { PageSize = 500 };
            IPageIterator<TResourceItem> iPageIterator = null;
            switch (ResourceName)
            {
                case ResourceName.UserResource:
                case ResourceName.User:
                    iPageIterator = (IPageIterator<TResourceItem>)providerFacade.ReadUsers(query);
                    break;
                case ResourceName.WebCollectionResource:
                case ResourceName.Site:
                    iPageIterator = (IPageIterator<TResourceItem>)providerFacade.ReadSites(query);
                    break;
                case ResourceName.TeamResource:
                case ResourceName.Team:
                    iPageIterator = (IPageIterator<TResourceItem>)providerFacade.ReadTeams(query);
                    break;
                case ResourceName.GroupResource:
                case ResourceName.Group:
                    iPageIterator = (IPageIterator<TResourceItem>)providerFacade.ReadGroups(query);
                    break;
                case ResourceName.AclResource:
                    break;
            }
            var resources = new List<TResourceItem>();
            // The do-while reads the first page before asking HasNextPage, so the first page is
            // added even when it is the only one.
            do
            {
                resources.AddRange(iPageIterator.GetPageData());
            }
            while (iPageIterator.HasNextPage());

            return resources;
        }
    }
}
