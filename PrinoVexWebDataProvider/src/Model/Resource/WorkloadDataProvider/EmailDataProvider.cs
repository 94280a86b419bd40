/*
 * Email variant of the workload database: it passes WorkLoadType.Email to the base, so its file
 * name and views carry the Email suffix, and adds the Thread mapping to the shared model.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.DataProvider.Model.Resource.Views;

namespace PrinoVex.Web.DataProvider.Model.Resource.WorkloadDataProvider
{
    public class EmailDataProvider : WorkLoadBaseDataProvider
    {
        DbSet<Thread> ThreadEntity { get; set; }
        public EmailDataProvider(ResourceWorkLoadDataProviderContext UserDataProviderContext) : base(UserDataProviderContext, WorkLoadType.Email) 
        {}

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new ThreadConfiguration());
            base.OnModelCreating(modelBuilder);
        }
    }
}
