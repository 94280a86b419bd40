/*
 * Reads and sets the backup flag on the user that the database context exposes as its current
 * user.
 */
using PrinoVex.Web.FileSystem.DataProvider.Model;
using Microsoft.EntityFrameworkCore;
namespace PrinoVex.Web.FileSystem.DataProvider.Repositories
{
    public class UserRepository : BaseRepository<User>, IUserRepository
    {
        public UserRepository(string UserEmailID, string DomainName) : base(UserEmailID, DomainName)
        {
        }

        public User GetCurrentUser()
        {
            return ((FileSystemDbContext)GetDbContext()).CurrentUser;
        }

        public bool IsBackedupData()
        {
            return ((FileSystemDbContext)GetDbContext()).CurrentUser.BackedupData;
        }

        public void SetbackupedMode()
        {
            // Sets the flag on the current user and saves it through Update, which marks the user
            // as modified in a new context.
            var user = ((FileSystemDbContext)GetDbContext()).CurrentUser;
            user.BackedupData = true;
            Update(user);
        }
    }
}
