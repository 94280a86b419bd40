/*
 * Specializes the shared data-job repository contract for load jobs, adding predicate-based
 * lookups, a paged, filtered summary and an ID lookup with optional includes.
 */
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.DataProvider.Paging;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    public interface IDataLoadJobRepository : IDataJobRepository<DataLoadJob>
    {
        Task<DataLoadJob> GetDataLoadJobAsync(Expression<System.Func<DataLoadJob, bool>> predicate);
        PagedList<DataLoadJob> GetEvidencesSummary(PagingParams PagingParams, FilterParams FilterParams);
        /// <summary>
        /// All three flags default to false, so a call that passes only the ID leaves every
        /// optional include switched off.
        /// </summary>
        Task<DataLoadJob> GetByIDAsync(long ID, bool IncludeEvidence = false, bool IncludeCustodian = false, bool IncludeTasks = false);
        Task<List<DataLoadJob>> GetDataLoadJobsAsync(System.Linq.Expressions.Expression<System.Func<DataLoadJob, bool>> predicate);
    }
}
