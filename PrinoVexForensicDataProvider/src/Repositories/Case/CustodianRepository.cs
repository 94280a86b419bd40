using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.DataProvider.Paging;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    /// <inheritdoc />
    /// <summary>
    /// Repository for Custodian
    /// </summary>
    /// <seealso cref="T:PrinoVex.Forensic.DataProvider.Repositories.BaseCaseContextRepository`1" />
    /// <seealso cref="T:PrinoVex.Forensic.DataProvider.Repositories.ICustodianRepository" />
    public class CustodianRepository : BaseCaseContextRepository<Custodian>, ICustodianRepository
    {
        /// <inheritdoc />
        /// <summary>
        /// Initializes a new instance of the <see cref="T:PrinoVex.Forensic.DataProvider.Repositories.CustodianRepository" /> class.
        /// </summary>
        /// <param name="CaseDataProviderContext">The case data provider context.</param>
        public CustodianRepository(CaseDataProviderContext CaseDataProviderContext) : base(CaseDataProviderContext)
        {
        }

        /// <summary>
        /// Lists custodians page by page with their evidences loaded in the same query, so callers
        /// can read each custodian's evidence without a further database round trip. Paging,
        /// filtering and sorting are applied by the base GetAll to the query built here.
        /// </summary>
        public PagedList<Custodian> GetCustodianWithEvidences(PagingParams PagingParams, FilterParams filterParams)
        {
            // Include must be on the query handed to GetAll, because evidences added afterwards
            // would not be loaded.
            var FilterQuery = GetDbContext().Set<Custodian>().Include(x => x.Evidences);
            return GetAll(PagingParams, filterParams, FilterQuery);
        }
    }
}
