/*
 * Provides an EF Core context over one SQLite file per export job, holding that job's ExportItems
 * rows. The constructor works out the file path from the case and job IDs and creates the database
 * if the file does not yet exist. OnConfiguring then points every connection at that file.
 */
using PrinoVex.Forensic.DataProvider.Model.Case;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    public class ExportTrackerDataProvider : BaseDbContext
    {
        #region Member
        /// <summary>
        /// This DbSet property is what puts ExportItems into this context's model.
        /// </summary>
        DbSet<ExportItems> ExportItemsEntity { get; set; }
        private readonly string DataBaseFileName;
        #endregion
        public readonly ExportTrackerProviderContext Context;

        public ExportTrackerDataProvider(ExportTrackerProviderContext ExportTrackerContext)
        {
            Context = ExportTrackerContext;
            // For example, job 42 gives the name "42 DB".
            this.Name = $"{Context.JobID} DB";
            #region Configuring Database parameters
            // This must be set before Database is first touched, since that access runs
            // OnConfiguring, which reads DataBaseFileName.
            DataBaseFileName = DataProviderHelper.GetExportTrackerDatabasePath(
                Context.JobID.ToString(), Context.CaseID.ToString());

            var databaseCreator =
                Database.GetService<IDatabaseCreator>() as RelationalDatabaseCreator;
            // EnsureCreated builds the schema only when the database is absent, so existing job
            // data is kept.
            if (!databaseCreator.Exists())
            {
                Database.EnsureCreated();
            }
            #endregion
        }


        protected override void OnConfiguring(
            DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite($"Filename={DataBaseFileName}");
            base.OnConfiguring(optionsBuilder);
        }
    }

    public class ExportTrackerProviderContext
    {
        #region Member
        /// <summary>
        /// Private setters make the IDs fixed once constructed.
        /// </summary>
        public long CaseID { get; private set; }
        public long JobID { get; private set; }
        #endregion
        public ExportTrackerProviderContext(long CaseID, long JobID)
        {
            this.CaseID = CaseID;
            this.JobID = JobID;
        }
    }
    
}
