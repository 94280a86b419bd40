/*
 * Extends the base standard-filter repository with a paged listing narrowed by filter parameters
 * and a StandardFilterType, plus a synchronous lookup by name.
 */
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.DataProvider.Paging;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    public interface IStandardFiltersRepository : IBaseRepository<StandardFilter>
    {
        PagedList<StandardFilter> GetAll(PagingParams PagingParams, FilterParams FilterParams, StandardFilterType StandardFilterType);
        StandardFilter GetByName(string Name);
    }
}
