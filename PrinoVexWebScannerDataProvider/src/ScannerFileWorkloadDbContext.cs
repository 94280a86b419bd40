/*
 * Opens a SQLite file that maps workload folders, workload files, files and users together; the
 * base repository builds it when ResourceDBType is FileWorkLoad.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.ScannerDataProvider.Model.Resource;

namespace PrinoVex.Web.ScannerDataProvider
{
    public class ScannerFileWorkloadDbContext: BaseDbContext
    {
        private readonly string DatabaseFilePath;
        /// <summary>
        /// The path is assigned before EnsureCreated because creating the schema triggers
        /// OnConfiguring, which reads it. An existing database is not changed to match the model,
        /// and with NoTracking the entities read here are not tracked by this context.
        /// </summary>
        public ScannerFileWorkloadDbContext(string DatabaseFilePath)
        {
            this.DatabaseFilePath = DatabaseFilePath;
            Database.EnsureCreated();
            ChangeTracker.AutoDetectChangesEnabled = true;
            ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;
        }
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite($"Filename={DatabaseFilePath}");
            base.OnConfiguring(optionsBuilder);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new WorkloadFolderConfiguration());
            modelBuilder.ApplyConfiguration(new WorkLoadFileConfiguration());
            modelBuilder.ApplyConfiguration(new FileConfiguration());
            modelBuilder.ApplyConfiguration(new UserConfiguration());
            base.OnModelCreating(modelBuilder);
        }
    }
}
