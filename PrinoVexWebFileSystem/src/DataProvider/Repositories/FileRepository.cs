/*
 * Adds lookups of one stored file, either by its source identifier or by its path, to the generic
 * repository.
 */
using PrinoVex.Web.FileSystem.DataProvider.Model;
using System.Linq;

namespace PrinoVex.Web.FileSystem.DataProvider.Repositories
{
    public class FileRepository : BaseRepository<FilesystemFile>, IFileRepository
    {
        public FileRepository(string DomainName, string UserEmailID) : base(DomainName, UserEmailID)
        {
        }

        /// <summary>
        /// Get file details by source id
        /// </summary>
        public FilesystemFile GetBySourceID(string SourceID)
        {
            // Each lookup opens a new context through GetDbContext and returns the first exact
            // match, or null when there is none.
            return GetDbContext().Set<FilesystemFile>().FirstOrDefault(f => f.SourceID == SourceID);
        }

        /// <summary>
        /// Get File By path
        /// </summary>
        public FilesystemFile GetByPath(string Path)
        {
            return GetDbContext().Set<FilesystemFile>().FirstOrDefault(f => f.Path == Path);
        }
    }
}
