/*
 * Exposes Domains entities through BaseCaseContextRepository. The constructor only forwards the
 * CaseDataProviderContext, so everything beyond construction is inherited.
 */
using PrinoVex.Forensic.DataProvider.Model.Case;
using Microsoft.EntityFrameworkCore;
using PrinoVex.Forensic.DataProvider.Paging;


namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    public class DomainsRepository : BaseCaseContextRepository<Domains>, IDomainsRepository
    {
        public DomainsRepository(CaseDataProviderContext CaseDataProviderContext) : base(CaseDataProviderContext)
        {
        }
    }
}
