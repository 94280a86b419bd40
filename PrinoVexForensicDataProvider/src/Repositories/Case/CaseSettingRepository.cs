using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using PrinoVex.Forensic.DataProvider.Model.Case;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    /// <inheritdoc />
    /// <summary>
    /// Repository for CaseSetting
    /// </summary>
    /// <seealso cref="T:PrinoVex.Forensic.DataProvider.Repositories.BaseCaseContextRepository`1" />
    /// <seealso cref="T:PrinoVex.Forensic.DataProvider.Repositories.ICaseSettingRepository" />
    public class CaseSettingRepository : BaseCaseContextRepository<CaseSetting> ,ICaseSettingRepository
    {
        /// <inheritdoc />
        /// <summary>
        /// Initializes a new instance of the <see cref="T:PrinoVex.Forensic.DataProvider.Repositories.CaseSettingRepository" /> class.
        /// </summary>
        /// <param name="CaseDataProviderContext">The case data provider context.</param>
        public CaseSettingRepository(CaseDataProviderContext CaseDataProviderContext) : base(CaseDataProviderContext)
        {
        }
    }
}
