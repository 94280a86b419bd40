/*
 * Extends the base role repository with three paged queries: users for a role ID, and a user's
 * roles or active roles, the last two filtered.
 */
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Master;
using PrinoVex.Forensic.DataProvider.Paging;

namespace PrinoVex.Forensic.DataProvider.Repositories.Master
{
    public interface IRoleRepository : IBaseRepository<Role>
    {
        PagedList<User> GetRoleUsers(long RoleID, PagingParams PagingParams);
        PagedList<Role> GetUserRoles(long UserID, PagingParams PagingParams, FilterParams filterParams);
        PagedList<Role> GetUserActiveRoles(long UserID, PagingParams PagingParams, FilterParams filterParams);
    }
}
