/*
 * Opens, and on first use builds, one SQLite database per resource and workload. The constructor
 * derives the file name from the context and workload type, and the first access to Database makes
 * Entity Framework call OnConfiguring, which points the connection at that file. If the file does
 * not exist yet, EnsureCreated builds tables from the model assembled in OnModelCreating,
 * including mappings a subclass adds. CreateDataBaseViews then issues raw CREATE VIEW statements
 * built by the private Prepare methods over the ProcessedItem and FolderItem tables.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using PrinoVex.Web.DataProvider.Model.Resource.Views;

namespace PrinoVex.Web.DataProvider.Model.Resource.WorkloadDataProvider
{
    public class WorkLoadBaseDataProvider : BaseDbContext
    {
        public readonly ResourceWorkLoadDataProviderContext Context;
        public readonly WorkLoadType ProviderWorkLoadType;
        public string DataBaseFileName { get; protected set; }
        public string DataBaseFileNameSuffix { get; protected set; }
        protected DbSet<Folder> FolderEntity { get; set; }
        protected DbSet<ProcessedItem> ProcessedItemEntity { get; set; }
        /// <summary>
        /// Listing WorkLoadJob here puts it in the model, so EnsureCreated gives it a table.
        /// </summary>
        protected DbSet<WorkLoadJob> WorkLoadJobEntity { get; set; }
      
        public DbSet<ResourceWorkLoadDetails> WorkLoadDetailsView { get; set; }

        /// <summary>
        /// Assignment order matters: DataBaseFileName must be set before Database is touched,
        /// because that first access builds the configuration through OnConfiguring, which reads
        /// it.
        /// </summary>
        public WorkLoadBaseDataProvider(ResourceWorkLoadDataProviderContext Context, WorkLoadType WorkLoadType)
        {
            this.Context = Context;
            ProviderWorkLoadType = WorkLoadType;
            DataBaseFileNameSuffix = WorkLoadType.ToString();
            // With ResourceID R1 and the Email workload this gives R1 Email DB; the shorter form
            // is used only when the suffix string is empty.
            Name = string.IsNullOrEmpty(DataBaseFileNameSuffix) ? Context.ResourceID + " DB" : Context.ResourceID + " " + DataBaseFileNameSuffix + " DB"; 
            DataBaseFileName = DataProviderHelper.GetResourceWorkLoadDatabasePath(Context.DBRelativePath, Context.DomainName, Context.ResourceID, DataBaseFileNameSuffix);

            RelationalDatabaseCreator databaseCreator = (Database.GetService<IDatabaseCreator>() as RelationalDatabaseCreator);

            // Tables and views are built only when the file is absent, so an existing file is
            // opened as it is, with no schema or view changes.
            if (!databaseCreator.Exists())
            {
                Database.EnsureCreated();
                CreateDataBaseViews();
            }
        }

        /// <summary>
        /// Turns on logging of parameter values, and the connection string names the per-resource
        /// file computed in the constructor.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.EnableSensitiveDataLogging();
            optionsBuilder.UseSqlite("Filename=" + DataBaseFileName);
            base.OnConfiguring(optionsBuilder);
        }
        /// <summary>
        /// EmailDataProvider applies its Thread configuration and then calls this, so its model
        /// holds the shared item and folder mappings as well as its own.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new ProcessedItemConfiguration());
            modelBuilder.ApplyConfiguration(new FolderConfiguration());
            // The views' rows have no key and no table of their own: they are read by SQL only.
            modelBuilder.Entity<ResourceWorkLoadDetails>().HasNoKey().ToView(null);

            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// Runs only after EnsureCreated, since every view selects from tables that must already
        /// exist. For the Email workload it creates Email_All, Email_Failed, Email_Folder,
        /// Email_Folder_Failed and SummaryView.
        /// </summary>
        protected void CreateDataBaseViews()
        {
            // Calendar items are listed without folder paths; every other workload type joins the
            // folder table for them.
            bool IsFolderPathRequired = true;
            if(ProviderWorkLoadType == WorkLoadType.Calendar)
            {
                IsFolderPathRequired = false;
            }
            // The flag affects only the item views; the folder views and the summary are the same
            // for every workload.
            Database.ExecuteSqlRaw(PrepareAllItemsView(IsFolderPathRequired));
            Database.ExecuteSqlRaw(PrepareAllFailedItemsView(IsFolderPathRequired));
            Database.ExecuteSqlRaw(PrepareAllFolderItemsView());
            Database.ExecuteSqlRaw(PrepareAllFailedFolderItemsView());
            Database.ExecuteSqlRaw("CREATE VIEW  SummaryView AS " + PrepareWorkLoadSummaryQuery());
        }
        /// <summary>
        /// Both forms GROUP BY Item.SourceID, which in SQLite keeps one row per source item even if
        /// a LEFT JOIN matches several folder rows; the other columns then come from one of those
        /// rows.
        /// </summary>
        private string PrepareAllItemsView(bool FolderPathRequired = true)
        {

            if(FolderPathRequired)
                return "CREATE VIEW " + ProviderWorkLoadType.ToString() + "_All AS " + PrepareItemFolderJoinQuery(FolderPathRequired) + " GROUP BY Item.SourceID ORDER By SourceFolder.SourcePath, Item.sourceName";

            // Without the join the SourceFolder alias does not exist, so this form orders by item
            // name alone.
            return "CREATE VIEW " + ProviderWorkLoadType.ToString() + "_All AS " + PrepareItemFolderJoinQuery(FolderPathRequired) + " GROUP BY Item.SourceID ORDER By Item.sourceName";
        }
        private string PrepareAllFailedItemsView(bool FolderPathRequired = true)
        {
            // Failed filter compares the stored integer value of ExecutionStatus.Error, so the
            // enum numbering must match the data already written.
            if (FolderPathRequired)
                return "CREATE VIEW " + ProviderWorkLoadType.ToString() + "_Failed AS " + PrepareItemFolderJoinQuery(FolderPathRequired) + " WHERE Item.Status = " + (Int32)ExecutionStatus.Error + " GROUP BY Item.SourceID ORDER By SourceFolder.SourcePath, Item.sourceName";
            // Same status filter as the folder form, but ordered by name only, because the
            // SourceFolder alias is absent here.
            return "CREATE VIEW " + ProviderWorkLoadType.ToString() + "_Failed AS " + PrepareItemFolderJoinQuery(FolderPathRequired) + " WHERE Item.Status = " + (Int32)ExecutionStatus.Error + " GROUP BY Item.SourceID ORDER By Item.sourceName";
        }
        /// <summary>
        /// Folder rows carry their own SourcePath and DestinationPath columns, so both folder views
        /// read FolderItem directly, with no join or grouping.
        /// </summary>
        private string PrepareAllFolderItemsView()
        {

            return "CREATE VIEW " + ProviderWorkLoadType.ToString() + "_Folder AS " + PrepareFolderQuery() + " ORDER By SourcePath, sourceName";
        }
        private string PrepareAllFailedFolderItemsView()
        {
            return "CREATE VIEW " + ProviderWorkLoadType.ToString() + "_Folder_Failed AS " + PrepareFolderQuery() + " WHERE Status = " + (Int32)ExecutionStatus.Error + "  ORDER By SourcePath, sourceName";
        }
        /// <summary>
        /// Builds the shared SELECT for the item views. The source path comes from the folder whose
        /// SourceID equals the item's SourceParentID, and the destination path from the folder
        /// whose DestinationID equals its DestinationParentID. That path falls back to the folder's
        /// SourcePath when its DestinationPath is null, and the item's DestinationName falls back
        /// to its SourceName.
        /// </summary>
        private string PrepareItemFolderJoinQuery(bool FolderPathRequired)
        {
            // Both fragments end in a comma because the next column follows directly. The NULL
            // form keeps the same column names and order as the joined form, so both kinds of item
            // view have one shape.
            string SourceFolderPath = FolderPathRequired ? "SourceFolder.SourcePath, IFNULL(DestinationFolder.DestinationPath, DestinationFolder.SourcePath) DestinationPath," : " NULL SourcePath, NULL DestinationPath, ";
            string FolderJoinQuery = FolderPathRequired ? "LEFT JOIN FolderItem SourceFolder ON Item.SourceParentID = SourceFolder.SourceID LEFT JOIN FolderItem DestinationFolder ON Item.DestinationParentID = DestinationFolder.DestinationID" : string.Empty;
            return @"SELECT 
                        Item.ID, 
                        Item.WorkLoadType,
                        Item.SourceID,
                        Item.SourceParentID,
                       
                        Item.DestinationID,
                        Item.DestinationParentID,
                        
                        Item.SourceName,
                        IFNULL(Item.DestinationName, Item.SourceName) DestinationName, " 
                        + SourceFolderPath +
                        @"Item.ItemDateTime,
                        Item.RunCount,
                        Item.Size,
                        Item.PercentCompleted,
                        Item.Status,
                        Item.CompletedOn,
                        Item.WorkLoadJobID,
                        Item.ResourceJobID,
                        Item.ContextData,
                        Item.IsMakedForExecution,
                        Item.Note,
                        Item.IsReadError,
                        Item.ErrorJSON
                    FROM ProcessedItem Item " + FolderJoinQuery;

        }

        /// <summary>
        /// The column list matches the item query name for name and in order, with the paths read
        /// from the folder row itself.
        /// </summary>
        private string PrepareFolderQuery()
        {
            return @"SELECT 
                        Item.ID, 
                        Item.WorkLoadType,
                        Item.SourceID,
                        Item.SourceParentID,
                       
                        Item.DestinationID,
                        Item.DestinationParentID,

                        Item.SourceName,
                        IFNULL(Item.DestinationName, Item.SourceName) DestinationName,

                        Item.SourcePath,
                        IFNULL(Item.DestinationPath, Item.SourcePath) DestinationPath,
                        
                        Item.ItemDateTime,
                        Item.RunCount,
                        Item.Size,
                        Item.PercentCompleted,
                        Item.Status,
                        Item.CompletedOn,
                        Item.WorkLoadJobID,
                        Item.ResourceJobID,
                        Item.ContextData,
                        Item.IsMakedForExecution,
                        Item.Note,
                        Item.IsReadError,
                        /* Item.SourceItemCount,
                       (select count(*) from ProcessedItem where SourceparentID = Item.SourceID and Status = 32) as SucessItemCount,
                        (select count(*) from ProcessedItem where SourceparentID = Item.SourceID and Status != 32) as FailedItemCount,*/
                        Item.ErrorJSON
                    FROM FolderItem Item";

        }
        /// <summary>
        /// Each UNION ALL branch fills one metric and leaves the other columns null; the outer SUM
        /// per WorkLoad merges the eight branch rows into one, and IFNULL turns an empty sum into
        /// 0. For example, items of size 10, 20 and 30 with status Completed, Error and Updated
        /// give TotalItems 3, TotalItemsSize 60, CompletedItems 2, CompletedItemsSize 40,
        /// FailedItems 1 and FailedItemsSizes 20.
        /// </summary>
        private string PrepareWorkLoadSummaryQuery()
        {
            // Each branch is an aggregate without GROUP BY, so it yields a row even on empty
            // tables. The view therefore returns one row of zeros, rather than no rows, when
            // nothing has been processed.
            return "SELECT  WorkLoad," +
                    " IFNULL(sum(TotalItems),0) TotalItems," +
                    " IFNULL(sum(TotalItemsSize),0) TotalItemsSize," +
                    " IFNULL(sum(CompletedItems),0) CompletedItems," +
                    " IFNULL(sum(CompletedItemsSize),0) CompletedItemsSize," +
                    " IFNULL(sum(FailedItems),0) FailedItems," +
                    " IFNULL(sum(FailedItemsSizes),0) FailedItemsSizes," +
                    " IFNULL(sum(TotalFolders),0) TotalFolders," +
                    " IFNULL(sum(FailedFolders),0) FailedFolders " +
                    " FROM (SELECT '" + ProviderWorkLoadType.ToString() + "' WorkLoad, count(*) as TotalItems, null TotalItemsSize, null CompletedItems, null CompletedItemsSize, null FailedItems, null FailedItemsSizes, null TotalFolders, null FailedFolders " +
                        " FROM ProcessedItem " +
                        " UNION ALL SELECT '"+ ProviderWorkLoadType.ToString() + "' WorkLoad, null as TotalItems, sum(Size) TotalItemsSize, null CompletedItems, null CompletedItemsSize, null FailedItems, null FailedItemsSizes, null TotalFolders, null FailedFolders" +
                        " FROM ProcessedItem " +
                        " UNION ALL SELECT '" + ProviderWorkLoadType.ToString() + "' WorkLoad, null TotalItems, null TotalItemsSize,  count(*) CompletedItems, null CompletedItemsSize, null as FailedItems, null FailedItemsSizes, null TotalFolders, null FailedFolders" +
                        " FROM ProcessedItem WHERE (Status = " + (Int32)ExecutionStatus.Completed + " or Status = " + (Int32)ExecutionStatus.Updated + ")" +
                        " UNION ALL SELECT '"+ ProviderWorkLoadType.ToString() + "' WorkLoad, null TotalItems, null TotalItemsSize, null CompletedItems, sum(Size) CompletedItemsSize, null as FailedItems, null FailedItemsSizes, null TotalFolders, null FailedFolders" +
                        " FROM ProcessedItem WHERE (Status = " + (Int32)ExecutionStatus.Completed + " or Status = " + (Int32)ExecutionStatus.Updated + ")" +
                        " UNION ALL SELECT '" + ProviderWorkLoadType.ToString() + "' WorkLoad, null TotalItems, null TotalItemsSize, null CompletedItems, null CompletedItemsSize, count(*) as FailedItems, null FailedItemsSizes, null TotalFolders, null FailedFolders" +
                        " FROM ProcessedItem " +
                        " WHERE Status = " + (Int32)ExecutionStatus.Error +
                        " UNION ALL SELECT '" + ProviderWorkLoadType.ToString() + "' WorkLoad, null TotalItems, null TotalItemsSize, null CompletedItems, null CompletedItemsSize, null as FailedItems, sum(Size) FailedItemsSizes, null TotalFolders, null FailedFolders" +
                        " FROM ProcessedItem WHERE Status = " + (Int32)ExecutionStatus.Error +
                        " UNION ALL SELECT '" + ProviderWorkLoadType.ToString() + "' WorkLoad, null TotalItems, null TotalItemsSize, null CompletedItems, null CompletedItemsSize, null as FailedItems, null FailedItemsSizes, count(*) TotalFolders, null FailedFolders" +
                        " FROM FolderItem " +
                        " UNION ALL SELECT '"+ ProviderWorkLoadType.ToString() + "' WorkLoad, null TotalItems, null TotalItemsSize, null CompletedItems, null CompletedItemsSize, null as FailedItems, null FailedItemsSizes, null TotalFolders, count(*) FailedFolders" +
                        " FROM FolderItem WHERE Status = " + (Int32)ExecutionStatus.Error + ") GROUP BY WorkLoad";

        }
    }
}
