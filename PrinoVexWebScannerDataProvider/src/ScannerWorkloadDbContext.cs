/*
 * Opens a SQLite file that maps only workload folders and workload files, so it has no File or
 * User tables; the base repository builds it when ResourceDBType is Workload.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.ScannerDataProvider.Model.Resource;

namespace PrinoVex.Web.ScannerDataProvider
{
    public class ScannerWorkloadDbContext:BaseDbContext
    {
        private readonly string DatabaseFilePath;
        /// <summary>
        /// As in the other contexts, the path is set before EnsureCreated, which configures the
        /// context through OnConfiguring and creates tables only for a new database.
        /// </summary>
        public ScannerWorkloadDbContext(string DatabaseFilePath)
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
            base.OnModelCreating(modelBuilder);
        }
    }
}
