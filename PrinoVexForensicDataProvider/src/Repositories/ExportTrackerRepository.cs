/*
 * Wraps an ExportTrackerProviderContext and exposes an export-items repository built on it. The
 * constructor passes its argument straight through, which is the same reference stored in Context.
 */
using log4net;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.DataProvider.Repositories.Case;

namespace PrinoVex.Forensic.DataProvider.Repositories
{
    public class ExportTrackerRepository : IExportTrackerRepository
    {
        public ExportTrackerProviderContext Context { get; private set; }
        public IExportItemsRepository ExportItemsRepo { get; }

        public ExportTrackerRepository(ExportTrackerProviderContext ExportTrackerContext)
        {
            Context = ExportTrackerContext;
            ExportItemsRepo = new ExportItemsRepository(ExportTrackerContext);
        }
    }
}
