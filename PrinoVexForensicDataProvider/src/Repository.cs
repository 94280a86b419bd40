/*
 * Entry point that owns one master repository and builds repositories for a single case or export
 * job on request. Case lookups go through the master store first, to find or record the case's
 * database address.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using PrinoVex.Forensic.Common;

namespace PrinoVex.Forensic.DataProvider
{
    public class Repository : IRepository
    {

        public Repositories.IMasterRepository MasterRepo { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Repository()
        {
            MasterRepo = new Repositories.MasterRepository();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public Repositories.ICaseContextRepository GetCaseRepository(long CaseID)
        {
            // Precondition: CaseID must name an existing case; the result is used below without a
            // null check.
            var cse = MasterRepo.CaseRepo.Get(x => x.CaseID == CaseID);

            // Falls back to the ID as text, e.g. case 42 with no stored address uses "42".
            var dbPath = string.IsNullOrEmpty(cse.DatabaseAddress) ? CaseID.ToString() : cse.DatabaseAddress;

            var caseDataProviderContext = new Model.Case.CaseDataProviderContext(CaseID, dbPath);

            var caseContextRepository = new Repositories.CaseContextRepository(caseDataProviderContext);

            // Writes the fallback back to the master store once, so the next call for case 42
            // reads "42" and skips this update.
            if (cse.DatabaseAddress != dbPath)
            {
                cse.DatabaseAddress = dbPath;
                MasterRepo.CaseRepo.Update(cse);
            }

            return caseContextRepository;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Repositories.IExportTrackerRepository GetExportTrackerRepository(long CaseID, long JobID)
        {
            // No master lookup is done here; the IDs go straight into the context.
            var exportTrackerProviderContext = new Model.Case.ExportTrackerProviderContext(CaseID, JobID);
            var exportTrackerRepository = new Repositories.ExportTrackerRepository(exportTrackerProviderContext);

            return exportTrackerRepository;
        }
    }
}
