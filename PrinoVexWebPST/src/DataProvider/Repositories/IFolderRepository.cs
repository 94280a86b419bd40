/*
 * Gives folders the base repository operations plus lookup by source identifier or path.
 */
using PrinoVex.Web.PST.DataProvider.Model;

namespace PrinoVex.Web.PST.DataProvider.Repositories
{
    public interface IFolderRepository : IBaseRepository<FilesystemFolder>
    {
        FilesystemFolder GetBySourceID(string SourceID);
        FilesystemFolder GetByPath(string Path);
    }
}
