/*
 * Stores and reads a user's links to roles, devices, cases and audit logs through join entities,
 * using the context from GetDbContext. Assign and remove methods change an entity's state directly
 * and then save, so rows are added or deleted without loading them first. Paged methods select
 * through a join set and hand the unexecuted query to PagedList. The profile read loads all of a
 * user's links in one query.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Forensic.DataProvider.Model.Master;
using PrinoVex.Forensic.DataProvider.Model.Master.Relationships;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LinqKit;
using PrinoVex.Forensic.DataProvider.Paging;
using PrinoVex.Forensic.Common;
using System.Linq.Dynamic.Core;
using PrinoVex.Forensic.DataProvider.Repositories;

namespace PrinoVex.Forensic.DataProvider.Repositories.Master
{
    using Case = Model.Master.Case;

    public class UserRepository : BaseMasterRepository<User>, IUserRepository
    {
        /// <summary>
        /// The query is tracked, so the row it returns can be handed to RevokeUserRoleAsync.
        /// </summary>
        public async Task<UserRole> GetUserRoleAsync(long UserID, long RoleID)
        {
            UserRole DBRole = await GetDbContext().Set<UserRole>().
                                    FirstOrDefaultAsync(UserRole => UserRole.UserID == UserID && UserRole.RoleID == RoleID);
            return DBRole;
        }

        /// <summary>
        /// For example, RoleIDs {3, 5} adds two UserRole rows for this user, and both are saved by
        /// one SaveChangesAsync call.
        /// </summary>
        public async Task AssignUserRolesAsync(long UserID, List<long> RoleIDs)
        {
            DbContext db = GetDbContext();
            foreach (var RoleID in RoleIDs)
            {
                UserRole usr = new UserRole
                {
                    UserID = UserID,
                    RoleID = RoleID
                };
                // Setting the state to Added queues an insert without first checking whether the
                // link already exists.
                db.Entry(usr).State = EntityState.Added;
            }
            await db.SaveChangesAsync();
        }

        public async Task RevokeUserRoleAsync(UserRole UserRole)
        {
            DbContext db = GetDbContext();
            // Marking the entry Deleted also works on a detached entity, as long as its key values
            // are set.
            db.Entry(UserRole).State = EntityState.Deleted;
            await db.SaveChangesAsync();
        }

        public async Task<UserDevice> GetUserDeviceAsync(long UserID, long DeviceID)
        {
            DbContext db = GetDbContext();
            // AsNoTracking returns a detached row; RemoveUserDeviceAsync can still delete it
            // because it sets the entry state itself.
            return await db.Set<UserDevice>().AsNoTracking().FirstOrDefaultAsync(x => x.UserID == UserID && x.DeviceID == DeviceID);
        }

        public async Task AssignUserDevicesAsync(long UserID, List<long> DeviceIDs)
        {
            DbContext db = GetDbContext();
            foreach (var DeviceID in DeviceIDs)
            {
                UserDevice usr = new UserDevice
                {
                    UserID = UserID,
                    DeviceID = DeviceID
                };
                db.Entry(usr).State = EntityState.Added;
            }
            await db.SaveChangesAsync();
        }

        public async Task RemoveUserDeviceAsync(UserDevice userDevice)
        {
            DbContext db = GetDbContext();
            db.Entry(userDevice).State = EntityState.Deleted;
            await db.SaveChangesAsync();
        }

        public PagedList<Case> GetUserCases(long UserID, PagingParams PagingParams)
        {
            // The query is not run here; PagedList applies PagingParams to it.
            return new PagedList<Case>(GetDbContext().Set<UserCase>().Where(UserCase => UserCase.UserID == UserID).Select(UserCase => UserCase.Case), PagingParams);
        }

        public async Task RevokeUserCaseAsync(long UserID, long CaseID)
        {
            DbContext db = GetDbContext();

            // The lookup is tracked, so marking it Deleted removes exactly this link.
            var dbUserCase = await db.Set<UserCase>().FirstOrDefaultAsync(UserCase => UserCase.UserID == UserID && UserCase.CaseID == CaseID);

            db.Entry(dbUserCase).State = EntityState.Deleted;
            await db.SaveChangesAsync();
        }

        public async Task<User> GetUserProfileAsync(long UserID)
        {
            // Loads roles, devices and cases with their targets in one query, read-only; returns
            // null when no user has this ID.
            User user = await GetDbContext().Set<User>()
                                    .Include(x => x.UserRoles)
                                    .ThenInclude(x => x.Role)
                                    .Include(x => x.UserDevices)
                                    .ThenInclude(x => x.Device)
                                    .Include(x => x.UserCases)
                                    .ThenInclude(x => x.Case)
                                    .Where(x => x.ID == UserID)
                                    .AsNoTracking()
                                    .FirstOrDefaultAsync();
            return user;
        }
        public PagedList<AuditLog> GetUserAuditLogs(long UserID, PagingParams PagingParams)
        {
            // Selects through the AuditLogUser join like GetUserCases, and PagedList does the
            // paging.
            return new PagedList<AuditLog>(GetDbContext().Set<AuditLogUser>().Where(AuditLogUser => AuditLogUser.UserID == UserID).Select(AuditLogUser => AuditLogUser.AuditLog), PagingParams);
        }
    }
}
