using PrinoVex.Forensic.DataProvider.Model.Master;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.DataProvider.Repositories.Master
{
    /// <summary>
    /// Projects in the master store, with one of them treated as the default.
    /// </summary>
    public interface IProjectRepository : IBaseRepository<Project>
    {
        /// <summary>
        /// Gets the default Project
        /// </summary>
        /// <returns></returns>
        Project GetDefaultProject();

        /// <summary>
        /// Gets the default project asynchronously.
        /// </summary>
        /// <returns>The default project.</returns>
        Task<Project> GetDefaultProjectAsync();
    }
}
