/*
 * Declares a workload report contract that returns pages of resource workload rows for a given
 * workload type. It offers four views: all records, failed records, folder records and failed
 * folder records.
 */
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Resource.Views;
using PrinoVex.Web.DataProvider.Paging;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public interface IResourceWorkloadReportRepository
    {
        /// <summary>
        /// All four methods take the same workload type, paging and filter arguments, so a caller
        /// can switch views without changing what it passes.
        /// </summary>
        PagedList<ResourceWorkLoadDetails> GetAllRecords(WorkLoadType WorkLoadType , PagingParams pagingParams, FilterParams filterParams);
        PagedList<ResourceWorkLoadDetails> GetAllFailedRecords(WorkLoadType WorkLoadType, PagingParams pagingParams, FilterParams filterParams);
        PagedList<ResourceWorkLoadDetails> GetAllFolderRecords(WorkLoadType WorkLoadType, PagingParams pagingParams, FilterParams filterParams);
        PagedList<ResourceWorkLoadDetails> GetAllFolderFailedRecords(WorkLoadType WorkLoadType, PagingParams pagingParams, FilterParams filterParams);
    }
}
