using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using PrinoVex.Forensic.DataProvider.Model.Case;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    /// <inheritdoc />
    /// <summary>
    /// Repository for Dashboard
    /// </summary>
    /// <seealso cref="T:PrinoVex.Forensic.DataProvider.Repositories.BaseCaseContextRepository`1" />
    /// <seealso cref="T:PrinoVex.Forensic.DataProvider.Repositories.IDashboardRepository" />
    public class DashboardRepository : BaseCaseContextRepository<Dashboard>, IDashboardRepository
    {
        /// <inheritdoc />
        /// <summary>
        /// Initializes a new instance of the <see cref="T:PrinoVex.Forensic.DataProvider.Repositories.DashboardRepository" /> class.
        /// </summary>
        /// <param name="CaseDataProviderContext">The case data provider context.</param>
        public DashboardRepository(CaseDataProviderContext CaseDataProviderContext) : base(CaseDataProviderContext)
        {
        }

        /// <summary>
        /// Returns the first dashboard flagged as default, or null when none is flagged. If several
        /// carry the flag, which one comes back is not fixed, as no ordering is applied.
        /// </summary>
        public async Task<Dashboard> GetDefaultDashboard()
        {
            // AsNoTracking means changes made to the returned dashboard are not saved through this
            // context unless it is attached again.
            return await GetDbContext().Set<Dashboard>().AsNoTracking().FirstOrDefaultAsync(D => D.IsDefault);
        }
    }
}
