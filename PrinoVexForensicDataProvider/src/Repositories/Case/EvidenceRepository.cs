/*
 * Queries Evidence rows in the case context in four ways: a custodian-scoped paged search, a
 * custodian lookup by evidence ID, row counts per group, and a full load with parents attached.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Case;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Forensic.DataProvider.Paging;
using Microsoft.VisualBasic;
using System.Linq.Dynamic.Core;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    public class EvidenceRepository : BaseCaseContextRepository<Evidence>, IEvidenceRepository
    {
        public EvidenceRepository(CaseDataProviderContext CaseDataProviderContext):base(CaseDataProviderContext)
        {

        }

        public PagedList<Evidence> GetCustodianEvidences(long CustodianID, PagingParams PagingParams, FilterParams FilterParams)
        {
            // The custodian match is passed as the predicate to the inherited Search, together
            // with the paging and filter parameters.
            return Search(Evidence => Evidence.Custodian.ID == CustodianID,PagingParams,FilterParams);
        }

        public long GetCustodianID(long EvidenceID)
        {
            // Only the custodian ID is projected, and an unmatched EvidenceID gives
            // FirstOrDefault's default of 0 rather than an exception.
            return GetDbContext().Set<Evidence>().Where(Evidence => Evidence.ID == EvidenceID).Select(Evidence => Evidence.Custodian.ID).FirstOrDefault();
        }

        public async Task<List<AggregationResponse>> GetEvidencesCountByGroup()
        {
            // Each count becomes a string, so three rows sharing one GroupingBy key yield Value
            // "3".
            var Response = await GetDbContext().
                                Set<Evidence>()
                                .GroupBy(x => x.GroupingBy)
                                .Select(g => new AggregationResponse(g.Key)
                                {
                                    Value = g.Count().ToString()
                                }).ToListAsync();
            return Response;
        }
        /// <summary>
        /// This is an explicit interface implementation, so it can be called only through
        /// IEvidenceRepository.
        /// </summary>
        Task<List<Evidence>> IEvidenceRepository.GetEvidenceWithParentAsync()
        {
            return GetDbContext().Set<Evidence>().Include(x => x.Parent).ToListAsync();
        }
    }
}
