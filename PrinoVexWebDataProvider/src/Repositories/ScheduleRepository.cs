/*
 * Reads schedules and can eager-load each schedule's Project. Without that flag the calls fall
 * back to the base repository's GetAll and Search.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using PrinoVex.Web.DataProvider.Model.Master;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public class ScheduleRepository : BaseMasterRepository<Schedule>, IScheduleRepository
    {
        public ScheduleRepository(string DomainName) : base(DomainName)
        {
        }

        public IEnumerable<Schedule> GetAll(bool includeProject)
        {
            var dbContext = GetDbContext();
            if (includeProject == false) return GetAll();
            // The query is untracked and deferred, so it runs against the database only when the
            // caller enumerates it.
            IEnumerable<Schedule> Results = dbContext.Set<Schedule>().Include(x => x.Project).AsNoTracking();
            return Results;
        }

        public virtual IEnumerable<Schedule> Search(Expression<System.Func<Schedule, bool>> predicate, bool IncludeProject)
        {
            var dbContext = GetDbContext();

            // A false flag hands off to the single-argument Search; otherwise the predicate
            // filters schedules loaded together with their projects.
            if (!IncludeProject) return Search(predicate);

            var Results = dbContext.Set<Schedule>().Include(x => x.Project).Where(predicate).AsNoTracking();
            return Results;
        }
    }
}
