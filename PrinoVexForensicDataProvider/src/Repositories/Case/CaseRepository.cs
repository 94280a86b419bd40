using System.CodeDom.Compiler;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.DataProvider.Paging;
using PrinoVex.Forensic.Common;
using System.Linq.Expressions;
using LinqKit;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    /// <inheritdoc />
    /// <summary>
    /// Repository for Case
    /// </summary>
    /// <seealso cref="T:PrinoVex.Forensic.DataProvider.Repositories.BaseCaseContextRepository`1" />
    /// <seealso cref="T:PrinoVex.Forensic.DataProvider.Repositories.ICaseRepository" />
    public class CaseRepository : BaseCaseContextRepository<Model.Case.Case> ,ICaseRepository
    {
        /// <inheritdoc />
        /// <summary>
        /// Initializes a new instance of the <see cref="T:PrinoVex.Forensic.DataProvider.Repositories.CaseRepository" /> class.
        /// </summary>
        /// <param name="CaseDataProviderContext">The case data provider context.</param>
        public CaseRepository(CaseDataProviderContext CaseDataProviderContext) : base(CaseDataProviderContext)
        {
        }
    } 
}
