/*
 * Declares a user repository built on the resource repository contract, adding a query that
 * returns workload summary details for users.
 */
using System.Collections.Generic;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.DataProvider.Model.Master.Views;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public interface IUserRepository : IResourceRepository<User>
    {
        List<UserWorkLoadSummaryDetails> GetUsersWorkLoadSummaryDetails();
    }
}
