/*
 * Mirrors the file repository for FilesystemFolder, adding lookups by source ID and by path. The
 * contract does not fix the result when nothing matches.
 */
using System.Linq.Expressions;
using PrinoVex.Web.FileSystem.DataProvider.Model;
using PrinoVex.Web.FileSystem.DataProvider.Paging;
namespace PrinoVex.Web.FileSystem.DataProvider.Repositories
{
    /// <summary>
    /// Allows control over the FilesystemFolder repository
    /// </summary>
    public interface IFolderRepository : IBaseRepository<FilesystemFolder>
    {
        FilesystemFolder GetBySourceID(string SourceID);
        FilesystemFolder GetByPath(string Path);
    }
}
