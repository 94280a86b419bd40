/*
 * Reads StandardFilter records from the case database. Every query loads each filter's Children
 * and returns untracked entities. The paged listings keep only top-level filters, with no
 * ParentID, and can also filter by type. They then pass the prepared query to the base GetAll for
 * paging and filtering. Lookups by ID or name return the first match, or null if there is none.
 */
namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    using Common;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Query;
    using Model;
    using Model.Case;
    using Paging;
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    public class StandardFiltersRepository : BaseCaseContextRepository<StandardFilter>, IStandardFiltersRepository
    {
        public StandardFiltersRepository(CaseDataProviderContext CaseDataProviderContext):base(CaseDataProviderContext)
        { }

        public override PagedList<StandardFilter> GetAll(PagingParams pagingParams, FilterParams filterParams, IQueryable<StandardFilter> query = null)
        {
            DbContext entities = GetDbContext();
            // The query argument passed in is replaced here. Listing only root filters means each
            // child comes back inside its parent's Children, not as a separate row.
            query = entities.Set<StandardFilter>().AsNoTracking().Include(x => x.Children)
                .Where(x=>x.ParentID==null);
            
            return base.GetAll(pagingParams, filterParams,query);
        }

        public override StandardFilter GetByID(long ID)
        {
            var entities = GetDbContext();
            // Unlike GetAll, this matches any filter by ID, so a child filter can also be fetched
            // directly, along with its own Children.
            return entities.Set<StandardFilter>().Include(x => x.Children).Where(x => x.ID == ID).AsNoTracking().FirstOrDefault();
        }

        public override async Task<StandardFilter> GetByIDAsync(long ID)
        {
            var entities = GetDbContext();
            return await  entities.Set<StandardFilter>().Include(x => x.Children).Where(x => x.ID == ID).AsNoTracking().FirstOrDefaultAsync();
        }

        public PagedList<StandardFilter> GetAll(PagingParams PagingParams, FilterParams FilterParams,StandardFilterType StandardFilterType)
        {
            DbContext entities = GetDbContext();
            // This is the same root-only query as the override above, narrowed to one
            // StandardFilterType.
            IQueryable<StandardFilter> query = entities.Set<StandardFilter>().AsNoTracking().Include(x => x.Children)
                .Where(x => x.ParentID == null && x.StandardFilterType== StandardFilterType);

            return base.GetAll(PagingParams, FilterParams, query);
        }

        public StandardFilter GetByName(string Name)
        {
            var entities = GetDbContext();
            // No ordering is applied, so if several filters share a name, FirstOrDefault returns
            // whichever row the database yields first.
            return entities.Set<StandardFilter>().Include(x => x.Children).Where(x => x.Name == Name).AsNoTracking().FirstOrDefault();
        }
    }
}
