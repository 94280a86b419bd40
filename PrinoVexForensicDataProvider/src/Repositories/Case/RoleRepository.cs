/*
 * Gives Role entities repository access over the case context, with all behaviour inherited from
 * BaseCaseContextRepository.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Case;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    public class RoleRepository : BaseCaseContextRepository<Role>, IRoleRepository
    {
        public RoleRepository(CaseDataProviderContext CaseDataProviderContext): base(CaseDataProviderContext)
        {
        }
    }

}
