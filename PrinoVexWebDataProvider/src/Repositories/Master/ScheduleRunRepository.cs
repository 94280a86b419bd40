/*
 * Provides ScheduleRun records through BaseMasterRepository, adding no members of its own; the
 * constructor only passes the domain name to the base.
 */
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Paging;

namespace PrinoVex.Web.DataProvider.Repositories.Master
{
    public class ScheduleRunRepository : BaseMasterRepository<ScheduleRun>, IScheduleRunRepository
    {
        public ScheduleRunRepository(string DomainName) : base(DomainName)
        {
        }
    }
}
