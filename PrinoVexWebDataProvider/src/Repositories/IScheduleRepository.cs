/*
 * Declares schedule lookups on top of the base repository, where each method takes a flag that
 * chooses whether project data is included with the schedules.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using PrinoVex.Web.DataProvider.Model.Master;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public interface IScheduleRepository : IBaseRepository<Schedule>
    {
        IEnumerable<Schedule> GetAll(bool includeProject);
        IEnumerable<Schedule> Search(Expression<Func<Schedule, bool>> predicate, bool IncludeProject);
    }
}
