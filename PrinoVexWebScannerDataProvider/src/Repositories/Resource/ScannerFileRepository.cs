/*
 * Bundles a user repository and a file repository built from one RepositoryContext, so both work
 * on the same database file through the same context type.
 */
namespace PrinoVex.Web.ScannerDataProvider.Repositories.Resource
{
    public class ScannerFileRepository : IScannerFileRepository
    {
        private readonly IUserRepository _UserRepo;
        private readonly IFileRepository _FileRepo;
        public IUserRepository UserRepo { get { return _UserRepo; } }
        public IFileRepository FileRepo { get { return _FileRepo; } }
        public ScannerFileRepository(RepositoryContext Context)
        {
            this._UserRepo = new UserRepository(Context);
            this._FileRepo = new FileRepository(Context);
        }
    }
}
