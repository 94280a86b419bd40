/*
 * Adds lookups of a single FilesystemFile by source ID or by path to the inherited base repository
 * members.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.MBOX.DataProvider.Model;
using PrinoVex.Web.MBOX.DataProvider.Model.Paging;
using System.Linq.Expressions;

namespace PrinoVex.Web.MBOX.DataProvider.Repositories
{
    public interface IFileRepository : IBaseRepository<FilesystemFile>
    {
        FilesystemFile GetBySourceID(string SourceID);
        FilesystemFile GetByPath(string Path);
    }
}
