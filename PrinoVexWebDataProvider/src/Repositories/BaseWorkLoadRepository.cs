/*
 * Gives workload repositories a database context built over a shared
 * ResourceWorkLoadDataProviderContext. The context object is kept from construction and wrapped in
 * a new provider on every GetDbContext call.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Resource;
using System.Runtime.CompilerServices;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public class BaseWorkLoadRepository<T> : BaseRepository<T> where T : BaseEntity
    {
        public readonly ResourceWorkLoadDataProviderContext Context;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BaseWorkLoadRepository(ResourceWorkLoadDataProviderContext UserDataProviderContext)
        {
            Context = UserDataProviderContext;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DbContext GetDbContext()
        {
            var dataContext = new ResourceWorkLoadDataProvider(Context);
            // Change detection and query tracking are both turned off, so loaded entities are not
            // watched and writes must set entity states explicitly before saving.
            dataContext.ChangeTracker.AutoDetectChangesEnabled = false;
            dataContext.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;
            return dataContext as DbContext;
        }
    }
}
