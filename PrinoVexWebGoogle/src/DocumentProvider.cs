using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using Google.Apis.Download;
using Google.Apis.Drive.v3;
using Google.Apis.Upload;
using PrinoVex.Web.Common;
using DriveFile = Google.Apis.Drive.v3.Data.File;

namespace PrinoVex.Web.Google
{
    /// <summary>
    /// The user's My Drive: folders and files, whose content is read and written in chunks. The
    /// handler's root folder "ROOT" is the drive's root.
    /// </summary>
    public class DocumentProvider : GoogleBaseProvider<DocumentItem>, IDocumentProvider<DocumentItem>
    {
        private const string RootID = "ROOT";
        private const string FileFields = "id, name, mimeType, parents, size, createdTime, modifiedTime";

        public DriveService DriveServiceObj;

        /// <summary>The drive's own id of its root folder.</summary>
        private string DriveRootID;

        /// <summary>Folder paths already known, by folder id.</summary>
        private readonly Dictionary<string, string> FolderPaths = new Dictionary<string, string>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IProvider<DocumentItem> Initialize()
        {
            base.Initialize();
            DriveServiceObj = new DriveService(ServiceInitializer);
            try
            {
                DriveRootID = DriveServiceObj.Files.Get("root").Execute().Id;
            }
            catch (Exception Ex)
            {
                throw Fail("Error initialize document provider", Ex);
            }
            FolderPaths[DriveRootID] = "";
            return this;
        }

        /// <summary>The handler's root and the drive's alias for it are the drive's root.</summary>
        private static string DriveID(string ID)
        {
            return ID == RootID ? "root" : ID;
        }

        /// <summary>The parent as the handler knows it: the root is "ROOT".</summary>
        private string ParentOf(DriveFile File)
        {
            string Parent = File.Parents?.FirstOrDefault();
            return Parent == DriveRootID || Parent == "root" ? RootID : Parent;
        }

        /// <summary>The "/"-separated path of a folder under the root, looked up once.</summary>
        private string PathOf(string FolderID)
        {
            FolderID = FolderID == RootID || FolderID == "root" ? DriveRootID : FolderID;
            if (FolderID == null)
            {
                return "";
            }
            if (!FolderPaths.TryGetValue(FolderID, out string FolderPath))
            {
                var Request = DriveServiceObj.Files.Get(FolderID);
                Request.Fields = FileFields;
                DriveFile Folder = Request.Execute();
                string ParentPath = PathOf(Folder.Parents?.FirstOrDefault());
                FolderPath = ParentPath.Length == 0 ? Folder.Name : ParentPath + "/" + Folder.Name;
                FolderPaths[FolderID] = FolderPath;
            }
            return FolderPath;
        }

        private DocumentItem ToDocumentItem(DriveFile File)
        {
            return new DocumentItem(UserEmailID, File)
            {
                ItemID = File.Id,
                ItemName = File.Name,
                Name = File.Name,
                SourceID = File.Id,
                ParentItemID = ParentOf(File),
                MimeType = File.MimeType,
                SizeEstimate = File.Size ?? 0,
                FileSize = File.Size ?? 0,
                ItemDateTime = File.ModifiedTime ?? default(DateTime),
                CreationTime = File.CreatedTime ?? default(DateTime),
                LastModificationTime = File.ModifiedTime ?? default(DateTime),
                // The content is not in the item: it is read in chunks.
                IsPartialData = true
            };
        }

        private FolderItem ToFolderItem(DriveFile Folder)
        {
            string ParentPath = PathOf(Folder.Parents?.FirstOrDefault());
            return new FolderItem(UserEmailID, Folder)
            {
                ItemID = Folder.Id,
                ItemName = Folder.Name,
                ParentItemID = ParentOf(Folder),
                Path = ParentPath.Length == 0 ? Folder.Name : ParentPath + "/" + Folder.Name,
                ItemDateTime = Folder.ModifiedTime ?? default(DateTime),
                FolderType = FolderType.Drive
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DocumentItem Read(ProviderSelect ProviderSelect)
        {
            try
            {
                var Request = DriveServiceObj.Files.Get(ProviderSelect.ItemID);
                Request.Fields = FileFields;
                return ToDocumentItem(Request.Execute());
            }
            catch (Exception Ex)
            {
                throw Fail("Error reading document", Ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<DocumentItem> Read(ProviderQuery ProviderQuery)
        {
            DocumentIterator DocumentIterator = new DocumentIterator(this);
            DocumentIterator.Initialize(ProviderQuery);
            return DocumentIterator;
        }

        /// <summary>
        /// Pages through a listing of the drive: files (of the folder ParentID, of the whole drive
        /// without one, changed between From and To) or folders.
        /// </summary>
        public abstract class DriveIterator<T> : BasePageIterator<T> where T : ProviderItem
        {
            protected readonly DocumentProvider Context;
            private FilesResource.ListRequest ListRequestObj;
            private global::Google.Apis.Drive.v3.Data.FileList FilesList;

            protected DriveIterator(DocumentProvider Context)
            {
                this.Context = Context;
                this.UserEmailID = this.Context.UserEmailID;
                this.Authenticator = this.Context.Authenticator;
            }

            protected abstract string Query(ProviderQuery ProviderQuery);

            protected abstract T ToItem(DriveFile File);

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                var Clauses = new List<string>();
                if (!string.IsNullOrEmpty(ProviderQuery.ParentID))
                {
                    Clauses.Add("'" + DriveID(ProviderQuery.ParentID).Replace("\\", "\\\\").Replace("'", "\\'") + "' in parents");
                }
                Clauses.Add(Query(ProviderQuery));
                Clauses.Add("trashed = false");
                ListRequestObj = Context.DriveServiceObj.Files.List();
                ListRequestObj.Q = string.Join(" and ", Clauses);
                ListRequestObj.PageSize = ProviderQuery.PageSize;
                ListRequestObj.Fields = "nextPageToken, files(" + FileFields + ")";
                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override List<T> GetPageData()
            {
                try
                {
                    if (FilesList != null && FilesList.NextPageToken != null)
                    {
                        ListRequestObj.PageToken = FilesList.NextPageToken;
                    }
                    FilesList = ListRequestObj.Execute();
                    return (FilesList.Files ?? new List<DriveFile>()).Select(ToItem).ToList();
                }
                catch (Exception Ex)
                {
                    throw Fail("Error getting drive page data", Ex);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool HasNextPage()
            {
                return FilesList != null && FilesList.NextPageToken != null;
            }
        }

        public class DocumentIterator : DriveIterator<DocumentItem>
        {
            public DocumentIterator(DocumentProvider Context) : base(Context)
            {
            }

            protected override string Query(ProviderQuery ProviderQuery)
            {
                string Query = "mimeType != '" + GoogleConstant.FolderMimeType + "'";
                if (ProviderQuery.From != null)
                    Query += " and modifiedTime >= '" + ProviderQuery.From.Value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") + "'";
                if (ProviderQuery.To != null)
                    Query += " and modifiedTime < '" + ProviderQuery.To.Value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") + "'";
                return Query;
            }

            protected override DocumentItem ToItem(DriveFile File)
            {
                return Context.ToDocumentItem(File);
            }
        }

        public class DriveFolderIterator : DriveIterator<FolderItem>
        {
            public DriveFolderIterator(DocumentProvider Context) : base(Context)
            {
            }

            protected override string Query(ProviderQuery ProviderQuery)
            {
                return "mimeType = '" + GoogleConstant.FolderMimeType + "'";
            }

            protected override FolderItem ToItem(DriveFile File)
            {
                return Context.ToFolderItem(File);
            }
        }

        /// <summary>
        /// Reads chunk ChunkIndex (ChuckSize bytes; all of it when no size is set) of the file's
        /// content; the last chunk marks the item and the chunk EOF. An empty file is one empty,
        /// last chunk.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ReadChunk(DocumentItem DocumentItem, ref ChunkData ChunkData)
        {
            try
            {
                long FileSize = ChunkData.FileSize > 0 ? ChunkData.FileSize : DocumentItem.SizeEstimate;
                long ChunkSize = ChunkData.ChuckSize > 0 ? ChunkData.ChuckSize : Math.Max(FileSize, 1);
                long Start = ChunkData.ChunkIndex * ChunkSize;
                ChunkData.FileSize = FileSize;
                ChunkData.StartOffset = Start;
                if (Start >= FileSize)
                {
                    ChunkData.FileData = new byte[0];
                    ChunkData.EndOffset = Start - 1;
                    DocumentItem.IsEOF = ChunkData.IsEOF = true;
                    return true;
                }
                long End = Math.Min(Start + ChunkSize, FileSize) - 1;
                using (var Stream = new MemoryStream())
                {
                    IDownloadProgress Progress = DriveServiceObj.Files.Get(DocumentItem.ItemID).DownloadRange(Stream, new RangeHeaderValue(Start, End));
                    if (Progress.Status != DownloadStatus.Completed)
                    {
                        throw Progress.Exception ?? new IOException("The download stopped at " + Progress.BytesDownloaded + " bytes");
                    }
                    ChunkData.FileData = Stream.ToArray();
                }
                ChunkData.EndOffset = Start + ChunkData.FileData.Length - 1;
                DocumentItem.IsEOF = ChunkData.IsEOF = ChunkData.EndOffset + 1 >= FileSize;
                return true;
            }
            catch (Exception Ex)
            {
                throw Fail("Error reading chunk", Ex);
            }
        }

        /// <summary>
        /// Sends the chunk at its StartOffset into the item's upload session (the one the chunk
        /// carries, else the item's, else a new one); with the last chunk the file is made, and the
        /// item takes its id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool WriteChunk(DocumentItem DocumentItem, ref ChunkData ChunkData)
        {
            try
            {
                string Session = !string.IsNullOrEmpty(ChunkData.UploadSessionUrl) ? ChunkData.UploadSessionUrl
                    : !string.IsNullOrEmpty(DocumentItem.UploadSessionUrl) ? DocumentItem.UploadSessionUrl
                    : StartSession(DocumentItem);
                DocumentItem.UploadSessionUrl = ChunkData.UploadSessionUrl = Session;
                byte[] Data = ChunkData.FileData ?? new byte[0];
                long? Total = ChunkData.IsEOF ? ChunkData.StartOffset + Data.Length : (long?)null;
                DriveFile Created = DriveServiceObj.Files.UploadChunk(new Uri(Session), new MemoryStream(Data), ChunkData.StartOffset, Total).Execute();
                if (Created != null)
                {
                    DocumentItem.Item = Created;
                    DocumentItem.ItemID = Created.Id;
                    DocumentItem.IsEOF = true;
                }
                return true;
            }
            catch (Exception Ex)
            {
                throw Fail("Error writing chunk", Ex);
            }
        }

        /// <summary>The metadata a new file or folder is made with, under its parent in the drive.</summary>
        private static DriveFile NewFile(ProviderItem Item)
        {
            DriveFile Given = (DriveFile)Item.Item;
            return new DriveFile
            {
                Name = Given.Name ?? Item.ItemName,
                MimeType = Given.MimeType,
                Description = Given.Description,
                CreatedTime = Given.CreatedTime,
                ModifiedTime = Given.ModifiedTime,
                Parents = Given.Parents?.Where(Parent => !string.IsNullOrEmpty(Parent)).Select(DriveID).ToList()
            };
        }

        private string StartSession(DocumentItem Item)
        {
            DriveFile File = NewFile(Item);
            return DriveServiceObj.Files.Create(File, Stream.Null, File.MimeType ?? Item.MimeType).InitiateSession().ToString();
        }

        /// <summary>
        /// A folder is made at once; a file whose content comes in chunks (partial data) gets an
        /// upload session, any other is uploaded whole from FileData.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DocumentItem Write(DocumentItem Item)
        {
            try
            {
                DriveFile File = NewFile(Item);
                DocumentItem Written;
                if (File.MimeType == GoogleConstant.FolderMimeType)
                {
                    Written = ToDocumentItem(DriveServiceObj.Files.Create(File).Execute());
                }
                else if (Item.IsPartialData)
                {
                    Written = new DocumentItem(UserEmailID, File)
                    {
                        ItemName = File.Name,
                        Name = File.Name,
                        ParentItemID = Item.ParentItemID,
                        MimeType = File.MimeType ?? Item.MimeType,
                        SizeEstimate = Item.SizeEstimate,
                        IsPartialData = true,
                        UploadSessionUrl = StartSession(Item)
                    };
                }
                else
                {
                    var Upload = DriveServiceObj.Files.Create(File, new MemoryStream(Item.FileData ?? new byte[0]), File.MimeType ?? Item.MimeType);
                    IUploadProgress Progress = Upload.Upload();
                    if (Progress.Status != UploadStatus.Completed)
                    {
                        throw Progress.Exception ?? new IOException("The upload stopped at " + Progress.BytesSent + " bytes");
                    }
                    Written = ToDocumentItem(Upload.ResponseBody);
                    Written.IsPartialData = false;
                }
                return Written;
            }
            catch (Exception Ex)
            {
                throw Fail("Error writing document", Ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            try
            {
                var Request = DriveServiceObj.Files.Get(DriveID(ProviderSelect.ItemID));
                Request.Fields = FileFields;
                return ToFolderItem(Request.Execute());
            }
            catch (Exception Ex)
            {
                throw Fail("Error reading document folder", Ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            DriveFolderIterator FolderIterator = new DriveFolderIterator(this);
            FolderIterator.Initialize(ProviderQuery);
            return FolderIterator;
        }

        /// <summary>
        /// The folder of that name under its parent, made when there is none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem WriteFolder(FolderItem Item)
        {
            try
            {
                DriveFile Folder = NewFile(Item);
                Folder.MimeType = GoogleConstant.FolderMimeType;
                string Parent = Folder.Parents?.FirstOrDefault() ?? "root";
                var Request = DriveServiceObj.Files.List();
                Request.Q = "name = '" + Folder.Name.Replace("\\", "\\\\").Replace("'", "\\'") + "' and '" + Parent.Replace("\\", "\\\\").Replace("'", "\\'")
                    + "' in parents and mimeType = '" + GoogleConstant.FolderMimeType + "' and trashed = false";
                Request.Fields = "files(" + FileFields + ")";
                DriveFile Written = Request.Execute().Files?.FirstOrDefault() ?? DriveServiceObj.Files.Create(Folder).Execute();
                FolderItem WrittenItem = ToFolderItem(Written);
                WrittenItem.ParentItemID = Item.ParentItemID;
                WrittenItem.FolderType = Item.FolderType;
                WrittenItem.IsRootFolder = Item.IsRootFolder;
                return WrittenItem;
            }
            catch (Exception Ex)
            {
                throw Fail("Error writing document folder", Ex);
            }
        }

        /// <summary>
        /// The user's one drive, My Drive, as the handler's root folder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<FolderItem> GetDriveList()
        {
            return new List<FolderItem>
            {
                new FolderItem(UserEmailID, null) { ItemID = RootID, ItemName = "My Drive", Path = "", IsRootFolder = true, FolderType = FolderType.Drive }
            };
        }
    }
}
