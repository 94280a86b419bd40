namespace PrinoVex.Web.Common
{
    /// <summary>
    /// Kind of resource a job runs on; stored by name in the master database, so the names stay as they are.
    /// </summary>
    public enum ResourceName
    {
        USER,
        User,
        Users,
        UserResource,
        GROUP,
        Group,
        Groups,
        GroupResource,
        TEAM,
        Team,
        Teams,
        TeamResource,
        SITE,
        Site,
        Sites,
        WebCollectionResource,
        Everyone,
        AclResource,
        TeamChannels,
        SiteDocumentLibraries,
        SiteGenericLists,
        PST
    }
}
