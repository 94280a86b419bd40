/*
 * Declares the custodian repository for the case database: the base repository operations plus one
 * paged, filtered custodian query.
 */
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.DataProvider.Paging;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    public interface ICustodianRepository : IBaseRepository<Custodian>
    {
        PagedList<Custodian> GetCustodianWithEvidences(PagingParams PagingParams, FilterParams filterParams);
    }
}
