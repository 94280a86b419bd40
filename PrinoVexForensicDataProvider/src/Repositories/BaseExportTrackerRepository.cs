/*
 * Export-job repository base: it keeps the export tracker context passed in and builds a new EF
 * Core DbContext from it on every GetDbContext call. Each context has change tracking switched
 * off.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.DataProvider.Model.Case;
using System.Runtime.CompilerServices;

namespace PrinoVex.Forensic.DataProvider.Repositories
{
    public class BaseExportTrackerRepository<T> : BaseRepository<T> where T : BaseEntity
    {
        public readonly ExportTrackerProviderContext Context = null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BaseExportTrackerRepository(ExportTrackerProviderContext ExportTrackerContext)
        : base()
        {
            Context = ExportTrackerContext;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DbContext GetDbContext()
        {
            // Each call yields a separate context, so entities loaded through one are not known to
            // the next.
            var exportTrackerDataProvider = new ExportTrackerDataProvider(Context);
            // Queries return untracked entities and changes are not auto-detected; updates must
            // attach the entity to the context explicitly.
            exportTrackerDataProvider.ChangeTracker.AutoDetectChangesEnabled = false;
            exportTrackerDataProvider.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;

            return exportTrackerDataProvider;
        }
    }
}
