/*
 * Finds a single stored folder by its source identifier or by its path, the same way the file
 * repository finds files.
 */
using PrinoVex.Web.FileSystem.DataProvider.Model;
using System.Linq;

namespace PrinoVex.Web.FileSystem.DataProvider.Repositories
{
    public class FolderRepository : BaseRepository<FilesystemFolder>, IFolderRepository
    {
        public FolderRepository(string DomainName, string UserEmailID) : base(DomainName, UserEmailID)
        {
        }

        public FilesystemFolder GetBySourceID(string SourceID)
        {
            return GetDbContext().Set<FilesystemFolder>().FirstOrDefault(f => f.SourceID == SourceID);
        }

        public FilesystemFolder GetByPath(string Path)
        {
            // Gives null when no folder has exactly this path, and the first match when several
            // do.
            return GetDbContext().Set<FilesystemFolder>().FirstOrDefault(f => f.Path == Path);
        }
    }
}
