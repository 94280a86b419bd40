/*
 * Declares data access for file entities on top of the paged search base, adding a completion
 * check and an execution-status update keyed by record ID.
 */
using System;
using System.Linq.Expressions;

namespace PrinoVex.Web.ScannerDataProvider.Repositories.Resource {
    using PrinoVex.Web.DataProvider.Model;
    using PrinoVex.Web.DataProvider.Paging;
    using PrinoVex.Web.DataProvider.Repositories;
    using PrinoVex.Web.ScannerDataProvider.Model.Resource;

    public interface IFileRepository : IScannerResourceBaseRepository<File>{
        Boolean IsCompeted(long ID);
        void MarkExecutionStatus(long ID, ExecutionStatus ExecutionStatus);
    }
}
