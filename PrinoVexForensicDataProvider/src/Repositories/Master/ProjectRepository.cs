/*
 * Picks a default project: the first project row the context returns is read untracked only for
 * its ID, then reloaded by ID through the inherited lookup, in both sync and async forms.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Forensic.DataProvider.Model.Master;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.DataProvider.Repositories.Master
{
    public class ProjectRepository : BaseMasterRepository<Project>, IProjectRepository
    {
        public ProjectRepository()
        {

        }

        public Project GetDefaultProject()
        {
            // No ordering is applied, so the database decides which row comes first; an empty
            // table returns null.
            Project defaultProject = GetDbContext().Set<Project>().AsNoTracking().FirstOrDefault();
            return defaultProject != null ? GetByID(defaultProject.ID) : null;
        }

        public async Task<Project> GetDefaultProjectAsync()
        {
            Project defaultProject = await GetDbContext().Set<Project>().AsNoTracking().FirstOrDefaultAsync();
            return defaultProject != null ? await GetByIDAsync(defaultProject.ID) : null;
        }
    }
}
