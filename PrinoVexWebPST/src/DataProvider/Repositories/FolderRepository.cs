/*
 * Finds one folder record in the per-user database by its source ID or by its path, yielding the
 * first match or null, and inherits all other queries and writes from BaseRepository.
 */
using System.Linq;

using PrinoVex.Web.PST.DataProvider.Model;

namespace PrinoVex.Web.PST.DataProvider.Repositories
{
    public class FolderRepository : BaseRepository<FilesystemFolder>, IFolderRepository
    {
        public FolderRepository(string UserEmailID, string DomainName) : base(UserEmailID, DomainName)
        {
        }

        public FilesystemFolder GetBySourceID(string SourceID)
        {
            return GetDbContext().Set<FilesystemFolder>().FirstOrDefault(f => f.SourceID == SourceID);
        }

        public FilesystemFolder GetByPath(string Path)
        {
            return GetDbContext().Set<FilesystemFolder>().FirstOrDefault(f => f.Path == Path);
        }
    }
}
