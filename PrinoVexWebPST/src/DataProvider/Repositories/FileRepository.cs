/*
 * Looks up a single file in the per-user database by source ID or by path, returning the first
 * match or null when none matches; everything else comes from BaseRepository.
 */
using System.Linq;

using PrinoVex.Web.PST.DataProvider.Model;

namespace PrinoVex.Web.PST.DataProvider.Repositories
{
    public class FileRepository : BaseRepository<FilesystemFile>, IFileRepository
    {
        public FileRepository(string UserEmailID, string DomainName) : base(UserEmailID, DomainName)
        {
        }

        public FilesystemFile GetBySourceID(string SourceID)
        {
            return GetDbContext().Set<FilesystemFile>().FirstOrDefault(f => f.SourceID == SourceID);
        }

        public FilesystemFile GetByPath(string Path)
        {
            return GetDbContext().Set<FilesystemFile>().FirstOrDefault(f => f.Path == Path);
        }
    }
}
