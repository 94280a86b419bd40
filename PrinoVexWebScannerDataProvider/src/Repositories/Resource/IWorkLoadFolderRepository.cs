/*
 * Workload folder data access with the paged search plus single-record lookups by source ID or by
 * path.
 */
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.ScannerDataProvider.Model.Resource;
using System;
using System.Linq.Expressions;
using static PrinoVex.Web.ScannerDataProvider.Model.Resource.WorkLoadFile;

namespace PrinoVex.Web.ScannerDataProvider.Repositories.Resource {
    public interface IWorkLoadFolderRepository : IScannerResourceBaseRepository<WorkloadFolder> {
        WorkloadFolder GetBySourceID(string SourceID);
        WorkloadFolder GetByPath(String Path);
    }

}
