/*
 * Entity Framework Core context over a per-case SQLite database. The constructor takes a
 * CaseDataProviderContext, derives a display name and the database file path from its address, and
 * creates the schema when the database does not yet exist. OnConfiguring points SQLite at that
 * path. OnModelCreating applies the entity configurations and then seeds the model. Callers read
 * and write through the public DbSet properties.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using PrinoVex.Forensic.DataProvider.Model.Case.Relationships;
using Microsoft.EntityFrameworkCore.Storage;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    public class CaseDataProvider : BaseDbContext
    {
        /// <summary>
        /// Set in the constructor and read by OnConfiguring, so it must hold the path before the
        /// context is first configured.
        /// </summary>
        readonly string DataBaseFileName;
        public readonly CaseDataProviderContext Context;
        public CaseDataProvider(CaseDataProviderContext UserDataProviderContext)
        {
            Context = UserDataProviderContext;
            Name = Context.DataBaseAddress + " DB";
            DataBaseFileName = DataProviderHelper.GetCaseDatabasePath(Context.DataBaseAddress);
            // Touching Database makes the context configure itself and call OnConfiguring, so this
            // check can only run after DataBaseFileName is assigned above. EnsureCreated runs only
            // when the relational creator reports that no database exists. A non-relational
            // provider fails the type test and skips creation entirely.
            if (Database.GetService<IDatabaseCreator>() is RelationalDatabaseCreator databaseCreator && !databaseCreator.Exists())
            {
                Database.EnsureCreated();
            }
        }
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Builds the connection string from the path that the constructor derived.
            optionsBuilder.UseSqlite("Filename=" + DataBaseFileName);
            base.OnConfiguring(optionsBuilder);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new EvidenceConfiguration());
            modelBuilder.ApplyConfiguration(new DataExportJobConfiguration());
            modelBuilder.ApplyConfiguration(new RoleConfiguration());
            modelBuilder.ApplyConfiguration(new UserRoleConfiguration());
            modelBuilder.ApplyConfiguration(new SearchInstanceConfiguration());
            modelBuilder.ApplyConfiguration(new DashboardConfiguration());
            modelBuilder.ApplyConfiguration(new DashboardGadgetConfiguration());
            modelBuilder.ApplyConfiguration(new StandardFilterConfiguration());
            modelBuilder.ApplyConfiguration(new CaseSettingsConfiguration());
            modelBuilder.ApplyConfiguration(new DataLoadTaskConfiguration());
            // Seed runs after every configuration above is applied, and only then does the base
            // class add its own model setup.
            modelBuilder.Seed();
            base.OnModelCreating(modelBuilder);
        }
        /// <summary>
        /// Private sets are reachable only inside this class. The public ones (jobs, roles, search
        /// instances) are what callers can query directly.
        /// </summary>
        private DbSet<Evidence> EvidenceEntity { get; set; }
        private DbSet<Custodian> CustodianeEntity { get; set; }
        private DbSet<AuditLog> ActionMonitorEntity { get; set; }
        private DbSet<Case> CaseEntity { get; set; }
        private DbSet<User> UserEntity { get; set; }
        private DbSet<Device> DeviceEntity { get; set; }
        public DbSet<DataLoadJob> DataLoadJobsEntity { get; set; }
        public DbSet<DataExportJob> DataExportJobsEntity { get; set; }
        public DbSet<Role> RolesEntity { get; set; }
        private DbSet<UserRole> UserRolesEntity { get; set; }
        public DbSet<SearchInstance> SearchInstanceEntity { get; set; }
        private DbSet<Gadget> GadgetsEntity { get; set; }
        private DbSet<Dashboard> DashboardsEntity { get; set; }
        private DbSet<Keyword> KeywordsEntity { get; set; }
        private DbSet<Tag> TagsEntity { get; set; }
        private DbSet<StandardFilter> StandardFilterEntity { get; set; }
        private DbSet<UnprocessedItemsLog> UnprocessedItemsLogsEntity { get; set; }
        private DbSet<Domains> DomainsEntity { get; set; }
        private DbSet<DataLoadTask> DataLoadTasksEntity { get; set; }
    }
}
