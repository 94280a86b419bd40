/*
 * Manages links between cases and users through the UserCase join entity, on top of the generic
 * case repository in BaseMasterRepository. Reads filter UserCase rows by case, and by user where
 * given, then project each row to its linked User. Writes either build or look up one UserCase
 * row, set its EF Core entity state directly and save at once. Lookup, assign and revoke also come
 * in async forms.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.DataProvider.Model.Master;
using PrinoVex.Forensic.DataProvider.Model.Master.Relationships;
using PrinoVex.Forensic.DataProvider.Paging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.DataProvider.Repositories.Master
{
    using Case = Model.Master.Case;

    public class CaseRepository : BaseMasterRepository<Case>, ICaseRepository
    {
        public CaseRepository() : base()
        {
        }

        public PagedList<User> GetCaseUsers(long CaseID, PagingParams PagingParams)
        {
            // The query stays deferred, with UserCase rows projected to their User, so PagedList
            // receives it with the paging parameters before any rows are read.
            return new PagedList<User>(GetDbContext().Set<UserCase>().Where(UserCase => UserCase.CaseID == CaseID).Select(UserCase => UserCase.User), PagingParams);
        }

        public User GetCaseUserByID(long CaseID, long UserID)
        {
            // Returns null when no UserCase row pairs this case and user.
            return GetDbContext().Set<UserCase>().Where(UserCase => UserCase.CaseID == CaseID && UserCase.UserID == UserID).Select(UserCase => UserCase.User).FirstOrDefault();
        }

        public void AssignCaseUser(long CaseID, long UserID)
        {
            // The link row is built from the IDs as given, without loading the case or the user
            // first.
            UserCase entity = new UserCase
            {
                UserID = UserID,
                CaseID = CaseID
            };
            // One context instance is kept so that the Added state set on the entry is the change
            // that SaveChanges writes.
            var _DbContext = GetDbContext();
            _DbContext.Entry(entity).State = EntityState.Added;
            _DbContext.SaveChanges();
        }

        public void RevokeCaseUser(long CaseID, long UserID)
        {
            var _DbContext = GetDbContext();
            // Loads the existing link row so it is tracked before it is marked Deleted.
            UserCase UsrCase = _DbContext.Set<UserCase>().Where(UserCase => UserCase.CaseID == CaseID && UserCase.UserID == UserID).FirstOrDefault();
            _DbContext.Entry(UsrCase).State = EntityState.Deleted;
            _DbContext.SaveChanges();
        }

        public async Task<User> GetCaseUserByIDAsync(long CaseID, long UserID)
        {
            return await GetDbContext().Set<UserCase>().Where(UserCase => UserCase.CaseID == CaseID && UserCase.UserID == UserID).Select(UserCase => UserCase.User).FirstOrDefaultAsync();
        }

        public async Task AssignCaseUserAsync(long CaseID, long UserID)
        {
            UserCase entity = new UserCase
            {
                UserID = UserID,
                CaseID = CaseID
            };
            var _Context = GetDbContext();
            _Context.Entry(entity).State = EntityState.Added;
            await _Context.SaveChangesAsync();
        }

        public async Task RevokeCaseUserAsync(long CaseID, long UserID)
        {
            var _Context = GetDbContext();
            UserCase UsrCase = await _Context.Set<UserCase>().Where(UserCase => UserCase.CaseID == CaseID && UserCase.UserID == UserID).FirstOrDefaultAsync();
            _Context.Entry(UsrCase).State = EntityState.Deleted;
            await _Context.SaveChangesAsync();
        }
    }
}
