/*
 * Gives Report entities repository access over the case context, with all behaviour inherited from
 * BaseCaseContextRepository.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Case;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    public class ReportRepository : BaseCaseContextRepository<Report>, IReportRepository
    {
        public ReportRepository(CaseDataProviderContext CaseDataProviderContext) : base(CaseDataProviderContext)
        {
        }
    }
}
