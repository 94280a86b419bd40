/*
 * Extends the base repository for the master Case model with members that list, look up, assign
 * and revoke users on a case.
 */
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Master;
using PrinoVex.Forensic.DataProvider.Paging;
using System.Threading.Tasks;

namespace PrinoVex.Forensic.DataProvider.Repositories.Master
{
    /// <summary>
    /// Qualified as Model.Master.Case because plain Case would resolve to the sibling
    /// Repositories.Case namespace.
    /// </summary>
    public interface ICaseRepository : IBaseRepository<Model.Master.Case>
    {
        PagedList<User> GetCaseUsers(long CaseID, PagingParams PagingParams);
        User GetCaseUserByID(long CaseID, long UserID);
        void AssignCaseUser(long CaseID, long UserID);
        void RevokeCaseUser(long CaseID, long UserID);

        Task<User> GetCaseUserByIDAsync(long CaseID, long UserID);
        Task AssignCaseUserAsync(long CaseID, long UserID);
        Task RevokeCaseUserAsync(long CaseID, long UserID);
    }
}
