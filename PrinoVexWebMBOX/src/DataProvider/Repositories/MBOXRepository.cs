/*
 * Groups the four repositories for one user and domain so that callers reach all of them through
 * one object.
 */
namespace PrinoVex.Web.MBOX.DataProvider.Repositories
{
    public class MBOXRepository : IMBOXRepository
    {
        private readonly IFileRepository fileRepo;
        private readonly IFolderRepository folderRepo;
        private readonly IUserRepository userRepo;
        private readonly IMBOXFileRepository mBOXFileRepo;

        public IFileRepository FileRepo => fileRepo;

        public IFolderRepository FolderRepo => this.folderRepo;

        public IUserRepository UserRepo => userRepo;

        public IMBOXFileRepository MBOXFileRepo => mBOXFileRepo;

        /// <summary>
        /// This constructor takes the domain first, while each repository takes the email first, so
        /// the two arguments are swapped when they are passed on.
        /// </summary>
        public MBOXRepository(string DomainName, string UserEmailID)
        {
            this.fileRepo = new FileRepository(UserEmailID, DomainName);
            this.folderRepo = new FolderRepository(UserEmailID, DomainName);
            this.userRepo = new UserRepository(UserEmailID, DomainName);
            this.mBOXFileRepo = new MBOXFileRepository(UserEmailID, DomainName);
        }
    }
}
