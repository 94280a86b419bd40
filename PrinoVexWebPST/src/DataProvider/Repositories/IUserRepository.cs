/*
 * Adds access to the current user and to that user's scan-completed flag.
 */
using PrinoVex.Web.PST.DataProvider.Model;

namespace PrinoVex.Web.PST.DataProvider.Repositories
{
    public interface IUserRepository : IBaseRepository<User>
    {
        bool IsScanCompeted();
        void MarkScanCompeted();
        User GetCurrentUser();
    }
}
