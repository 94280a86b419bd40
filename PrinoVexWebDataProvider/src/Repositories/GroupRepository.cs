/*
 * Overrides MarkAllForExecution for groups. Setting the flag marks only rows that are not teams or
 * whose TeamStatus is 'MigrationCompleted', while clearing it resets every row in the Resource
 * table. The method returns the row count reported by ExecuteSqlRaw.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Paging;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public partial class GroupRepository : ResourceRepository<Group>, IGroupRepository
    {
        public override int MarkAllForExecution(bool value)
        {
            using (DbContext dbContext = GetDbContext())
            {
                string Query = null;
                if (value)
                {
                    Query = "UPDATE Resource SET MarkedForExecution = 1 WHERE IsTeam = false or TeamStatus == 'MigrationCompleted';";
                }
                else
                {
                    Query = "UPDATE Resource SET MarkedForExecution = 0;";

                }
                return dbContext.Database.ExecuteSqlRaw(Query);
            }
        }
    }
}
