/*
 * Opens the SQLite file holding the File and User tables; the base repository builds it when
 * ResourceDBType is File.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.ScannerDataProvider.Model.Resource;

namespace PrinoVex.Web.ScannerDataProvider
{
    public class ScannerFileDbContext : BaseDbContext
    {
        private readonly string DatabaseFilePath;
        /// <summary>
        /// DatabaseFilePath must be set before EnsureCreated, since that call configures the
        /// context and OnConfiguring reads the path. EnsureCreated creates the file and schema only
        /// when the database is missing and leaves an existing one as it is. Queries return
        /// entities this context does not track.
        /// </summary>
        public ScannerFileDbContext(string DatabaseFilePath)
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
            modelBuilder.ApplyConfiguration(new FileConfiguration());
            modelBuilder.ApplyConfiguration(new UserConfiguration());
            base.OnModelCreating(modelBuilder);
        }
    }
}
