/*
 * Serves report queries by delegating to processed-item and folder repositories, creating a new
 * repository on the shared context for each call. Item reports read the _All or _Failed sources
 * for a workload type, and folder reports read the _Folder or _Folder_Failed ones. All of them
 * return paged ResourceWorkLoadDetails.
 */
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.DataProvider.Model.Resource.Views;
using PrinoVex.Web.DataProvider.Model.Resource.WorkloadDataProvider;
using PrinoVex.Web.DataProvider.Paging;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public class ResourceWorkLoadReportRepository : IResourceWorkloadReportRepository
    {
        public readonly ResourceWorkLoadDataProviderContext Context;
        public ResourceWorkLoadReportRepository(ResourceWorkLoadDataProviderContext ResourceDataProviderContext)
        {
            Context = ResourceDataProviderContext;
        }

        public ResourceWorkLoadDataProvider GetDbContext()
        {
            // Each call builds a new ResourceWorkLoadDataProvider over the stored context.
            return new ResourceWorkLoadDataProvider(Context);
        }

        public PagedList<ResourceWorkLoadDetails> GetAllRecords(WorkLoadType WorkLoadType, PagingParams pagingParams, FilterParams filterParams) 
        {
            // The repository lives only for this call, and filterParams is passed through
            // unchanged.
            return new ProcessedItemRepository(Context).GetAllRecords(WorkLoadType, pagingParams, filterParams);
        }

        public PagedList<ResourceWorkLoadDetails> GetAllFailedRecords(WorkLoadType WorkLoadType, PagingParams pagingParams, FilterParams filterParams) 
        {
            return new ProcessedItemRepository(Context).GetAllFailedRecords(WorkLoadType, pagingParams, filterParams);
        }

        public PagedList<ResourceWorkLoadDetails> GetAllFolderRecords(WorkLoadType WorkLoadType, PagingParams pagingParams, FilterParams filterParams)
        {
            // Folder reports go to FolderRepository instead, e.g. WorkLoadType.Contact reads
            // Contact_Folder.
            return new FolderRepository(Context).GetAllRecords(WorkLoadType, pagingParams, filterParams);
        }

        public PagedList<ResourceWorkLoadDetails> GetAllFolderFailedRecords(WorkLoadType WorkLoadType, PagingParams pagingParams, FilterParams filterParams)
        {
            return new FolderRepository(Context).GetAllFailedRecords(WorkLoadType, pagingParams, filterParams);
        }
    }
}
