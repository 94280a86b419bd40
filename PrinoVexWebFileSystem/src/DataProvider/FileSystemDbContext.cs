using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.FileSystem.DataProvider.Model;
using System.Linq;

namespace PrinoVex.Web.FileSystem.DataProvider
{
    /// <summary>
    /// One SQLite file per domain and user, holding the folders and files recorded for that user
    /// and a single User row.
    /// </summary>
    public class FileSystemDbContext : DbContext
    {
        private readonly string DataBaseFileName;
        public readonly User CurrentUser;

        public FileSystemDbContext(string DomainName, string UserEmail)
        {
            DataBaseFileName = GetUserDatabasePath(DomainName, UserEmail);
            // The schema is created on first use; entities are read untracked, so updates attach
            // them explicitly.
            Database.EnsureCreated();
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
            optionsBuilder.UseSqlite($"Filename={DataBaseFileName}");
            base.OnConfiguring(optionsBuilder);
        }

        private DbSet<FilesystemFile> File { get; set; }
        private DbSet<FilesystemFolder> Folder { get; set; }
        private DbSet<User> User { get; set; }

        /// <summary>
        /// "[user folder]/[email]_FileSystem.db"; the folder is created first so SQLite can create
        /// the file.
        /// </summary>
        static string GetUserDatabasePath(string DomainName, string UserEmail)
        {
            string Path = Common.Helper.GetAppDataDomainUserPath(DomainName, UserEmail);
            System.IO.Directory.CreateDirectory(Path);
            return System.IO.Path.Combine(Path, UserEmail + "_FileSystem.db");
        }
    }
}
