/*
 * Adds to the base gadget repository one asynchronous query listing the gadgets for a given
 * dashboard ID.
 */
using PrinoVex.Forensic.DataProvider.Model.Case;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    public interface IGadgetRepository : IBaseRepository<Gadget>
    {
        Task<List<Gadget>> GetDashboardGadgetsAsync(long DashboardID);
    }
}
