/*
 * Extends the generic repository for User with a backup-state query, a backup-state setter and a
 * current-user lookup. None of them takes arguments to name a user.
 */
using System.Linq.Expressions;
using PrinoVex.Web.FileSystem.DataProvider.Model;
using PrinoVex.Web.FileSystem.DataProvider.Paging;

namespace PrinoVex.Web.FileSystem.DataProvider.Repositories
{
    /// <summary>
    /// Allows controller over the User repository
    /// </summary>
    public interface IUserRepository : IBaseRepository<User>
    {
        bool IsBackedupData();

        void SetbackupedMode();

        User GetCurrentUser();
    }

}
