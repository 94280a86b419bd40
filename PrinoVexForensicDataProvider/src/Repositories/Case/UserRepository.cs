/*
 * Reads and writes users and the links between users and roles in the case database. Every method
 * takes its context from the base class's GetDbContext. The write methods stage changes to
 * UserRole rows and commit them with a single SaveChangesAsync per call. The paged reads build a
 * query and hand it to the base GetAll or to PagedList for filtering and paging.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.DataProvider.Model.Case.Relationships;
using PrinoVex.Forensic.DataProvider.Paging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    public class UserRepository : BaseCaseContextRepository<User>, IUserRepository
    {
        public UserRepository(CaseDataProviderContext CaseDataProviderContext) : base(CaseDataProviderContext)
        {

        }

        public async Task AssignUserRoleAsync(long UserID, List<long> AddedRoles)
        {
            DbContext DbContext = GetDbContext();
            foreach (long RoleID in AddedRoles)
            {
                UserRole UserRole = new UserRole() { UserID = UserID, RoleID = RoleID };
                // Each role costs one lookup query, so a long AddedRoles list means as many round
                // trips before the single save.
                UserRole Existing = await DbContext.Set<UserRole>().AsNoTracking().FirstOrDefaultAsync(UserRole => UserRole.UserID == UserID && UserRole.RoleID == RoleID);
                // A new instance is attached rather than the loaded one; when a row already exists
                // the Modified state makes SaveChanges issue an update instead of a duplicate
                // insert. The earlier query does not track its result, so attaching this one does
                // not conflict in the change tracker.
                DbContext.Entry(UserRole).State = Existing == null ? EntityState.Added : EntityState.Modified;
            }
            await DbContext.SaveChangesAsync();
        }

        public PagedList<User> GetAssignUsersWithRoles(PagingParams PagingParams, FilterParams FilterParams)
        {
            DbContext DbContext = GetDbContext();
            // For every user, Include loads its UserRoles and, through ThenInclude, each linked
            // Role.
            IQueryable<User> Query = DbContext.Set<User>().Include(x => x.UserRoles).ThenInclude(x => x.Role).AsNoTracking();
            return GetAll(PagingParams, FilterParams, Query);
        }

        /// <summary>
        /// Added pairs are inserted without checking whether they already exist, unlike
        /// AssignUserRoleAsync. Adds are staged before deletes, and both are saved together.
        /// </summary>
        public async Task UpdateUserRolesAsync(long UserID, List<long> AddedRoles, List<long> DeletedRoles)
        {
            DbContext DbContext = GetDbContext();
            foreach (long RoleID in AddedRoles)
            {
                UserRole UserRole = new UserRole() { UserID = UserID, RoleID = RoleID };
                DbContext.Entry(UserRole).State = EntityState.Added;
            }
            foreach (long RoleID in DeletedRoles)
            {
                // This query tracks its result because the loaded entity itself is then marked
                // Deleted. A pair that does not exist is simply skipped.
                UserRole UserRole = await DbContext.Set<UserRole>().FirstOrDefaultAsync(UserRole => UserRole.UserID == UserID && UserRole.RoleID == RoleID);
                if (UserRole != null) DbContext.Entry(UserRole).State = EntityState.Deleted;
            }
            await DbContext.SaveChangesAsync();
        }

        public PagedList<Role> GetUserRoles(long UserID, PagingParams PagingParams)
        {
            // The query projects through the link table, so the page holds roles rather than link
            // rows.
            var Query = GetDbContext().Set<UserRole>()
                                    .Where(UserRole => UserRole.UserID == UserID)
                                    .Select(UserRole => UserRole.Role);
            return new PagedList<Role>(Query, PagingParams);
        }

        public async Task<List<long>> GetUserRolesAsync(long UserID)
        {
            var Query = GetDbContext().Set<UserRole>()
                                    .Where(UserRole => UserRole.UserID == UserID)
                                    .Select(UserRole => UserRole.Role);
            // The lambda parameter here is a Role, so the returned list holds role IDs.
            return await Query.Select(UserRole => UserRole.ID).ToListAsync();
        }

        public async Task<User> GetUserWithRoles(long UserID)
        {
            DbContext DbContext = GetDbContext();
            IQueryable<User> Query = DbContext.Set<User>().Include(x => x.UserRoles).ThenInclude(x => x.Role);
            // FirstOrDefaultAsync returns null when no user has this ID. The user returned is
            // tracked, since AsNoTracking is not applied.
            return await Query.Where(x => x.ID == UserID).FirstOrDefaultAsync();
        }
    }
}
