/*
 * Adds resource queries to the base repository: lookup by source or destination ID, an IQueryable
 * of important resources, paged execution and summary lists per project, and a bulk mark across
 * all resources.
 */
using System.Linq;
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.DataProvider.Model.Master;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public interface IResourceRepository<TResource> : IBaseRepository<TResource>
        where TResource : Model.Master.Resource
    {
        TResource GetBySourceID(string SourceID);
        TResource GetByDestinationID(string DestinationID);
        /// <summary>
        /// Returns IQueryable, so callers can compose further filters before the query runs.
        /// </summary>
        IQueryable<TResource> GetAllImportant();
        PagedList<TResource> GetMarkedForExecution(long projectID, PagingParams PagingParams, FilterParams FilterParams);
        PagedList<TResource> GetSummaryReport(long projectID, PagingParams PagingParams, FilterParams FilterParams);
        int MarkAllForExecution(bool value);
    }
}
