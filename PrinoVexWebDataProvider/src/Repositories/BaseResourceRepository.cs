/*
 * Chooses a data-provider context by entity type. The constructor maps T's full name to a
 * ResourceName once. GetDbContext switches on that value to build the matching provider from
 * DomainName and ResourceDBParam, and it falls back to a generic Resource/ResourceJob provider for
 * unmatched values.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public abstract class BaseResourceRepository<T> : BaseRepository<T> where T : BaseEntity
    {
        public readonly string DomainName;
        public readonly ResourceName ResourceNameType;
        private readonly ResourceDBParam ResourceDBParam;

        protected BaseResourceRepository(string DomainName, ResourceDBParam ResourceDBParam)
        {
            this.DomainName = DomainName;
            this.ResourceDBParam = ResourceDBParam;
            // typeof(T) never changes for an instance, so the lookup runs once here rather than on
            // each GetDbContext call.
            ResourceNameType = Helper.GetResourNameEnum(typeof(T).FullName);
        }

        /// <summary>
        /// Each call builds a new context instance.
        /// </summary>
        public override DbContext GetDbContext()
        {
            DbContext _dbContext = null;
            switch (ResourceNameType)
            {
                case ResourceName.User:
                    _dbContext = new UserDataProvider(DomainName, ResourceDBParam);
                    break;
                case ResourceName.Site:
                    _dbContext = new SiteDataProvider(DomainName, ResourceDBParam);
                    break;
                case ResourceName.Team:
                    _dbContext = new TeamDataProvider(DomainName, ResourceDBParam);
                    break;
                case ResourceName.Group:
                    _dbContext = new GroupDataProvider(DomainName, ResourceDBParam);
                    break;
                case ResourceName.TeamChannels:
                    _dbContext = new GenericResourceDataProvider<TeamChannel, TeamChannelJob>(DomainName, ResourceDBParam);
                    break;
                case ResourceName.SiteDocumentLibraries:
                    _dbContext = new GenericResourceDataProvider<SiteDocumentLibrary, SiteDocumentLibraryJob>(DomainName, ResourceDBParam);
                    break;
                case ResourceName.SiteGenericLists:
                    _dbContext = new GenericResourceDataProvider<SiteGenericList, SiteGenericListJob>(DomainName, ResourceDBParam);
                    break;
                default:
                    _dbContext = new GenericResourceDataProvider<Resource, ResourceJob>(DomainName, ResourceDBParam);
                    break;
            }
            // With AutoDetectChanges off, SaveChanges does not scan entities for edits, and with
            // NoTracking, queried entities are not attached, so only entity states set explicitly
            // are saved.
            _dbContext.ChangeTracker.AutoDetectChangesEnabled = false;
            _dbContext.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;
            return _dbContext;
        }
    }
}
