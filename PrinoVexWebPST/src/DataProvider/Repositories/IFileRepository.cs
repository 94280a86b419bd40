/*
 * Extends the base repository for stored files with lookup by source identifier or by path.
 */
using PrinoVex.Web.PST.DataProvider.Model;
using System.Linq.Expressions;

namespace PrinoVex.Web.PST.DataProvider.Repositories
{
    public interface IFileRepository : IBaseRepository<FilesystemFile>
    {
        FilesystemFile GetBySourceID(string SourceID);
        FilesystemFile GetByPath(string Path);
    }
}
