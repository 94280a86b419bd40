/*
 * Adds two paged queries to the workload-keyed repository, both returning ResourceWorkLoadDetails
 * views for one workload type. One covers all records and the other covers failed records, both
 * shaped by PagingParams and FilterParams.
 */
using System.Linq.Expressions;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.DataProvider.Model.Resource.WorkloadDataProvider;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public interface IBaseProcessedItemRepository<T> : IBaseWorkLoadTypeRepository<T>
    where T : BaseEntity
    {
        PagedList<Model.Resource.Views.ResourceWorkLoadDetails> GetAllRecords(WorkLoadType WorkLoadType,PagingParams pagingParams, FilterParams filterParams);
        PagedList<Model.Resource.Views.ResourceWorkLoadDetails> GetAllFailedRecords(WorkLoadType WorkLoadType,PagingParams pagingParams, FilterParams filterParams);
    }
}
