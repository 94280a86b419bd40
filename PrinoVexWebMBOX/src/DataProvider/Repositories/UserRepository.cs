/*
 * Reads and sets the scan flag of the current user. The user comes from the CurrentUser property
 * of the base repository's context, and changes are saved through the base Update.
 */
using PrinoVex.Web.MBOX.DataProvider.Model;

namespace PrinoVex.Web.MBOX.DataProvider.Repositories
{
    public class UserRepository : BaseRepository<User>, IUserRepository
    {
        public UserRepository(string UserEmailID, string DomainName) : base(UserEmailID, DomainName)
        {
        }

        public User GetCurrentUser()
        {
            // The cast requires the base repository's context to be an MBOXDbContext.
            return ((MBOXDbContext)this.GetDbContext()).CurrentUser;
        }

        public bool IsScanCompeted()
        {
            User user = ((MBOXDbContext)this.GetDbContext()).CurrentUser;
            return user.ScanCompleted;
        }

        public void MarkScanCompeted()
        {
            User user = ((MBOXDbContext)this.GetDbContext()).CurrentUser;
            user.ScanCompleted = true;

            this.Update(user);
        }

    }
}
