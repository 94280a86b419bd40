/*
 * Bundles one instance of each repository the resource workload code uses, all built over the same
 * context passed in.
 */
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.DataProvider.Model.Resource.Views;
using PrinoVex.Web.DataProvider.Model.Resource.WorkloadDataProvider;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public class ResourceContextRepository : IResourceContextRepository
    {
        /// <summary>
        /// Exposes the context that the five repositories share; only the constructor assigns it
        /// and the repository references below.
        /// </summary>
        public ResourceWorkLoadDataProviderContext Context { get; private set; }
        public IThreadRepository EmailThreadRepo { get; private set; }
        public IFolderRepository FolderRepo { get; private set; }
        public IWorkLoadJobRepository WorkLoadJobRepo { get; private set; }
        public IProcessedItemRepository ProcessedItemRepo { get; private set; }
        public IResourceWorkloadReportRepository ResourceReportRepo { get; }
        public ResourceContextRepository(ResourceWorkLoadDataProviderContext UserDataProviderContext)
        {
            Context = UserDataProviderContext;
            // Each repository receives the same Context instance, so they all build their
            // providers on it.
            FolderRepo = new FolderRepository(Context);
            WorkLoadJobRepo = new WorkLoadJobRepository(Context);
            EmailThreadRepo = new ThreadRepository(Context);
            ProcessedItemRepo = new ProcessedItemRepository(Context);
            ResourceReportRepo = new ResourceWorkLoadReportRepository(Context);
        }
    }
}
