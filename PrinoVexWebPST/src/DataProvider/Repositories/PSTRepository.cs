/*
 * Groups one file, folder, user and PST-file repository for a single domain and email, built once
 * in the constructor and exposed through read-only properties.
 */
namespace PrinoVex.Web.PST.DataProvider.Repositories
{
    public class PSTRepository : IPSTRepository
    {
        
        private readonly IFileRepository _FileRepo;

        private readonly IFolderRepository _FolderRepo;
        
        private readonly IUserRepository _IUserRepository;

        private readonly IPSTFileRepository _IPSTFileRepository;

        public IFileRepository FileRepo
        {
            get { return _FileRepo; }
        }
        public IFolderRepository FolderRepo
        {
            get { return _FolderRepo; }
        }

        public IUserRepository UserRepo
        {
            get { return _IUserRepository; }
        }

        public IPSTFileRepository PSTFileRepo
        {
            get { return _IPSTFileRepository; }
        }

        /// <summary>
        /// Takes the domain first but passes the email first to each repository, matching their
        /// constructors; swapping the two here would point them at a different database path.
        /// </summary>
        public PSTRepository(string DomainName, string UserEmailID)
        {
            _FileRepo = new FileRepository(UserEmailID, DomainName);
            _FolderRepo = new FolderRepository(UserEmailID, DomainName);

            _IUserRepository = new UserRepository(UserEmailID, DomainName);
            _IPSTFileRepository = new PSTFileRepository(UserEmailID, DomainName);
        }
    }
}
