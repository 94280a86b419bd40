/*
 * Adds to the User repository a scan-completion check and marker that take no source ID, unlike
 * the MBOX-file ones, plus GetCurrentUser.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.MBOX.DataProvider.Model;
using PrinoVex.Web.MBOX.DataProvider.Model.Paging;
using System.Linq.Expressions;

namespace PrinoVex.Web.MBOX.DataProvider.Repositories
{
    public interface IUserRepository : IBaseRepository<User>
    {
        bool IsScanCompeted();
        void MarkScanCompeted();
        User GetCurrentUser();
    }
}
