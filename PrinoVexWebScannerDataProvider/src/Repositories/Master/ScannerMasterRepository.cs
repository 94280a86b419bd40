/*
 * Entry point to the scanner's storage. Given the master database file path, it makes sure the
 * file's parent directory exists and builds the user repository on that file. Each Get...Repo
 * method puts a database named after SourceID in a ResourcePath subfolder next to the master file,
 * creates that folder if needed, and returns a new repository for the matching ResourceDBType.
 */
using PrinoVex.Web.ScannerDataProvider.Repositories.Resource;
using System.IO;
using System.Runtime.CompilerServices;

namespace PrinoVex.Web.ScannerDataProvider.Repositories.Master
{
    public class ScannerMasterRepository : IScannerMasterRepository
    {
        private readonly IUserRepository _userRepository;
        private readonly string DatabaseFilePath;
        public IUserRepository UserRepo
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _userRepository;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public ScannerMasterRepository(string DatabaseFilePath)
        {
            // GetParent gives null for a root path, and parentDir.FullName would then throw, so
            // the master path must have a parent directory.
            var parentDir = Directory.GetParent(DatabaseFilePath);
            if (!Directory.Exists(parentDir.FullName))
            {
                Directory.CreateDirectory(parentDir.FullName);
            }
            this.DatabaseFilePath = DatabaseFilePath;

            _userRepository = new UserRepository(DatabaseFilePath);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IScannerFileWorkLoadRepository GetScannerFileWorkLoadRepo(string ResourcePath, string SourceID)
        {
            var dirPath = CheckDirectory(ResourcePath);
            // For a master file at C:\data\master.db, ResourcePath "res" and SourceID "42", this
            // gives C:\data//res//42.db.
            dirPath = dirPath + "//" + SourceID + ".db";
            // A new repository and context are built on every call, and nothing is cached between
            // calls.
            return new ScannerFileWorkLoadRepository(new RepositoryContext(dirPath, Model.ResourceDBType.FileWorkLoad));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IScannerFileRepository GetScannerFileRepo(string ResourcePath, string SourceID)
        {
            var dirPath = CheckDirectory(ResourcePath);
            dirPath = dirPath + "//" + SourceID + ".db";
            return new ScannerFileRepository(new RepositoryContext(dirPath, Model.ResourceDBType.File));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IScannerWorkLoadRepository GetScannerWorkLoadRepo(string ResourcePath, string SourceID)
        {
            var dirPath = CheckDirectory(ResourcePath);
            dirPath = dirPath + "//" + SourceID + ".db";
            return new ScannerWorkLoadRepository(new RepositoryContext(dirPath, Model.ResourceDBType.Workload));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string CheckDirectory(string ResourcePath)
        {
            // CreateDirectory also creates any missing intermediate folders, so a ResourcePath
            // with several segments works.
            var dirPath = Directory.GetParent(DatabaseFilePath).FullName + "//" + ResourcePath;
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            return dirPath;
        }
    }
}
