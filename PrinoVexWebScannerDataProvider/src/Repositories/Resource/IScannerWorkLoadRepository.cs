/*
 * Exposes only the workload file and workload folder repositories, the subset of
 * IScannerFileWorkLoadRepository without its user and file repositories.
 */
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.DataProvider.Repositories;
using PrinoVex.Web.ScannerDataProvider.Model.Resource;
using System.Linq.Expressions;

namespace PrinoVex.Web.ScannerDataProvider.Repositories.Resource {
    public interface IScannerWorkLoadRepository {
        IWorkLoadFileRepository WorkLoadFileRepo { get; }
        IWorkLoadFolderRepository WorkLoadFolderRepo { get; }
    }
}
