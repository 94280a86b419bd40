/*
 * Opens a per-user SQLite database holding file, folder and user records, and creates the folder,
 * the database file and its tables on first use. The constructor resolves the file path from the
 * domain and email before anything else, because OnConfiguring reads that path when Entity
 * Framework first builds the connection. Queries run without change tracking. When the user table
 * is empty, the constructor adds one User row for the email and exposes the first row as
 * CurrentUser.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.Common;
using PrinoVex.Web.MBOX.DataProvider.Model;
using System.Linq;
using System.Runtime.CompilerServices;
using static PrinoVex.Web.Common.Helper;

namespace PrinoVex.Web.MBOX.DataProvider
{
    public class MBOXDbContext: DbContext
    {
        #region Variables
        private readonly string DataBaseFileName;
        public readonly User CurrentUser;
        #endregion

        #region Constructor
        public MBOXDbContext(
            string DomainName,
            string UserEmail)
        {
            DataBaseFileName = GetUserDatabasePath(DomainName, UserEmail);
            // Touching Database triggers OnConfiguring, which reads DataBaseFileName, so the path
            // assignment above must come first; EnsureCreated then makes the file and tables only
            // if they are missing.
            Database.EnsureCreated();
            ChangeTracker.AutoDetectChangesEnabled = false;
            // Reads return detached entities, so a change to one reaches the file only through an
            // explicit Add, Remove or Update on a context.
            ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;

            // Create New User
            if (User.Count() == 0)
            {
                User.Add(new User()
                {
                    SourceEmailID = UserEmail
                });
                SaveChanges();
            }
            // Seeding happens only on an empty table, so if a row already exists for another
            // email, that row is still the one returned here.
            this.CurrentUser = User.FirstOrDefault();
        }
        #endregion

        #region Override Methods
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite($"Filename={DataBaseFileName}");
            base.OnConfiguring(optionsBuilder);
        }

        #endregion

        #region Tables
        /// <summary>
        /// The repositories reach these tables through Set&lt;T&gt;(), so these properties are what
        /// put the three entity types into the model.
        /// </summary>
        private DbSet<FilesystemFile> File { get; set; }
        private DbSet<FilesystemFolder> Folder { get; set; }
        private DbSet<User> User { get; set; }
        #endregion

        #region Static Methods

        /// <summary>
        /// Return User Database File Path
        /// </summary>
        /// <param name="DomainName"></param>
        /// <param name="UserEmail"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static string GetUserDatabasePath(
            string DomainName,
            string UserEmail)
        {
            string Path = Common.Helper.GetAppDataDomainUserPath(DomainName, UserEmail);
            if (!System.IO.Directory.Exists(Path))
                System.IO.Directory.CreateDirectory(Path);
            // Yields "<userpath>/<email>_MBOX.db"; the folder is created first so SQLite can
            // create the file.
            Path = Path + System.IO.Path.DirectorySeparatorChar + UserEmail + "_MBOX.db";
            return Path;
        }
        #endregion
    }
}
