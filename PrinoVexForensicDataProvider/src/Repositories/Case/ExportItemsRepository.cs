/*
 * Gives ExportItems repository access over the export tracker context, with all behaviour
 * inherited from BaseExportTrackerRepository through the constructor's context.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model.Case;
using PrinoVex.Forensic.DataProvider.Paging;
using Microsoft.VisualBasic;

namespace PrinoVex.Forensic.DataProvider.Repositories.Case
{
    public class ExportItemsRepository : BaseExportTrackerRepository<ExportItems>, IExportItemsRepository
    {
        public ExportItemsRepository(ExportTrackerProviderContext ExportTrackerContext) : base(ExportTrackerContext)
        {
        }
    }
}
