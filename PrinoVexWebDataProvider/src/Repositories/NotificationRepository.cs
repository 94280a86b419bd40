/*
 * Gives Notification entities the master-database reads and writes of BaseMasterRepository for one
 * domain, and adds nothing beyond its constructor.
 */
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.DataProvider.Model.Master;


namespace PrinoVex.Web.DataProvider.Repositories
{
    public class NotificationRepository : BaseMasterRepository<Notification>, INotificationRepository

    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NotificationRepository(string DomainName) : base(DomainName)
        {
        }
    }
}
