/*
 * Opens a SQLite file holding only the user mapping from the Master model namespace; the base
 * repository's ResourceDBType switch has no case that builds this context.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.ScannerDataProvider.Model.Master;

namespace PrinoVex.Web.ScannerDataProvider
{
    public class ScannerMasterDbContext : BaseDbContext
    {
        private readonly string DatabaseFilePath;
        /// <summary>
        /// The path is assigned first because EnsureCreated configures the context through
        /// OnConfiguring and needs it; an existing file keeps its schema unchanged.
        /// </summary>
        public ScannerMasterDbContext(string DatabaseFilePath)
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
            modelBuilder.ApplyConfiguration(new UserConfiguration());
            base.OnModelCreating(modelBuilder);
        }
    }
}
