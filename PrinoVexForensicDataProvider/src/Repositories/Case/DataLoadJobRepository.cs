/*
 * Reads DataLoadJob records from the case database context, eagerly loading Evidence, Custodian
 * and Tasks as each method requires. Every query starts from the context returned by GetDbContext,
 * and the paged summary passes its query to the inherited GetAll.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.DataProvider.Paging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    public class DataLoadJobRepository : DataJobRepository<DataLoadJob>, IDataLoadJobRepository
    {

        public DataLoadJobRepository(CaseDataProviderContext CaseDataProviderContext) : base(CaseDataProviderContext)
        {
        }

        /// <summary>
        /// Each flag adds one eager load. IncludeCustodian loads Evidence on its way to Custodian,
        /// so setting it alone covers both. Returns null when no job has the given ID.
        /// </summary>
        public async Task<DataLoadJob> GetByIDAsync(long ID, bool IncludeEvidence = false, bool IncludeCustodian = false, bool IncludeTasks = false)
        {
            var context = GetDbContext();

            IQueryable<DataLoadJob> data = context.Set<DataLoadJob>();

            if (IncludeCustodian == true)
                data = data.Include(x => x.Evidence).ThenInclude(x => x.Custodian);
            if (IncludeEvidence == true)
                data = data.Include(x => x.Evidence);
            if (IncludeTasks == true)
                data = data.Include(x => x.Tasks);
           
            var job = await data.FirstOrDefaultAsync(x => x.ID == ID);
            return job;
        }

        /// <summary>
        /// Evidence is always loaded. Null is returned when no job matches the predicate.
        /// </summary>
        public async Task<DataLoadJob> GetDataLoadJobAsync(System.Linq.Expressions.Expression<Func<DataLoadJob, bool>> predicate)
        {
            var dataLoadJob = await GetDbContext().Set<DataLoadJob>().Include(data => data.Evidence).FirstOrDefaultAsync(predicate);
            return dataLoadJob;
        }

        public PagedList<DataLoadJob> GetEvidencesSummary(PagingParams PagingParams, FilterParams FilterParams)
        {
            var dbContext = GetDbContext();


            // The CreatedOn default is written onto the caller's own FilterParams object, so it is
            // still set after the call returns.
            if(string.IsNullOrEmpty(FilterParams.SortBy))
            {
                FilterParams.SortBy = "CreatedOn";
            }

            // Every job comes with Evidence, its Custodian and Tasks before the query reaches
            // GetAll.
            var dataLoadJobs = dbContext.Set<DataLoadJob>().Include(x => x.Evidence).ThenInclude(x => x.Custodian).Include(x => x.Tasks).OrderBy(x => x.CreatedOn);

            return GetAll(PagingParams, FilterParams, dataLoadJobs);
        }

        /// <summary>
        /// Returns an empty list, not null, when no job matches.
        /// </summary>
        public async Task<List<DataLoadJob>> GetDataLoadJobsAsync(System.Linq.Expressions.Expression<Func<DataLoadJob, bool>> predicate)
        {
            var dataLoadJobs = await GetDbContext().Set<DataLoadJob>().Include(x => x.Evidence).ThenInclude(x => x.Custodian).Where(predicate).ToListAsync();
            return dataLoadJobs;
        }
    }
}
