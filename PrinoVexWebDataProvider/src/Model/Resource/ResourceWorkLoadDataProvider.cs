using Microsoft.EntityFrameworkCore;

namespace PrinoVex.Web.DataProvider.Model.Resource
{
    /// <summary>
    /// Names one resource's workload databases: the domain (workspace), the resource's file key
    /// and the folder under the domain that holds them (e.g. "/Users").
    /// </summary>
    public class ResourceWorkLoadDataProviderContext
    {
        public string DomainName { get; private set; }
        public string ResourceID { get; private set; }
        public string DBRelativePath { get; private set; }

        public ResourceWorkLoadDataProviderContext(string DomainName, string ResourceID, string DBRelativePath)
        {
            this.DomainName = DomainName;
            this.ResourceID = ResourceID;
            this.DBRelativePath = DBRelativePath;
        }
    }

    /// <summary>
    /// The resource's own workload database, [resource folder]/[ResourceID].db beside the
    /// per-workload files, holding the folder, item, job and thread tables; created on first open.
    /// </summary>
    public class ResourceWorkLoadDataProvider : BaseDbContext
    {
        public readonly ResourceWorkLoadDataProviderContext Context;
        protected DbSet<Folder> FolderEntity { get; set; }
        protected DbSet<ProcessedItem> ProcessedItemEntity { get; set; }
        protected DbSet<WorkLoadJob> WorkLoadJobEntity { get; set; }
        protected DbSet<Thread> ThreadEntity { get; set; }

        public ResourceWorkLoadDataProvider(ResourceWorkLoadDataProviderContext Context)
        {
            this.Context = Context;
            Name = Context.ResourceID + " DB";
            Database.EnsureCreated();
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite("Filename=" + DataProviderHelper.GetResourceWorkLoadDatabasePath(Context.DBRelativePath, Context.DomainName, Context.ResourceID));
            base.OnConfiguring(optionsBuilder);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new ThreadConfiguration());
            modelBuilder.ApplyConfiguration(new ProcessedItemConfiguration());
            modelBuilder.ApplyConfiguration(new FolderConfiguration());
            base.OnModelCreating(modelBuilder);
        }
    }
}
