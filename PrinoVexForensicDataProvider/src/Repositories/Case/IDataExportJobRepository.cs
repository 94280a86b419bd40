/*
 * Specializes the shared data-job repository contract for export jobs and adds one paged, filtered
 * summary query.
 */
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.DataProvider.Paging;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    public interface IDataExportJobRepository : IDataJobRepository<DataExportJob>
    {
        PagedList<DataExportJob> GetExportSummary(PagingParams PagingParams, FilterParams FilterParams);
    }
}
