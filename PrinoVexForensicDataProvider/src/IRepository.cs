/*
 * Hands out repositories scoped to one case, or to a case and job, plus one shared master
 * repository.
 */
using PrinoVex.Forensic.DataProvider.Repositories;

namespace PrinoVex.Forensic.DataProvider
{
    public interface IRepository
    {
        ICaseContextRepository GetCaseRepository(long CaseID);
        IExportTrackerRepository GetExportTrackerRepository(long CaseID, long JobID);

        IMasterRepository MasterRepo { get; }
    }
}
