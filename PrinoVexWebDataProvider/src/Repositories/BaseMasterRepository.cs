/*
 * Ties the generic repository operations to one domain's master database. Each GetDbContext call
 * creates a new MasterDataProvider for the stored domain name, with automatic change detection off
 * and queries not tracked.
 */
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public class BaseMasterRepository<T> : BaseRepository<T> where T : BaseEntity
    {
        readonly string DomainName;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BaseMasterRepository(string DomainName)
        {
            this.DomainName = DomainName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DbContext GetDbContext()
        {

            // A fresh context for every call means no state carries over between operations;
            // because change detection is off, writes depend on the explicit Entry(...).State
            // assignments in BaseRepository.
            return new MasterDataProvider(this.DomainName)
            {
                ChangeTracker =
                {
                    AutoDetectChangesEnabled = false,
                    QueryTrackingBehavior = QueryTrackingBehavior.NoTracking
                }
            };
        }
    }
}
