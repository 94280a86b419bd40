/*
 * Looks up a standard job by its job name and resource name.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.Common;
using Microsoft.EntityFrameworkCore;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public class StandardJobRepository : BaseMasterRepository<StandardJob>, IStandardJobRepository
    {
        public StandardJobRepository(string DomainName) : base(DomainName)
        {
        }

        public StandardJob GetbyName(StandardJobName? jobName, ResourceName? ResourceName) {
            // Both values are required; a missing one throws ArgumentNullException before any
            // query runs.
            if (!jobName.HasValue || !ResourceName.HasValue) throw new ArgumentNullException();
            var entities = GetDbContext().Set<StandardJob>().AsNoTracking();
            // Both sides are compared as nullable ints, so rows match on the enums' underlying
            // numbers; when nothing matches, null is returned.
            return entities.FirstOrDefault(x => (int?)x.Name == (int?)jobName && (int?)x.ResourceName == (int?)ResourceName);
        }
    }
}
