/*
 * Tracks scan status on the user record of a resource database, treating the first row GetAll
 * returns as the current user.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.DataProvider.Model;
using User = PrinoVex.Web.ScannerDataProvider.Model.Resource.User;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.ScannerDataProvider.Repositories.Resource
{
    public class UserRepository : ScannerResourceBaseRepository<User>, IUserRepository
    {
        public UserRepository(RepositoryContext Context) : base(Context)
        {
        }
        /// <summary>
        /// Gives null on an empty table; no ordering is applied here, so with several rows the one
        /// picked is whichever GetAll yields first.
        /// </summary>
        public User GetCurrentUser()
        {
            return GetAll().FirstOrDefault();
        }
        public bool IsCompeted()
        {
            var User = GetCurrentUser();
            // Unlike the file check, any status at or above Completed counts as complete, and no user
            // gives false.
            return User != null && User.ScanStatus >= ExecutionStatus.Completed;
        }
        /// <summary>
        /// Does nothing when there is no user row, so the status is not stored anywhere.
        /// </summary>
        public void MarkExecutionStatus(ExecutionStatus ExecutionStatus)
        {
            var User = GetCurrentUser();
            if (User != null)
            {
                User.ScanStatus = ExecutionStatus;
                Update(User);
            }
        }
    }
}
