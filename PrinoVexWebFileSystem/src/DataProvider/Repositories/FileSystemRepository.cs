/*
 * Bundles a file repository, a folder repository and a user repository, all built from one domain
 * name and user email, so callers reach all three through one object.
 */
namespace PrinoVex.Web.FileSystem.DataProvider.Repositories
{
    public class FileSystemRepository : IFileSystemRepository
    {
        private readonly IFileRepository fileRepo;
        private readonly IFolderRepository folderRepo;
        private readonly IUserRepository userRepo;

        public IFileRepository FileRepo => fileRepo;

        public IFolderRepository FolderRepo => folderRepo;

        public IUserRepository UserRepo => userRepo;

        public FileSystemRepository(string DomainName, string UserEmailID)
        {
            // The repositories keep only these two strings, and each opens its own context on
            // every call.
            fileRepo = new FileRepository(DomainName, UserEmailID);
            folderRepo = new FolderRepository(DomainName, UserEmailID);
            userRepo = new UserRepository(DomainName, UserEmailID);
        }
    }
}
