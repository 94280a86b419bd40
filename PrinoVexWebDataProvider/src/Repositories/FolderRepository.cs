/*
 * Reads folder records for a workload type from a database view or table whose name is built from
 * that type, maps the rows onto WorkLoadDetailsView and wraps the query in PagedList with the
 * caller's paging parameters.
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
    public class FolderRepository : BaseProcessedItemRepository<Folder>, IFolderRepository
    {
        public FolderRepository(ResourceWorkLoadDataProviderContext userDataProviderContext)
            : base(userDataProviderContext) { }

        public override PagedList<ResourceWorkLoadDetails> GetAllFailedRecords(WorkLoadType WorkLoadType, PagingParams pagingParams, FilterParams filterParams)
        {
            var db = GetDbContext(WorkLoadType);
            // The source name is the enum name plus a suffix, so WorkLoadType.Email reads
            // Email_Folder_Failed; the columns returned by the raw SQL must map to
            // ResourceWorkLoadDetails.
            string SQLCommand = $" SELECT * FROM {WorkLoadType.ToString() + "_Folder_Failed"}";
            return new PagedList<ResourceWorkLoadDetails>(
                 db.WorkLoadDetailsView.FromSqlRaw(SQLCommand).AsQueryable()
                 , pagingParams);
        }

        public override PagedList<ResourceWorkLoadDetails> GetAllRecords(WorkLoadType WorkLoadType, PagingParams pagingParams, FilterParams filterParams)
        {
            var db = GetDbContext(WorkLoadType);
            // Same pattern without the failure suffix, so WorkLoadType.Calendar reads
            // Calendar_Folder.
            string SQLCommand = $" SELECT * FROM {WorkLoadType.ToString() + "_Folder"}";
            return new PagedList<ResourceWorkLoadDetails>(
                 db.WorkLoadDetailsView.FromSqlRaw(SQLCommand).AsQueryable()
                 , pagingParams);
        }
    }
}
