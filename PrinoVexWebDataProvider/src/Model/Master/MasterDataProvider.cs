/*
 * Holds the EF Core context for one domain's SQLite master database, plus the Notification entity
 * stored in it. The constructor records the domain and checks whether the database exists. If it
 * does not, the constructor creates the schema from the entity configurations applied in
 * OnModelCreating and then calls CreateDataBaseViews. OnConfiguring builds the connection from
 * DomainName, so the domain decides which database file every query uses. Notification keeps its
 * Error object in a single text column as JSON.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrinoVex.Web.Common;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    public class MasterDataProvider : BaseDbContext
    {
        public string DomainName { get; private set; }
        public MasterDataProvider(string DomainName)
        {
            this.Name = "Master DB";
            this.DomainName = DomainName;
            // DomainName must be assigned before this line, because touching Database triggers
            // OnConfiguring, which reads DomainName to find the file path; schema creation runs
            // only for a database that does not exist yet.
            if (!(((IInfrastructure<IServiceProvider>)this.Database).GetService<IDatabaseCreator>() as RelationalDatabaseCreator).Exists())
            {
                this.Database.EnsureCreated();
                CreateDataBaseViews();
            }
        }
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Lets EF Core include parameter values in its logs and exception messages.
            optionsBuilder.EnableSensitiveDataLogging(true);
            optionsBuilder.UseSqlite("Filename=" + DataProviderHelper.GetMasterDatabasePath(DomainName));
            base.OnConfiguring(optionsBuilder);
        }
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new ProjectConfiguration());
            modelBuilder.ApplyConfiguration(new ProjectAuthConfigConfiguration());
            modelBuilder.ApplyConfiguration(new StandardJobConfiguration());
            modelBuilder.ApplyConfiguration(new NotificationConfiguration());
            modelBuilder.ApplyConfiguration(new ScheduleConfiguration());
            modelBuilder.ApplyConfiguration(new ScheduledRunsConfiguration());
            modelBuilder.ApplyConfiguration(new ProjectJobConfiguration());
            base.OnModelCreating(modelBuilder);
        }
        void CreateDataBaseViews()
        {
        }
        /// <summary>
        /// Creates the EF migrations history table and records two migrations as already applied,
        /// so a later migration run would skip them; the plain CREATE TABLE fails in SQLite if the
        /// table already exists.
        /// </summary>
        void UpdateMigrationHistoryToUptoDate()
        {
            this.Database.ExecuteSqlRaw("CREATE TABLE \"__EFMigrationsHistory\" ( \"MigrationId\" TEXT NOT NULL CONSTRAINT \"PK___EFMigrationsHistory\" PRIMARY KEY, \"ProductVersion\" TEXT NOT NULL);");
            this.Database.ExecuteSqlRaw("INSERT INTO \"__EFMigrationsHistory\" VALUES (\"20210101141413_V1\",\"2.2.6-servicing-10079\");");
            this.Database.ExecuteSqlRaw("INSERT INTO \"__EFMigrationsHistory\" VALUES (\"20210101143829_V2\",\"2.2.6-servicing-10079\");");
        }
        DbSet<Project> ProjectEntity { get; set; }
        DbSet<ProjectJob> ProjectJobEntity { get; set; }
        DbSet<ProjectAuthConfig> ProjectAuthConfigEntity { get; set; }
        DbSet<StandardJob> StandardJobEntity { get; set; }
        DbSet<Notification> NotificationsEntity { get; set; }
    }
    [Table("Notification")]
    public class Notification : BaseEntity
    {
        public string Recipient { get; set; }
        public NotificationTemplateId NotificationTemplateId { get; set; }
        public ExecutionStatus Status { get; set; }
        /// <summary>
        /// Not a column itself; it is persisted through m_Error below.
        /// </summary>
        [NotMapped]
        public Error Error { get; set; }
        [Column("ErrorJSON")]
        public string m_Error
        {
            get
            {
                return JsonConvert.SerializeObject(Error);
            }
            set
            {
                // The getter serializes the whole Error object, but this setter rebuilds it field
                // by field. It parses ErrorCode by enum name and passes it to the Error
                // constructor, then copies the exception JSON, HTTP code and message. Any failure,
                // such as a missing key or an unknown code, is swallowed and keeps the previous
                // Error.
                try
                {
                    if (value != "null" && !string.IsNullOrEmpty(value))
                    {
                        var jsonDe = JsonConvert.DeserializeObject<JObject>(value);
                        var er = typeof(Error);
                        var errorCode = (ErrorCode)Enum.Parse(typeof(ErrorCode), (string)jsonDe["ErrorCode"]);
                        var error = (Error)Activator.CreateInstance(er, errorCode);
                        error.ErrorExceptionJson = jsonDe["ErrorException"].ToString();
                        error.HTTPErrorCode = (int)jsonDe["HTTPErrorCode"].ToObject(typeof(int));
                        error.ErrorMessage = (jsonDe["ErrorMessage"]).ToString();
                        Error = error;
                    }
                }
                catch { }
            }
        }
    }
}
