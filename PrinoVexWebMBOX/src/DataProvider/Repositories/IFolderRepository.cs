/*
 * Adds lookups of a single FilesystemFolder by source ID or by path to the inherited base
 * repository members, mirroring the file repository.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.MBOX.DataProvider.Model;
using PrinoVex.Web.MBOX.DataProvider.Model.Paging;
using System.Linq.Expressions;

namespace PrinoVex.Web.MBOX.DataProvider.Repositories
{
    public interface IFolderRepository : IBaseRepository<FilesystemFolder>
    {
        FilesystemFolder GetBySourceID(string SourceID);
        FilesystemFolder GetByPath(string Path);
    }
}
