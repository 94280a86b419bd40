/*
 * User data access over the paged search base, whose completion check and status update take no
 * ID, unlike the file repository, alongside GetCurrentUser.
 */
using PrinoVex.Web.DataProvider.Model;

using PrinoVex.Web.ScannerDataProvider.Model.Resource;
using System;
using System.Linq.Expressions;

namespace PrinoVex.Web.ScannerDataProvider.Repositories.Resource {
    public interface IUserRepository : IScannerResourceBaseRepository<User> {
        Boolean IsCompeted();
        User GetCurrentUser();
        void MarkExecutionStatus(ExecutionStatus ExecutionStatus);
    }

}
