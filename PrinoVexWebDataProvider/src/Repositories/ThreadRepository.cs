/*
 * Repository for Thread entities that directs its data access to the email data provider.
 */
using System.Linq.Expressions;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.DataProvider.Paging;
using PrinoVex.Web.DataProvider.Model.Resource.WorkloadDataProvider;
using Microsoft.EntityFrameworkCore;

namespace PrinoVex.Web.DataProvider.Repositories
{
    public class ThreadRepository : BaseWorkLoadRepository<Thread>, IThreadRepository
    {
        public ThreadRepository(ResourceWorkLoadDataProviderContext userDataProviderContext)
                     : base(userDataProviderContext) { }

        /// <summary>
        /// Each call creates a new EmailDataProvider over the shared Context, so this repository's
        /// provider is always the email one.
        /// </summary>
        public override DbContext GetDbContext()
        {
            return new EmailDataProvider(this.Context);
        }
    }
}
