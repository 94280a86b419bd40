/*
 * Entity Framework Core context for the master SQLite database, whose file path comes from
 * DataProviderHelper. Constructing it creates the database and schema when the database does not
 * exist yet. Model building applies the configurations for projects, cases, roles, users, their
 * join tables, audit links and plugins, then seeds. The DbSet properties are private, so callers
 * cannot reach entity sets through them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using PrinoVex.Forensic.DataProvider.Model.Master.Relationships;

namespace PrinoVex.Forensic.DataProvider.Model.Master
{
    public class MasterDataProvider : BaseDbContext
    {
        #region Public Constructors

        public MasterDataProvider() : base()
        {
            Name = "Master DB";
            // Touching Database first runs OnConfiguring, so the SQLite path is resolved here.
            // Exists only checks for the database and creates nothing.
            bool exists = ((Database.GetService<IDatabaseCreator>()) as RelationalDatabaseCreator).Exists();
            if (!exists)
            {
                // EnsureCreated builds the schema from the model set up in OnModelCreating. It is
                // skipped when the database already exists.
                Database.EnsureCreated();
            }
        }

        #endregion Public Constructors

        #region Protected Methods

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.EnableSensitiveDataLogging(true);

            optionsBuilder.UseSqlite("Filename=" + DataProviderHelper.GetMasterDatabasePath());
            base.OnConfiguring(optionsBuilder);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new ProjectConfiguration());
            modelBuilder.ApplyConfiguration(new CaseConfiguration());
            modelBuilder.ApplyConfiguration(new RoleConfiguration());
            modelBuilder.ApplyConfiguration(new UserConfiguration());
            modelBuilder.ApplyConfiguration(new UserCaseConfiguration());
            modelBuilder.ApplyConfiguration(new UserDeviceConfiguration());
            modelBuilder.ApplyConfiguration(new UserRoleConfiguration());
            modelBuilder.ApplyConfiguration(new AuditLogDeviceConfiguration());
            modelBuilder.ApplyConfiguration(new AuditLogUserConfiguration());
            modelBuilder.ApplyConfiguration(new DataLoadPluginConfiguration());
            modelBuilder.ApplyConfiguration(new DataExportPluginConfiguration());
            // Seeding runs after every configuration is applied, so it works against the finished
            // model.
            modelBuilder.Seed();
            base.OnModelCreating(modelBuilder);
        }

        #endregion Protected Methods

        #region Private Properties

        private DbSet<Case> CaseEntity { get; set; }

        private DbSet<User> UserEntity { get; set; }

        private DbSet<Device> DeviceEntity { get; set; }

        private DbSet<AuditLog> ActionMonitorEntity { get; set; }

        private DbSet<ActivityHistory> ActivityHistoryEntity { get; set; }

        #endregion Private Properties
    }
}
