/*
 * Defines what a concrete repository must supply to page through processed workload items of one
 * workload type. It hands the workload context to its base and leaves both paged queries abstract.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.DataProvider.Paging;
using System.Linq.Expressions;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.DataProvider.Model.Resource.Views;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public abstract class BaseProcessedItemRepository<T> : BaseWorkLoadTypeRepository<T>, IBaseProcessedItemRepository<T> where T : BaseEntity
    {
        public BaseProcessedItemRepository(ResourceWorkLoadDataProviderContext UserDataProviderContext) : base(UserDataProviderContext)
        {
        }

        public abstract PagedList<ResourceWorkLoadDetails> GetAllRecords(WorkLoadType WorkLoadType, PagingParams pagingParams, FilterParams filterParams);
        /// <summary>
        /// Takes the same inputs as GetAllRecords; the implementer limits the results to failed
        /// items.
        /// </summary>
        public abstract PagedList<ResourceWorkLoadDetails> GetAllFailedRecords(WorkLoadType WorkLoadType, PagingParams pagingParams, FilterParams filterParams);
    }
}
