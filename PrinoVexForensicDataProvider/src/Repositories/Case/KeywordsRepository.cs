/*
 * Gives Keyword entities repository access over the case context, with all behaviour inherited
 * from BaseCaseContextRepository.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Case;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    public class KeywordsRepository : BaseCaseContextRepository<Keyword>, IKeywordsRepository
    {
        public KeywordsRepository(CaseDataProviderContext CaseDataProviderContext) : base(CaseDataProviderContext)
        {
        }
    }

}
