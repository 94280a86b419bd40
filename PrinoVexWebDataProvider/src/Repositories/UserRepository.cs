/*
 * Reads every row of the UserWorkLoadSummaryDetails view into a list through a UserDataProvider.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Model.Master.Views;
using PrinoVex.Web.DataProvider.Paging;
using System.Collections.Generic;
using System.Linq;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public partial class UserRepository : ResourceRepository<User>, IUserRepository
    {
        public List<UserWorkLoadSummaryDetails> GetUsersWorkLoadSummaryDetails()
        {
            // This provider is built directly, so the no-tracking settings applied in GetDbContext
            // do not apply here.
            var UserDataProvider = new UserDataProvider(DomainName, new ResourceDBParam { ResourceName = "Users" });
            // Reading .Result blocks the calling thread until the async query finishes.
            var result = UserDataProvider.UserWorkLoadSummaryDetailsView.FromSqlRaw(@" SELECT * FROM UserWorkLoadSummaryDetails").ToListAsync().Result;
            return result;
        }
    }
}
