using PrinoVex.Forensic.DataProvider.Model.Case;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    /// <summary>
    /// Dashboards belong to a single case.
    /// </summary>
    public interface IDashboardRepository : IBaseRepository<Dashboard>
    {
        /// <summary>
        /// Gets the Case's default dashboard. Returns null if the default dashboard is not found.
        /// </summary>
        /// <returns>The Case's default dashboard or null if not found.</returns>
        Task<Dashboard> GetDefaultDashboard();
    }
}
