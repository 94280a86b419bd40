/*
 * Case-database repository base that keeps one case context and hands out a new EF Core DbContext
 * built from it on each request. Change tracking is turned off on every context it creates.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.DataProvider.Model.Case;
using System.Runtime.CompilerServices;

namespace PrinoVex.Forensic.DataProvider.Repositories
{
    public class BaseCaseContextRepository<T> : BaseRepository<T> where T : BaseEntity
    {
        public readonly Model.Case.CaseDataProviderContext Context = null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BaseCaseContextRepository(Model.Case.CaseDataProviderContext CaseDataProviderContext)
        : base()
        {
            Context = CaseDataProviderContext;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DbContext GetDbContext()
        {
            // A new provider on each call means no context is shared between operations; only the
            // case context object is reused.
            var ecaseDataProvider = new Model.Case.CaseDataProvider(Context);
            // With auto-detect off and no-tracking queries, loaded entities are not watched, so
            // edits are not picked up unless the entity is handed to the context explicitly.
            ecaseDataProvider.ChangeTracker.AutoDetectChangesEnabled = false;
            ecaseDataProvider.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;

            return ecaseDataProvider;
        }
    }
}
