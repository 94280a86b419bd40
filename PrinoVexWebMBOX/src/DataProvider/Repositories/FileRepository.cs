/*
 * Looks up stored file records in one user's mailbox database and adds two lookups to the base
 * repository's generic queries, one by SourceID and one by Path. Each lookup goes through
 * GetDbContext, which in the base class builds a new context per call, and returns the first match
 * or null when none matches.
 */
using PrinoVex.Web.MBOX.DataProvider.Model;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PrinoVex.Web.MBOX.DataProvider.Repositories
{
    public class FileRepository :
                    BaseRepository<FilesystemFile>,
                    IFileRepository
    {
        #region Constrcutor
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FileRepository(string UserEmailID, string DomainName) : base(UserEmailID, DomainName) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FilesystemFile GetBySourceID(string SourceID)
        {
            return GetDbContext().Set<FilesystemFile>().Where(f => f.SourceID == SourceID).FirstOrDefault();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FilesystemFile GetByPath(string Path)
        {
            return GetDbContext().Set<FilesystemFile>().Where(f => f.Path == Path).FirstOrDefault();
        }

        #endregion
    }
}
