using PrinoVex.Web.Common;

namespace PrinoVex.Web.ProviderFacade
{
    /// <summary>
    /// How the execution service and the handler reach a provider: its users, groups, teams and
    /// sites, and a ResourceServices for one resource (the public members of ProviderFacade).
    /// </summary>
    public interface IProviderFacade
    {
        IProviderFacade Initialize(IAuthenticator Authenticator);

        void SetUserAuthenticator(IAuthenticator Authenticator);
        UserItem ReadUser(ProviderSelect ProviderSelect);
        IPageIterator<UserItem> ReadUserIds(ProviderQuery ProviderQuery);
        IPageIterator<UserItem> ReadUsers(ProviderQuery ProviderQuery);
        UserMetaData GetUserMetaData(UserItem UserItem);
        UserItem WriteUser(UserItem UserItem);
        void SetUserProviderResourceContext(ProviderResourceContext ProviderResourceContext);

        void SetGroupAuthenticator(IAuthenticator Authenticator);
        IPageIterator<GroupItem> ReadGroupIds(ProviderQuery ProviderQuery);
        IPageIterator<GroupItem> ReadGroups(ProviderQuery ProviderQuery);
        GroupItem ReadGroup(ProviderSelect ProviderSelect);
        GroupItem WriteGroup(GroupItem GroupItem);

        void SetTeamAuthenticator(IAuthenticator Authenticator);
        IPageIterator<TeamItem> ReadTeams(ProviderQuery ProviderQuery);
        TeamItem ReadTeam(ProviderSelect ProviderSelect);
        TeamItem WriteTeam(TeamItem TeamItem);
        bool CompleteMigrationMode(TeamItem TeamItem);

        void SetSiteAuthenticator(IAuthenticator Authenticator);
        IPageIterator<SiteItem> ReadSites(ProviderQuery ProviderQuery);
        SiteItem ReadSite(ProviderSelect ProviderSelect);
        SiteItem WriteSite(SiteItem SiteItem);

        IAuthenticator GetCurrentUserAuthenticator(ResourceServiceContext ResourceServiceContext, IAuthenticator Authenticator);
        IAuthenticator GetCurrentGenericResourceAuthenticator(ResourceServiceContext ResourceServiceContext, IAuthenticator Authenticator);
        IAuthenticator GetCurrentResourceAuthenticator(ResourceServiceContext ResourceServiceContext, IAuthenticator Authenticator);
        IResourceServices GetResourceService(ResourceServiceContext ResourceServiceContext);
    }
}
