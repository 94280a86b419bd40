/*
 * Extends the generic repository contract for FilesystemFile with lookups by source ID and by
 * path. The contract does not fix the result when nothing matches.
 */
using System.Linq.Expressions;
using PrinoVex.Web.FileSystem.DataProvider.Model;
using PrinoVex.Web.FileSystem.DataProvider.Paging;

namespace PrinoVex.Web.FileSystem.DataProvider.Repositories
{
    /// <summary>
    /// Allows control over the FilesystemFile repository
    /// </summary>
    public interface IFileRepository : IBaseRepository<FilesystemFile>
    {
        FilesystemFile GetBySourceID(string SourceID);
        FilesystemFile GetByPath(string Path);
    }
}
