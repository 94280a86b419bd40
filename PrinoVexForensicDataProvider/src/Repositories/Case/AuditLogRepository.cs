using System.CodeDom.Compiler;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using PrinoVex.Forensic.DataProvider.Model.Case;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    /// <inheritdoc />
    /// <summary>
    /// Repository for AuditLog
    /// </summary>
    /// <seealso cref="T:PrinoVex.Forensic.DataProvider.Repositories.BaseCaseContextRepository`1" />
    /// <seealso cref="T:PrinoVex.Forensic.DataProvider.Repositories.IAuditLogRepository" />
    public class AuditLogRepository : BaseCaseContextRepository<AuditLog>, IAuditLogRepository
    {
        /// <inheritdoc />
        /// <summary>
        /// Initializes a new instance of the <see cref="T:PrinoVex.Forensic.DataProvider.Repositories.AuditLogRepository" /> class.
        /// </summary>
        /// <param name="CaseDataProviderContext">The case data provider context.</param>
        public AuditLogRepository(CaseDataProviderContext CaseDataProviderContext) : base(CaseDataProviderContext)
        {
        }
    }
}
