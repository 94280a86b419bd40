/*
 * Serves paged summaries of data export jobs from the case database, building an export-job query
 * ordered by creation time and handing it to the inherited GetAll for filtering and paging.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.DataProvider.Paging;
using System.Linq;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    public class DataExportJobRepository : DataJobRepository<DataExportJob>, IDataExportJobRepository
    {
        public DataExportJobRepository(CaseDataProviderContext CaseDataProviderContext) : base(CaseDataProviderContext)
        {
        }
        public PagedList<DataExportJob> GetExportSummary(PagingParams PagingParams, FilterParams FilterParams)
        {
            var dbContext = GetDbContext();

            // A null or empty SortBy becomes "CreatedOn", which changes the caller's FilterParams
            // object itself.
            if (string.IsNullOrEmpty(FilterParams.SortBy))
                FilterParams.SortBy = "CreatedOn";
            var FilterQuery = dbContext.Set<DataExportJob>().OrderBy(x => x.CreatedOn);
            return GetAll(PagingParams, FilterParams, FilterQuery);
        }

    }
}
