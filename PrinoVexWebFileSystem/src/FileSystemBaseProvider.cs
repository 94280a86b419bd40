using System;
using System.IO;
using System.Linq;
using PrinoVex.Web.Common;
using PrinoVex.Web.FileSystem.DataProvider.Model;
using PrinoVex.Web.FileSystem.DataProvider.Repositories;

namespace PrinoVex.Web.FileSystem
{
    /// <summary>
    /// Base of the file-system providers. A user's files lie under [folder path]/[user]/[workload],
    /// e.g. "/data/a@b.com/Email/Inbox/x.eml". What is written, and what StartScan finds, is
    /// recorded in the user's database, whose numeric IDs name the folders and files written.
    /// </summary>
    public abstract class FileSystemBaseProvider<T> : BaseProvider<T>, IFileSystemBaseProvider where T : ProviderItem
    {
        public const string ROOT_FOLDER_ID = "ROOT";

        public WorkLoadType WorkLoadType { get; protected set; }
        public string RootPath { get; protected set; }
        public string DomainName { get; protected set; }
        /// <summary>
        /// Added to the item name of a calendar written as text; null adds nothing.
        /// </summary>
        public string FileExtension { get; set; }
        public IFileSystemRepository FileSystemRepo { get; protected set; }

        public string ContextUserEmailID => UserEmailID;
        public string ContextRootPath => RootPath;
        public string Workload => WorkLoadType.ToString();

        public class FolderIterator : BaseIterator<FolderItem>
        {
            public FolderIterator(FileSystemBaseProvider<T> Context) : base(Context, true)
            {
            }
        }

        public class ItemIterator : BaseIterator<T>
        {
            public ItemIterator(FileSystemBaseProvider<T> Context) : base(Context, false)
            {
            }
        }

        /// <summary>
        /// Providers set WorkLoadType before calling this.
        /// </summary>
        public override IProvider<T> Initialize()
        {
            RootPath = Path.Combine(Authenticator.AuthenticationConfig.FileSystem.FolderPath, UserEmailID);
            DomainName = Authenticator.AuthenticationConfig.WorkSpaceName;
            FileSystemRepo = FileSystemRepo ?? new FileSystemRepository(DomainName, UserEmailID);
            return base.Initialize();
        }

        /// <summary>
        /// Creates the folder under the one Item.ParentItemID names (its ID in the database; the
        /// workload folder for "ROOT" or an unknown ID) and records it once; the item returned
        /// carries the folder's ID, which items written into it give as their ParentItemID.
        /// </summary>
        public override FolderItem WriteFolder(FolderItem Item)
        {
            FilesystemFolder Parent = FileSystemRepo.FolderRepo.GetByID(Item.ParentItemID) ?? GetRootFolder();
            string FolderPath = Path.Combine(Parent.Path, Item.ItemName);
            Directory.CreateDirectory(FolderPath);
            FilesystemFolder Folder = FileSystemRepo.FolderRepo.GetByPath(FolderPath);
            if (Folder == null)
            {
                Folder = NewEntity<FilesystemFolder>(FolderPath, Parent, Item.ItemID);
                FileSystemRepo.FolderRepo.Insert(Folder);
            }
            return new FolderItem(UserEmailID, Folder)
            {
                ItemID = Folder.ID.ToString(),
                ItemName = Folder.Name,
                ParentItemID = Parent.ID.ToString(),
                Path = Folder.Path,
                FolderType = Item.FolderType
            };
        }

        /// <summary>
        /// Writes Content (text, bytes or a stream) as FileName into the folder Item.ParentItemID
        /// names, as WriteFolder finds it; a name already taken gets a counter ("a (2).eml"). The
        /// file is recorded, and Prepare builds the item returned from that record.
        /// </summary>
        protected T WriteFile(ProviderItem Item, string FileName, object Content, Func<ProviderItem, FilesystemFile, object, ProviderItem> Prepare)
        {
            FilesystemFolder Folder = FileSystemRepo.FolderRepo.GetByID(Item.ParentItemID) ?? GetRootFolder();
            string FilePath = Path.Combine(Folder.Path, FileName);
            for (int Counter = 2; File.Exists(FilePath); Counter++)
                FilePath = Path.Combine(Folder.Path, Helper.PrepareFileFolderNameWithCounter(FileName, Counter));
            switch (Content)
            {
                case byte[] Bytes:
                    File.WriteAllBytes(FilePath, Bytes);
                    break;
                case Stream Stream:
                    using (FileStream Output = File.Create(FilePath))
                        Stream.CopyTo(Output);
                    break;
                default:
                    File.WriteAllText(FilePath, Content?.ToString() ?? "");
                    break;
            }
            FilesystemFile FileObj = NewEntity<FilesystemFile>(FilePath, Folder, Item.ItemID);
            FileObj.Size = new FileInfo(FilePath).Length;
            FileSystemRepo.FileRepo.Insert(FileObj);
            return (T)Prepare(Item, FileObj, Content);
        }

        /// <summary>
        /// Records the workload folder as "ROOT" and every folder and file below it, keyed by
        /// their path relative to the user's root ("Document/Reports/a.docx"); what is recorded
        /// already (same path) stays as it is.
        /// </summary>
        public void StartScan()
        {
            ScanFolder(GetRootFolder());
        }

        private void ScanFolder(FilesystemFolder Folder)
        {
            foreach (string FolderPath in Directory.GetDirectories(Folder.Path).OrderBy(x => x))
            {
                FilesystemFolder SubFolder = FileSystemRepo.FolderRepo.GetByPath(FolderPath);
                if (SubFolder == null)
                {
                    SubFolder = NewEntity<FilesystemFolder>(FolderPath, Folder, GetRelativeID(FolderPath));
                    FileSystemRepo.FolderRepo.Insert(SubFolder);
                }
                ScanFolder(SubFolder);
            }
            foreach (string FilePath in Directory.GetFiles(Folder.Path).OrderBy(x => x))
            {
                if (FileSystemRepo.FileRepo.GetByPath(FilePath) != null)
                    continue;
                FilesystemFile FileObj = NewEntity<FilesystemFile>(FilePath, Folder, GetRelativeID(FilePath));
                FileObj.Size = new FileInfo(FilePath).Length;
                FileObj.IsEOF = true;
                FileSystemRepo.FileRepo.Insert(FileObj);
            }
        }

        /// <summary>
        /// The workload folder ([root]/[workload]), created and recorded with SourceID "ROOT" when
        /// missing.
        /// </summary>
        protected FilesystemFolder GetRootFolder()
        {
            FilesystemFolder Root = FileSystemRepo.FolderRepo.Search(f => f.SourceID == ROOT_FOLDER_ID && f.WorkLoadType == WorkLoadType, "ID").FirstOrDefault();
            if (Root == null)
            {
                string FolderPath = Path.Combine(RootPath, Workload);
                Root = new FilesystemFolder() { Name = Workload, Path = FolderPath, SourceID = ROOT_FOLDER_ID, SourceName = Workload, WorkLoadType = WorkLoadType, CreatedOn = DateTime.Now, ModifiedOn = DateTime.Now };
                FileSystemRepo.FolderRepo.Insert(Root);
            }
            Directory.CreateDirectory(Root.Path);
            return Root;
        }

        private string GetRelativeID(string FullPath)
        {
            return FullPath.Substring(RootPath.Length + 1).Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// A record of a folder or file on disk; its parent is kept by ID (ParentID, and as text
        /// in SourceParentID).
        /// </summary>
        private TEntity NewEntity<TEntity>(string FullPath, FilesystemFolder Parent, string SourceID) where TEntity : FileEntity, new()
        {
            FileSystemInfo Info = typeof(TEntity) == typeof(FilesystemFolder) ? new DirectoryInfo(FullPath) : new FileInfo(FullPath);
            return new TEntity()
            {
                Name = Info.Name,
                SourceName = Info.Name,
                Path = FullPath,
                ParentID = Parent.ID,
                SourceID = SourceID,
                SourceParentID = Parent.ID.ToString(),
                WorkLoadType = WorkLoadType,
                CreatedOn = Info.CreationTime,
                ModifiedOn = Info.LastWriteTime
            };
        }
    }
}
