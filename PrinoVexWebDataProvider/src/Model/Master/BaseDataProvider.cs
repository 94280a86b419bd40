/*
 * Defines Entity Framework Core contexts that each keep one kind of resource and its jobs in a
 * separate SQLite file, chosen from a domain name and a ResourceDBParam. The constructor stores
 * both values and then checks whether the file exists. Only when the file is missing does it
 * create the schema and call the virtual CreateDataBaseViews hook. The user provider overrides
 * that hook to build a summary view from JSON kept in Resource.Summary, using PrepareSummaryView.
 * The model is built layer by layer: each subclass applies its own configurations, then calls the
 * base class, which applies the generic resource and job configurations.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using log4net;
using System.Text;
using PrinoVex.Web.DataProvider.Model.Master.Views;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    public class BaseDataProvider : BaseDbContext
    {
        public string DomainName { get; private set; }
        /// <summary>
        /// Read by OnConfiguring to find the database file, so it must be set before the context
        /// first touches Database.
        /// </summary>
        public readonly ResourceDBParam ResourceDBParam;

        public BaseDataProvider(string DomainName, ResourceDBParam ResourceDBParam) : base()
        {
            // These assignments must come before the Exists check, because that first use of
            // Database runs OnConfiguring, which reads ResourceDBParam and DomainName.
            this.ResourceDBParam = ResourceDBParam;
            // For example, a ResourceName of "User" gives the name "User DB".
            this.Name = ResourceDBParam.ResourceName + " DB";
            this.DomainName = DomainName;
            // An existing file is opened as it is, so no tables or views are added to it here.
            if (!(Database.GetService<IDatabaseCreator>() as RelationalDatabaseCreator).Exists())
            {
                Database.EnsureCreated();
                // Runs after EnsureCreated, so the tables the views read from already exist.
                CreateDataBaseViews();
            }
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // With this on, EF Core puts entity and parameter values in its logs and exception
            // messages.
            optionsBuilder.EnableSensitiveDataLogging(true);
            optionsBuilder.UseSqlite("Filename=" + DataProviderHelper.GetResourceDatabasePath(ResourceDBParam, DomainName));
            base.OnConfiguring(optionsBuilder);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// Empty in the base class and called only from the constructor on a new database. Because
        /// of that, an override runs before the derived constructor body does.
        /// </summary>
        public virtual void CreateDataBaseViews()
        {
            
        }

        /// <summary>
        /// Builds a CREATE VIEW statement that gives one row per user and four summed columns per
        /// workload type. For [Email, Document] it selects Email.SourceEmailID as UserEmailID plus
        /// EmailReadCount through DocumentProcessedSize, from the two per-type subqueries aliased
        /// Email and Document. These are joined where Email.SourceEmailID = Document.SourceEmailID
        /// and grouped by UserEmailID. The array must be non-empty, because element 0 is read
        /// first.
        /// </summary>
        protected string PrepareSummaryView(WorkLoadType[] WorkLoadTypes, string ViewName)
        {
            StringBuilder strBuilderFrom = new StringBuilder(1024);
            StringBuilder strBuilderSelect = new StringBuilder(1024);
            strBuilderSelect.Append($" {WorkLoadTypes[0]}.SourceEmailID UserEmailID");
            foreach (var WorkLoadType in WorkLoadTypes)
            {
                strBuilderSelect.Append(", ");
                // Column names are formed by adding ReadCount, ProcessedCount, FailedCount or
                // ProcessedSize to the type name, and they must match what
                // PrepareWorkLoadSummaryQuery outputs.
                strBuilderSelect.Append(" IFNULL(sum(" + WorkLoadType.ToString() + "ReadCount),0) " + WorkLoadType.ToString() + "ReadCount, IFNULL(sum(" + WorkLoadType.ToString() + "ProcessedCount),0) " + WorkLoadType.ToString() + "ProcessedCount, IFNULL(sum(" + WorkLoadType.ToString() + "FailedCount),0) " + WorkLoadType.ToString() + "FailedCount, IFNULL(sum(" + WorkLoadType.ToString() + "ProcessedSize),0) " + WorkLoadType.ToString() + "ProcessedSize ");
            }
            strBuilderFrom.AppendLine("SELECT " + strBuilderSelect.ToString() + " From ( ");
            for (int i = 0; i < WorkLoadTypes.Length; i++)
            {
                // The alias is the type name, which is what the select list and the where
                // conditions refer to.
                strBuilderFrom.AppendLine("( " + PrepareWorkLoadSummaryQuery(WorkLoadTypes[i]) + " ) as " + WorkLoadTypes[i].ToString());
                if (i < WorkLoadTypes.Length - 1)
                {
                    strBuilderFrom.AppendLine(" , ");
                }
            }
            strBuilderFrom.AppendLine(") where ");
            // Chains neighbouring aliases, so n types give n-1 equalities joined by "and". This
            // turns the comma cross join into a match on the same email across every type.
            for (int i = 0; i < WorkLoadTypes.Length - 1; i++)
            {
                strBuilderFrom.AppendLine($" {WorkLoadTypes[i]}.SourceEmailID = {WorkLoadTypes[i + 1]}.SourceEmailID ");
                if (i < WorkLoadTypes.Length - 2)
                {
                    strBuilderFrom.AppendLine(" and ");
                }
            }
            strBuilderFrom.AppendLine(" GROUP BY UserEmailID");
            return "CREATE VIEW " + ViewName + " As " + strBuilderFrom.ToString();
        }

        /// <summary>
        /// Builds one type's totals per SourceEmailID. json_tree expands each Resource.Summary into
        /// one row per JSON node, and each branch keeps the node whose fullkey is, for example,
        /// '$.Email.ReadCount', taking its atom value. Each branch fills one column and leaves the
        /// rest null. The outer sum per SourceEmailID then merges them into one row, and IFNULL
        /// turns missing keys into 0. ProcessedSize is read from the TotalItemsProcessedSize key.
        /// </summary>
        private string PrepareWorkLoadSummaryQuery(WorkLoadType workLoadType)
        {
            return "SELECT SourceEmailID, IFNULL(sum(" + workLoadType.ToString() + "ReadCount),0) " + workLoadType.ToString() + "ReadCount, IFNULL(sum(" + workLoadType.ToString() + "ProcessedCount),0) " + workLoadType.ToString() + "ProcessedCount, IFNULL(sum(" + workLoadType.ToString() + "FailedCount),0) " + workLoadType.ToString() + "FailedCount, IFNULL(sum(" + workLoadType.ToString() + "ProcessedSize),0) " + workLoadType.ToString() + "ProcessedSize FROM (\r\n" +
                   "                     SELECT SourceEmailID, atom " + workLoadType.ToString() + "ReadCount , null as " + workLoadType.ToString() + "ProcessedCount, null as " + workLoadType.ToString() + "FailedCount, null " + workLoadType.ToString() + "ProcessedSize from Resource, json_tree(Resource.Summary) where fullkey ='$." + workLoadType.ToString() + ".ReadCount'\r\n" +
                   "                     UNION ALL \r\n" +
                   "                     SELECT SourceEmailID, null " + workLoadType.ToString() + "ReadCount , atom as " + workLoadType.ToString() + "ProcessedCount, null as " + workLoadType.ToString() + "FailedCount, null " + workLoadType.ToString() + "ProcessedSize from Resource, json_tree(Resource.Summary) where fullkey ='$." + workLoadType.ToString() + ".ProcessedCount'\r\n" +
                   "                     UNION ALL\r\n" +
                   "                     SELECT SourceEmailID, null " + workLoadType.ToString() + "ReadCount , null as " + workLoadType.ToString() + "ProcessedCount, atom as " + workLoadType.ToString() + "FailedCount, null " + workLoadType.ToString() + "ProcessedSize from Resource, json_tree(Resource.Summary) where fullkey ='$." + workLoadType.ToString() + ".FailedCount'\r\n" +
                   "                     UNION ALL\r\n" +
                   "                     SELECT SourceEmailID, null " + workLoadType.ToString() + "ReadCount , null as " + workLoadType.ToString() + "ProcessedCount, null as " + workLoadType.ToString() + "FailedCount, atom " + workLoadType.ToString() + "ProcessedSize from Resource, json_tree(Resource.Summary) where fullkey ='$." + workLoadType.ToString() + ".TotalItemsProcessedSize'\r\n" +
                   "                    ) GROUP BY SourceEmailID";
        }
        /// <summary>
        /// Creates the EF migrations history table and records migrations V1 and V2 as applied, so
        /// EF Core treats this schema as already migrated.
        /// </summary>
        private void UpdateMigrationHistoryToUptoDate()
        {
            Database.ExecuteSqlRaw(@"CREATE TABLE ""__EFMigrationsHistory"" ( ""MigrationId"" TEXT NOT NULL CONSTRAINT ""PK___EFMigrationsHistory"" PRIMARY KEY, ""ProductVersion"" TEXT NOT NULL);");
            Database.ExecuteSqlRaw(@"INSERT INTO ""__EFMigrationsHistory"" VALUES (""20210101141413_V1"",""2.2.6-servicing-10079"");");
            Database.ExecuteSqlRaw(@"INSERT INTO ""__EFMigrationsHistory"" VALUES (""20210101143829_V2"",""2.2.6-servicing-10079"");");
        }

    }
    /// <summary>
    /// ResourceName gives the context its Name, and the whole object is passed to
    /// DataProviderHelper to locate the file.
    /// </summary>
    public class ResourceDBParam
    {
        public bool IsNestedResource { get; set; }
        public string SourceResourceID { get; set; }
        public string DestinationResourceID { get; set; }
        public string ResourceName { get; set; }
        public string DBRelativePath { get; set; }
    }

    /// <summary>
    /// Maps TResource and TResourceJob through the generic configurations. Its two DbSets are
    /// private, so the entities are registered in the model but not exposed as properties.
    /// </summary>
    public class GenericResourceDataProvider<TResource, TResourceJob> : BaseDataProvider
        where TResource : Resource
        where TResourceJob : ResourceJob
    {
        public GenericResourceDataProvider(string DomainName, ResourceDBParam ResourceDBParam)
            : base(DomainName, ResourceDBParam)
        {
        }
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new ResourceConfiguration<TResource>());
            modelBuilder.ApplyConfiguration(new ResourceJobConfiguration<TResourceJob>());
            base.OnModelCreating(modelBuilder);
        }
        public override void CreateDataBaseViews()
        {
            base.CreateDataBaseViews();
        }

        private DbSet<TResource> ResourceEntity { get; set; }
        private DbSet<TResourceJob> ResourceJobEntity { get; set; }
    }
    /// <summary>
    /// Applies the group-specific configurations first, then the generic resource and job
    /// configurations through base.OnModelCreating.
    /// </summary>
    public class GroupDataProvider : GenericResourceDataProvider<Group, GroupJob>
    {
        public GroupDataProvider(string DomainName, ResourceDBParam ResourceDBParam) : base(DomainName, ResourceDBParam)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new GroupConfiguration());
            modelBuilder.ApplyConfiguration(new GroupJobConfiguration());
            base.OnModelCreating(modelBuilder);
        }
    }
    public class SiteDataProvider : GenericResourceDataProvider<Site, SiteJob>
    {
        public SiteDataProvider(string DomainName, ResourceDBParam ResourceDBParam) : base(DomainName, ResourceDBParam)
        {
        }
    }
    public class TeamDataProvider : GenericResourceDataProvider<Team, TeamJob>
    {
        public TeamDataProvider(string DomainName, ResourceDBParam ResourceDBParam) : base(DomainName, ResourceDBParam)
        {
        }
    }
    public class UserDataProvider : GenericResourceDataProvider<User, UserJob>
    {
        public UserDataProvider(string DomainName, ResourceDBParam ResourceDBParam) : base(DomainName, ResourceDBParam)
        {
        }
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Keyless, so rows from this view can be queried but not tracked or saved.
            modelBuilder.Entity<UserWorkLoadSummaryDetails>().HasNoKey().ToView("_UserWorkLoadSummaryDetailsView");
            modelBuilder.ApplyConfiguration(new UserConfiguration());
            modelBuilder.ApplyConfiguration(new UserJobConfiguration());
            base.OnModelCreating(modelBuilder);
        }
        /// <summary>
        /// Builds the view over six workload types. Any exception is swallowed, so construction
        /// still succeeds when the view cannot be created.
        /// </summary>
        public override void CreateDataBaseViews()
        {
            try
            {
                Database.ExecuteSqlRaw(PrepareSummaryView(new WorkLoadType[] { WorkLoadType.Email, WorkLoadType.Document, WorkLoadType.Calendar, WorkLoadType.Contact, WorkLoadType.Category, WorkLoadType.Task }, "UserWorkLoadSummaryDetails"));
            }
            catch { }
        }
        public DbSet<UserWorkLoadSummaryDetails> UserWorkLoadSummaryDetailsView { get; set; }
    }
}
