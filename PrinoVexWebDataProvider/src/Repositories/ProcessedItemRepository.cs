/*
 * Reads processed-item records for a workload type from a source whose name is built from that
 * type, maps the rows onto WorkLoadDetailsView and wraps the query in PagedList with the caller's
 * paging parameters.
 */
using System.Linq;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.DataProvider.Model.Resource.Views;
using PrinoVex.Web.DataProvider.Model.Resource.WorkloadDataProvider;
using PrinoVex.Web.DataProvider.Paging;
using Microsoft.EntityFrameworkCore;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public class ProcessedItemRepository : BaseProcessedItemRepository<ProcessedItem>, IProcessedItemRepository
    {
        public ProcessedItemRepository(ResourceWorkLoadDataProviderContext userDataProviderContext)
            : base(userDataProviderContext) { }

        public override PagedList<ResourceWorkLoadDetails> GetAllFailedRecords(WorkLoadType WorkLoadType, PagingParams pagingParams, FilterParams filterParams)
        {
            var db = GetDbContext(WorkLoadType);
            // Failed items come from the enum name plus _Failed, so WorkLoadType.Task reads
            // Task_Failed; the columns must map to ResourceWorkLoadDetails.
            string SQLCommand = $" SELECT * FROM {WorkLoadType.ToString() + "_Failed"}";
            return new PagedList<ResourceWorkLoadDetails>(
                 db.WorkLoadDetailsView.FromSqlRaw(SQLCommand).AsQueryable()
                 , pagingParams);
        }

        public override PagedList<ResourceWorkLoadDetails> GetAllRecords(WorkLoadType WorkLoadType, PagingParams pagingParams, FilterParams filterParams)
        {
            var db = GetDbContext(WorkLoadType);
            // All items use the _All suffix, so WorkLoadType.Document reads Document_All; each
            // call opens a fresh provider through GetDbContext.
            string SQLCommand = $" SELECT * FROM {WorkLoadType.ToString() + "_All"}";
            return new PagedList<ResourceWorkLoadDetails>(
                 db.WorkLoadDetailsView.FromSqlRaw(SQLCommand).AsQueryable()
                 , pagingParams);
        }
    }
}
