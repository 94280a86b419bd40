/*
 * Adds a default-project lookup and an Update overload whose syncNeeded flag is false unless
 * passed.
 */
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.DataProvider.Model.Master;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public interface IProjectRepository : IBaseRepository<Project>
    {
        Project GetDefaultProject();
        void Update(Project entity,bool syncNeeded=false);
    }
}
