/*
 * Pages through roles and users linked by the UserRole join table. Each method filters the join
 * rows by a user or role ID and projects to the other side of the link; the role queries then go
 * through the inherited GetAll with paging and filter parameters, while the user query is paged
 * directly.
 */
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Master;
using PrinoVex.Forensic.DataProvider.Model.Master.Relationships;
using PrinoVex.Forensic.DataProvider.Paging;
using System.Linq;

namespace PrinoVex.Forensic.DataProvider.Repositories.Master
{
    public class RoleRepository : BaseMasterRepository<Role>, IRoleRepository
    {
        public RoleRepository() { }

        public PagedList<Role> GetUserActiveRoles(long UserID, PagingParams PagingParams, FilterParams filterParams)
        {
            // Both conditions must hold, so inactive roles are dropped here, unlike in
            // GetUserRoles.
            IQueryable<Role> roles = GetDbContext().Set<UserRole>().Where(UserRole => UserRole.UserID == UserID && UserRole.Role.IsActive).Select(UserRole => UserRole.Role);
            return GetAll(PagingParams, filterParams, roles);
        }
        public PagedList<User> GetRoleUsers(long RoleID, PagingParams PagingParams)
        {

            // No filter parameters or active check apply here; only RoleID narrows the rows.
            return new PagedList<User>(
                GetDbContext()
                .Set<UserRole>()
                .Where(UserRole => UserRole.RoleID == RoleID)
                .Select(UserRole => UserRole.User),
                PagingParams);
        }
        public PagedList<Role> GetUserRoles(long UserID, PagingParams PagingParams, FilterParams filterParams)
        {
            IQueryable<Role> roles = GetDbContext()
                .Set<UserRole>()
                .Where(UserRole => UserRole.UserID == UserID)
                .Select(UserRole => UserRole.Role);
            return GetAll(PagingParams, filterParams, roles);
        }



    }
}
