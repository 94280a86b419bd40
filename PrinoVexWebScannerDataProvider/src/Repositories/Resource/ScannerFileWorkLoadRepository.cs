/*
 * Bundles the workload file, workload folder, user and file repositories, each built from the same
 * RepositoryContext and so aimed at the same database file. ScannerFileWorkloadDbContext maps all
 * four entity sets, and the base repository picks it when ResourceDBType is FileWorkLoad, which
 * lets every repository here find its table.
 */
namespace PrinoVex.Web.ScannerDataProvider.Repositories.Resource
{
    public class ScannerFileWorkLoadRepository : IScannerFileWorkLoadRepository
    {
        private readonly IWorkLoadFileRepository _WorkLoadFileRepo;
        private readonly IWorkLoadFolderRepository _WorkLoadFolderRepo;
        private readonly IUserRepository _UserRepo;
        private readonly IFileRepository _FileRepo;
        public IWorkLoadFileRepository WorkLoadFileRepo { get { return _WorkLoadFileRepo; } }
        public IWorkLoadFolderRepository WorkLoadFolderRepo { get { return _WorkLoadFolderRepo; } }
        public IUserRepository UserRepo { get { return _UserRepo; } }
        public IFileRepository FileRepo { get { return _FileRepo; } }
        public ScannerFileWorkLoadRepository(RepositoryContext Context)
        {
            this._WorkLoadFileRepo = new WorkLoadFileRepository(Context);
            this._WorkLoadFolderRepo = new WorkLoadFolderRepository(Context);
            this._UserRepo = new UserRepository(Context);
            this._FileRepo = new FileRepository(Context);
        }

    }
}
