/*
 * Gives ProjectJob entities the master-database reads and writes of BaseMasterRepository for one
 * domain, and adds nothing beyond the constructor.
 */
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.DataProvider.Model.Master;


namespace PrinoVex.Web.DataProvider.Repositories
{
    public class ProjectJobRepository : BaseMasterRepository<ProjectJob>, IProjectJobRepository
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProjectJobRepository(string DomainName) : base(DomainName)
        {
        }
    }
}
