/*
 * Opens a per-user SQLite database for a domain and email, creating its folder and schema on first
 * use and seeding one user row with that email. The constructor sets the file path before anything
 * touches Database, because OnConfiguring reads that path when the context is first configured.
 * Change tracking is then switched off, so queries return detached entities.
 */
using System.IO;
using System.Linq;
using PrinoVex.Web.Common;
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.PST.DataProvider.Model;

namespace PrinoVex.Web.PST.DataProvider
{
    public class PSTDbContext : DbContext
    {
        private readonly string DataBaseFileName;
        public readonly User CurrentUser;
        private DbSet<FilesystemFile> File { get; set; }
        private DbSet<FilesystemFolder> Folder { get; set; }
        private DbSet<User> User { get; set; }

        public PSTDbContext(string DomainName, string UserEmail)
        {
            DataBaseFileName = GetUserDatabasePath(DomainName, UserEmail);
            Database.EnsureCreated();


            // Add still marks new rows as added with automatic detection off, so the seeding
            // SaveChanges below writes them.
            ChangeTracker.AutoDetectChangesEnabled = false;
            ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;

            if (User.Count() == 0)
            {
                User.Add(new User() { SourceEmailID = UserEmail });
                SaveChanges();
            }
            CurrentUser = User.FirstOrDefault();
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {

            optionsBuilder.UseSqlite(@"Filename=" + DataBaseFileName);

            base.OnConfiguring(optionsBuilder);
        }

        private static string GetUserDatabasePath(string DomainName, string UserEmail)
        {
            string UserDBDirectoryPath = Helper.GetAppDataDomainUserPath(DomainName, UserEmail);

            if (!Directory.Exists(UserDBDirectoryPath))
                Directory.CreateDirectory(UserDBDirectoryPath);
            return Path.Combine(UserDBDirectoryPath, UserEmail + "_PST.db");
        }
    }
}
