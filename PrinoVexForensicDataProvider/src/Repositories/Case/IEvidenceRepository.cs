/*
 * Extends the base evidence repository with a custodian-scoped paged query, a lookup from evidence
 * ID to custodian ID, and two asynchronous list queries.
 */
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.DataProvider.Paging;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    public interface IEvidenceRepository : IBaseRepository<Evidence>
    {
        PagedList<Evidence> GetCustodianEvidences(long CustodianID, PagingParams PagingParams, FilterParams FilterParams);
        /// <summary>
        /// Returns a plain long rather than a task, so this lookup runs synchronously.
        /// </summary>
        long GetCustodianID(long EvidenceID);
        Task<List<AggregationResponse>> GetEvidencesCountByGroup();
        Task<List<Evidence>> GetEvidenceWithParentAsync();
    }
}
