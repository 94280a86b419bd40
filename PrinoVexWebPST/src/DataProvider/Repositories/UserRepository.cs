/*
 * Answers user questions from the CurrentUser held on the PSTDbContext behind the base repository.
 * The constructor only forwards the email ID and domain name to the base. Each method casts
 * GetDbContext to PSTDbContext, so the context must be of that type. MarkScanCompeted sets the
 * flag on that same user object and then hands it to Update.
 */
using PrinoVex.Web.PST.DataProvider.Model;

namespace PrinoVex.Web.PST.DataProvider.Repositories
{
    public class UserRepository : BaseRepository<User>, IUserRepository
    {
        public UserRepository(string UserEmailID, string DomainName) : base(UserEmailID, DomainName)
        {

        }

        public User GetCurrentUser()
        {
            var dbs = GetDbContext();
            var pstdb = (PSTDbContext)dbs;
            return pstdb.CurrentUser;
        }

        public bool IsScanCompeted()
        {
            var dbs = GetDbContext();
            var pstdb = (PSTDbContext)dbs;
            return pstdb.CurrentUser.ScanCompleted;
        }
        public void MarkScanCompeted()
        {
            var dbs = GetDbContext();
            var pstdb = (PSTDbContext)dbs;
            var user = pstdb.CurrentUser;
            user.ScanCompleted = true;
            Update(user);
        }
    }


}
