/*
 * Bundles the workload file and workload folder repositories over one RepositoryContext;
 * ScannerWorkloadDbContext, picked when ResourceDBType is Workload, maps exactly these two entity
 * sets.
 */
namespace PrinoVex.Web.ScannerDataProvider.Repositories.Resource
{
    public class ScannerWorkLoadRepository : IScannerWorkLoadRepository
    {
        private readonly IWorkLoadFileRepository _WorkLoadFileRepo;
        private readonly IWorkLoadFolderRepository _WorkLoadFolderRepo;
        public IWorkLoadFileRepository WorkLoadFileRepo { get { return _WorkLoadFileRepo; } }
        public IWorkLoadFolderRepository WorkLoadFolderRepo { get { return _WorkLoadFolderRepo; } }
        public ScannerWorkLoadRepository(RepositoryContext Context)
        {
            this._WorkLoadFileRepo = new WorkLoadFileRepository(Context);
            this._WorkLoadFolderRepo = new WorkLoadFolderRepository(Context);
        }

    }
}
