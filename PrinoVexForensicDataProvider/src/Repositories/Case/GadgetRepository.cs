/*
 * Reads gadgets from the case context and adds one query that returns the gadgets belonging to a
 * single dashboard.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Case;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Forensic.DataProvider.Paging;
using Microsoft.VisualBasic;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    public class GadgetRepository : BaseCaseContextRepository<Gadget>, IGadgetRepository
    {
        public GadgetRepository(CaseDataProviderContext CaseDataProviderContext):base(CaseDataProviderContext)
        {
        }

        public async Task<List<Gadget>> GetDashboardGadgetsAsync(long DashboardID)
        {
            // AsNoTracking means the context does not track the returned gadgets, so changes to
            // them are not saved through it; an unmatched DashboardID returns an empty list.
            return await GetDbContext().Set<Gadget>().AsNoTracking().Where(x => x.Dashboard.ID == DashboardID).ToListAsync();
        }
    }
}
