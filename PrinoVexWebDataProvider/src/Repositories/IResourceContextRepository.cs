/*
 * Bundles one resource's workload context with repositories for its email threads, folders,
 * workload jobs, processed items and reports, all as read-only properties.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.DataProvider.Model.Resource;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public interface IResourceContextRepository
    {
        ResourceWorkLoadDataProviderContext Context { get; }
        IThreadRepository EmailThreadRepo { get; }        
        IFolderRepository FolderRepo { get; }
        IWorkLoadJobRepository WorkLoadJobRepo { get; }
        IProcessedItemRepository ProcessedItemRepo { get; }
        IResourceWorkloadReportRepository ResourceReportRepo { get; }
    }
}
