/*
 * Wraps one user, group, team and site provider behind a single facade and forwards reads and
 * writes to them, stamping the configured field lists onto each query first. Each provider is
 * created by a Set*Provider call and must exist before Initialize, which hands it the facade's
 * authenticator unless it already has one. Separately, a concurrent cache holds one initialized
 * authenticator per resource ID, built from the project's auth configuration and reused on later
 * lookups. PSTFacade configures only the user provider and builds a PSTResourceService whose
 * authenticator comes from that cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using PrinoVex.Web.ElasticSearch;

namespace PrinoVex.Web.ProviderFacade
{
    public abstract class ProviderFacade : IProviderFacade
    {
        /// <summary>
        /// Authenticators that have already been initialized, keyed by resource ID; kept for the
        /// facade's lifetime and safe for concurrent lookups and adds.
        /// </summary>
        private readonly ConcurrentDictionary<string, Common.IAuthenticator> ResourceAuthenticators;
        /// <summary>
        /// Copied from the authenticator passed to Initialize.
        /// </summary>
        private string UserEmailID { get; set; }
        private Common.IAuthenticator Authenticator { get; set; }
        private Common.IUserProvider<Common.UserItem> UserProviderInstance { get; set; }
        private Common.IGroupProvider<Common.GroupItem> GroupProviderInstance { get; set; }
        private Common.ITeamProvider<Common.TeamItem> TeamProviderInstance { get; set; }
        private Common.ISiteProvider<Common.SiteItem> SiteProviderInstance { get; set; }

        public ProviderFacade()
        {
            ResourceAuthenticators = new ConcurrentDictionary<string, Common.IAuthenticator>();
        }

        /// <summary>
        /// Creates a new provider through its parameterless constructor, replacing any earlier one;
        /// call before Initialize, which only wires providers that exist at that moment.
        /// </summary>
        public void SetUserProvider<TUserProvider>() where TUserProvider : Common.IUserProvider<Common.UserItem>, new()
        {
            UserProviderInstance = new TUserProvider();
        }

        public void SetGroupProvider<TGroupProvider>() where TGroupProvider : Common.IGroupProvider<Common.GroupItem>, new()
        {
            GroupProviderInstance = new TGroupProvider();
        }

        public void SetTeamProvider<TTeamProvider>() where TTeamProvider : Common.ITeamProvider<Common.TeamItem>, new()
        {
            TeamProviderInstance = new TTeamProvider();
        }

        public void SetSiteProvider<TSiteProvider>() where TSiteProvider : Common.ISiteProvider<Common.SiteItem>, new()
        {
            SiteProviderInstance = new TSiteProvider();
        }

        /// <summary>
        /// For each provider that is set, attaches this authenticator only when the provider has
        /// none, so one set earlier through Set*Authenticator is kept, then initializes it; unset
        /// providers are skipped. Returns this so the call can be chained.
        /// </summary>
        public IProviderFacade Initialize(Common.IAuthenticator Authenticator)
        {
            this.Authenticator = Authenticator;
            UserEmailID = Authenticator.UserEmailID;
            if (UserProviderInstance != null)
            {
                if (UserProviderInstance.Authenticator == null)
                {
                    UserProviderInstance.SetAuthenticator(Authenticator);
                }
                UserProviderInstance.Initialize();
            }
            if (GroupProviderInstance != null)
            {
                if (GroupProviderInstance.Authenticator == null)
                {
                    GroupProviderInstance.SetAuthenticator(Authenticator);
                }
                GroupProviderInstance.Initialize();
            }
            if (TeamProviderInstance != null)
            {
                if (TeamProviderInstance.Authenticator == null)
                {
                    TeamProviderInstance.SetAuthenticator(Authenticator);
                }
                TeamProviderInstance.Initialize();
            }
            if (SiteProviderInstance != null)
            {
                if (SiteProviderInstance.Authenticator == null)
                {
                    SiteProviderInstance.SetAuthenticator(Authenticator);
                }
                SiteProviderInstance.Initialize();
            }
            return this;
        }
        public string[] UserIdSelectionFields { get; set; }
        public string[] UserSelectionFields { get; set; }

        /// <summary>
        /// Replaces the provider's authenticator without the null check Initialize does; the user
        /// provider must already be set or the call throws NullReferenceException.
        /// </summary>
        public void SetUserAuthenticator(Common.IAuthenticator Authenticator)
        {
            UserProviderInstance.SetAuthenticator(Authenticator);
        }

        /// <summary>
        /// Overwrites SelectFields on the caller's object, so any fields the caller chose are lost
        /// and the facade's list, even if null, is used.
        /// </summary>
        public Common.UserItem ReadUser(Common.ProviderSelect ProviderSelect)
        {
            ProviderSelect.SelectFields = UserSelectionFields;
            return UserProviderInstance.Read(ProviderSelect);
        }

        /// <summary>
        /// Uses the same provider Read as ReadUsers; only the field list differs, letting callers
        /// fetch just identifiers.
        /// </summary>
        public Common.IPageIterator<Common.UserItem> ReadUserIds(Common.ProviderQuery ProviderQuery)
        {
            ProviderQuery.SelectFields = UserIdSelectionFields;
            return UserProviderInstance.Read(ProviderQuery);
        }

        public Common.IPageIterator<Common.UserItem> ReadUsers(Common.ProviderQuery ProviderQuery)
        {
            ProviderQuery.SelectFields = UserSelectionFields;
            return UserProviderInstance.Read(ProviderQuery);
        }

        public Common.UserMetaData GetUserMetaData(Common.UserItem UserItem)
        {
            return UserProviderInstance.GetUserMetaData(UserItem);
        }

        public Common.UserItem WriteUser(Common.UserItem UserItem)
        {
            return UserProviderInstance.Write(UserItem);
        }

        public string[] GroupIdSelectionFields { get; set; }
        public string[] GroupSelectionFields { get; set; }

        public void SetGroupAuthenticator(Common.IAuthenticator Authenticator)
        {
            GroupProviderInstance.SetAuthenticator(Authenticator);
        }



        public Common.IPageIterator<Common.GroupItem> ReadGroupIds(Common.ProviderQuery ProviderQuery)
        {
            ProviderQuery.SelectFields = GroupIdSelectionFields;
            return GroupProviderInstance.Read(ProviderQuery);
        }


        public Common.IPageIterator<Common.GroupItem> ReadGroups(Common.ProviderQuery ProviderQuery)
        {
            ProviderQuery.SelectFields = GroupSelectionFields;
            return GroupProviderInstance.Read(ProviderQuery);
        }

        public Common.GroupItem ReadGroup(Common.ProviderSelect ProviderSelect)
        {
            ProviderSelect.SelectFields = GroupSelectionFields;
            return GroupProviderInstance.Read(ProviderSelect);
        }

        public Common.GroupItem WriteGroup(Common.GroupItem GroupItem)
        {
            return GroupProviderInstance.Write(GroupItem);
        }

        public string[] TeamIdSelectionFields { get; set; }
        public string[] TeamSelectionFields { get; set; }

        public void SetTeamAuthenticator(Common.IAuthenticator Authenticator)
        {
            TeamProviderInstance.SetAuthenticator(Authenticator);
        }




        /// <summary>
        /// Uses TeamIdSelectionFields, not TeamSelectionFields, so listing teams returns the ID
        /// field set while ReadTeam returns the full set.
        /// </summary>
        public Common.IPageIterator<Common.TeamItem> ReadTeams(Common.ProviderQuery ProviderQuery)
        {
            ProviderQuery.SelectFields = TeamIdSelectionFields;
            return TeamProviderInstance.Read(ProviderQuery);
        }


        public Common.TeamItem ReadTeam(Common.ProviderSelect ProviderSelect)
        {
            ProviderSelect.SelectFields = TeamSelectionFields;
            return TeamProviderInstance.Read(ProviderSelect);
        }

        public Common.TeamItem WriteTeam(Common.TeamItem TeamItem)
        {
            return TeamProviderInstance.Write(TeamItem);
        }

        /// <summary>
        /// Passes the team straight to the provider and returns its result unchanged.
        /// </summary>
        public bool CompleteMigrationMode(Common.TeamItem TeamItem)
        {
            return TeamProviderInstance.CompleteMigrationMode(TeamItem);
        }

        public string[] SiteIdSelectionFields { get; set; }
        public string[] SiteSelectionFields { get; set; }

        public void SetSiteAuthenticator(Common.IAuthenticator Authenticator)
        {
            SiteProviderInstance.SetAuthenticator(Authenticator);
        }


        /// <summary>
        /// As with teams, listing sites uses the ID field list and ReadSite uses the full list.
        /// </summary>
        public Common.IPageIterator<Common.SiteItem> ReadSites(Common.ProviderQuery ProviderQuery)
        {
            ProviderQuery.SelectFields = SiteIdSelectionFields;
            return SiteProviderInstance.Read(ProviderQuery);
        }

        public Common.SiteItem ReadSite(Common.ProviderSelect ProviderSelect)
        {
            ProviderSelect.SelectFields = SiteSelectionFields;
            return SiteProviderInstance.Read(ProviderSelect);
        }

        public Common.SiteItem WriteSite(Common.SiteItem SiteItem)
        {
            return SiteProviderInstance.Write(SiteItem);
        }

        /// <summary>
        /// Returns the cached authenticator for the resource ID if there is one, in which case the
        /// passed-in instance is ignored. Otherwise it configures and authenticates the passed-in
        /// instance as that resource, caches it and returns it.
        /// </summary>
        private Common.IAuthenticator ResourceAuthenticator(ResourceServiceContext ResourceServiceContext, Common.IAuthenticator Authenticator)
        {
            // TryGetValue writes the cached instance into the Authenticator parameter, which is
            // why returning Authenticator here yields the cached one.
            if (ResourceAuthenticators.Keys.Contains(ResourceServiceContext.ResourceID) && ResourceAuthenticators.TryGetValue(ResourceServiceContext.ResourceID, out Authenticator))
            {
                return Authenticator;
            }
            // Serializing and deserializing the project config yields the object that the Set
            // calls below change, rather than changing ProjectAuthConfig.AuthConfig directly.
            var AuthenticationConfig = Common.AuthenticationConfig.DeserializeFromJSonString(ResourceServiceContext.ProjectAuthConfig.AuthConfig.SerializeToJSonString());
            // The resource ID acts as the user the authenticator signs in as, with admin rights
            // turned off.
            AuthenticationConfig.SetUserID(ResourceServiceContext.ResourceID);
            AuthenticationConfig.SetIsAdminUser(false);
            // When the config has no domain, one is derived from the admin email address.
            if (string.IsNullOrEmpty(AuthenticationConfig.DomainName))
            {
                AuthenticationConfig.SetDomainName(Common.Helper.GetDomainNameFromEmailAdress(AuthenticationConfig.AdminEmailID));
            }
            // Authentication runs before caching, so an exception here leaves nothing in the cache
            // and the next call tries again.
            Authenticator.Initialize(AuthenticationConfig).Authenticate();
            // If another thread added this resource ID first, TryAdd returns false and this call
            // still returns its own authenticator, which is not cached.
            ResourceAuthenticators.TryAdd(ResourceServiceContext.ResourceID,Authenticator);
            return Authenticator;
        }

        /// <summary>
        /// The typed wrappers below all delegate to ResourceAuthenticator with the same arguments.
        /// </summary>
        private Common.IAuthenticator GetCurrentTeamAuthenticator(ResourceServiceContext ResourceServiceContext, Common.IAuthenticator Authenticator)
        {
            return ResourceAuthenticator( ResourceServiceContext, Authenticator);
        }
        private Common.IAuthenticator GetCurrentGroupAuthenticator(ResourceServiceContext ResourceServiceContext, Common.IAuthenticator Authenticator)

        {
            return ResourceAuthenticator(ResourceServiceContext, Authenticator);
        }
        private Common.IAuthenticator GetCurrentSiteAuthenticator(ResourceServiceContext ResourceServiceContext, Common.IAuthenticator Authenticator)
        {
            return ResourceAuthenticator(ResourceServiceContext, Authenticator);
        }

        public Common.IAuthenticator GetCurrentUserAuthenticator(ResourceServiceContext ResourceServiceContext, Common.IAuthenticator Authenticator)
        {
            return ResourceAuthenticator(ResourceServiceContext, Authenticator);
        }

        public Common.IAuthenticator GetCurrentGenericResourceAuthenticator(ResourceServiceContext ResourceServiceContext, Common.IAuthenticator Authenticator)
        {
            return ResourceAuthenticator(ResourceServiceContext, Authenticator);
        }

        /// <summary>
        /// Every branch ends in ResourceAuthenticator, so the resource name picks only the wrapper;
        /// for a given resource ID the result is the same authenticator.
        /// </summary>
        public Common.IAuthenticator GetCurrentResourceAuthenticator(ResourceServiceContext ResourceServiceContext, Common.IAuthenticator Authenticator)
        {
            switch (ResourceServiceContext.ProviderResourceContext.ResourceName)
            {
                case Common.ResourceName.User:
                    return GetCurrentUserAuthenticator(ResourceServiceContext, Authenticator);
                    
                case Common.ResourceName.Group:
                    return GetCurrentGroupAuthenticator(ResourceServiceContext, Authenticator);
                case Common.ResourceName.Team:
                    return GetCurrentTeamAuthenticator(ResourceServiceContext, Authenticator);
                case Common.ResourceName.Site:
                    return GetCurrentSiteAuthenticator(ResourceServiceContext, Authenticator);

                // PST and any name not listed above take the generic path.
                case Common.ResourceName.PST:
                default:
                    return GetCurrentGenericResourceAuthenticator(ResourceServiceContext, Authenticator);
            }
        }

        /// <summary>
        /// Requires the user provider to be set; the context is handed to it unchanged.
        /// </summary>
        public void SetUserProviderResourceContext(Common.ProviderResourceContext ProviderResourceContext)
        {
            UserProviderInstance.SetProviderResourceContext(ProviderResourceContext);
        }

        /// <summary>
        /// Subclasses build the resource service for the given context.
        /// </summary>
        public abstract IResourceServices GetResourceService(ResourceServiceContext ResourceServiceContext);
    }

    /// <summary>
    /// Configures only the user provider, so the group, team and site members would throw
    /// NullReferenceException and Initialize skips them.
    /// </summary>
    public class PSTFacade : ProviderFacade
    {
        public PSTFacade()
            : base()
        {
            // Both lists hold the same two entries, so ReadUserIds and ReadUsers request identical
            // fields.
            UserIdSelectionFields = new string[] { "nextPageToken", "users(id, primaryEmail,orgUnitPath,name)" };
            UserSelectionFields = new string[] { "nextPageToken", "users(id, primaryEmail,orgUnitPath,name)" };
            SetUserProvider<PST.UserProvider>();
        }

        /// <summary>
        /// Builds a new service on each call, but the authenticator it receives is cached per
        /// resource ID.
        /// </summary>
        public override IResourceServices GetResourceService(ResourceServiceContext ResourceServiceContext)
        {
            var ResourceServices = new PSTResourceService();
            // A fresh PST.Authenticator is created every call yet is used only when no
            // authenticator is cached for this resource ID.
            ResourceServices.Initialize(GetCurrentUserAuthenticator(ResourceServiceContext, new PST.Authenticator()), ResourceServiceContext.ProviderResourceContext);
            return ResourceServices;
        }
    }
    /// <summary>
    /// Registers the PST email, document, calendar and contact providers when it is constructed.
    /// </summary>
    public class PSTResourceService : ResourceServices
    {
        public PSTResourceService()
        {
            SetEmailProvider<PST.EmailProvider>();
            SetDocumentProvider<PST.DocumentProvider>();
            SetCalendarProvider<PST.CalendarProvider>();
            SetContactProvider<PST.ContactProvider>();
        }
    }
    /// <summary>
    /// Carries what the facade needs to authenticate and serve one resource.
    /// </summary>
    public class ResourceServiceContext
    {
        /// <summary>
        /// Key for the authenticator cache and the user ID placed into the auth config.
        /// </summary>
        public string ResourceID { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Source of the auth settings that are copied and tailored for each resource.
        /// </summary>
        public PrinoVex.Web.DataProvider.Model.Master.ProjectAuthConfig ProjectAuthConfig { get; set; }
        /// <summary>
        /// Its ResourceName selects the authenticator path, and it is passed on to the resource
        /// service's Initialize.
        /// </summary>
        public Common.ProviderResourceContext ProviderResourceContext { get; set; }
    }
}
