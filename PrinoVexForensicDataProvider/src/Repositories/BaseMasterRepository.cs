/*
 * Master-database repository base that needs no context argument: each GetDbContext call builds a
 * new master provider with change tracking disabled.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Forensic.Common;
using PrinoVex.Forensic.DataProvider.Model;
using PrinoVex.Forensic.DataProvider.Model.Master;
using System.Runtime.CompilerServices;

namespace PrinoVex.Forensic.DataProvider.Repositories
{
    public class BaseMasterRepository<T> : BaseRepository<T> where T : BaseEntity
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BaseMasterRepository()
        : base()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DbContext GetDbContext()
        {
            // The master provider is built without arguments, unlike the case and export
            // providers, which are built from a context object.
            var masterDataProvider = new MasterDataProvider();
            masterDataProvider.ChangeTracker.AutoDetectChangesEnabled = false;
            masterDataProvider.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;

            return masterDataProvider;
        }
    }
}
