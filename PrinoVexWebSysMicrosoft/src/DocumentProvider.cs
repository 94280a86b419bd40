using Microsoft.Graph;
using PrinoVex.Web.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using FolderType = PrinoVex.Web.Common.FolderType;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// Files of a drive through Graph: the user's OneDrive, or the group's, team's or site's
    /// library as the resource is. Ids are "&lt;drive id&gt;:&lt;path in the drive&gt;", so that items of
    /// other drives (GetDriveList) are read the same way; "ROOT" is the root of the resource's
    /// drive. Files are written through an upload session (Write), a chunk at a time (WriteChunk).
    /// </summary>
    public class DocumentProvider : MicrosoftBaseProvider<DocumentItem>, IDocumentProvider<DocumentItem>
    {
        /// <summary>
        /// The resource's drive: "users/&lt;user&gt;", "groups/&lt;group&gt;" or "sites/&lt;site&gt;".
        /// </summary>
        public string DriveID
        {
            get
            {
                switch (ProviderResourceContext?.ResourceName)
                {
                    case ResourceName.GROUP:
                    case ResourceName.Group:
                    case ResourceName.Groups:
                    case ResourceName.TEAM:
                    case ResourceName.Team:
                    case ResourceName.Teams:
                        return "groups/" + UserEmailID;
                    case ResourceName.SITE:
                    case ResourceName.Site:
                    case ResourceName.Sites:
                        return "sites/" + UserEmailID;
                    default:
                        return "users/" + UserEmailID;
                }
            }
        }

        public override DocumentItem Read(ProviderSelect ProviderSelect)
        {
            var (Drive, Path) = Split(ProviderSelect.ItemID);
            return Invoke(Client => ToDocumentItem(Client.GetDriveItem(Drive, Path)), "Error reading document");
        }

        /// <summary>
        /// The files of the folder ParentID.
        /// </summary>
        public override IPageIterator<DocumentItem> Read(ProviderQuery ProviderQuery)
        {
            var (Drive, Path) = Split(ProviderQuery.ParentID);
            return Pages(ProviderQuery, (int Top, string SkipToken, out string NextSkipToken) =>
            {
                CollectionPage<DriveItem> Page = Invoke(Client => Client.ListChildren(Drive, Path, Top, SkipToken), "Error getting document page data");
                NextSkipToken = Page.NextPageToken;
                return Page.Where(d => d.File != null).Select(ToDocumentItem).ToList();
            });
        }

        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            var (Drive, Path) = Split(ProviderSelect.ItemID);
            return Invoke(Client => ToFolderItem(Client.GetDriveItem(Drive, Path)), "Error reading document folder");
        }

        /// <summary>
        /// Every folder of the drive ParentID names (else the resource's), parents first.
        /// </summary>
        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            var (Drive, Path) = Split(ProviderQuery.ParentID);
            return Pages(ProviderQuery, () => Invoke(Client => Client.ListDriveFolders(Drive)
                .Where(f => Path.Length == 0 || f.Id.StartsWith(Path + "/", StringComparison.Ordinal)).Select(ToFolderItem).ToList(), "Error getting document folder page data"));
        }

        /// <summary>
        /// Makes the folder ItemName under ParentItemID; one of that name already there is taken.
        /// </summary>
        public override FolderItem WriteFolder(FolderItem Item)
        {
            var (Drive, Parent) = Split(Item.ParentItemID);
            string Name = Item.ItemName ?? (Item.Item as DriveItem)?.Name;
            DriveItem Folder;
            try
            {
                Folder = Invoke(Client => Client.CreateFolder(Drive, Parent, Name), "Error writing document folder");
            }
            catch (ProviderException ex) when (IsConflict(ex))
            {
                Folder = Invoke(Client => Client.GetDriveItem(Drive, Parent.Length == 0 ? Name : Parent + "/" + Name), "Error writing document folder");
            }
            FolderItem Written = ToFolderItem(Folder);
            Written.Path = Item.Path;
            return Written;
        }

        /// <summary>
        /// Starts the upload of the file ItemName into ParentItemID; its content follows through
        /// WriteChunk, to the session named in UploadSessionUrl.
        /// </summary>
        public override DocumentItem Write(DocumentItem Item)
        {
            var (Drive, Parent) = Split(Item.ParentItemID);
            string Name = Item.ItemName ?? Item.Name ?? (Item.Item as DriveItem)?.Name;
            DateTimeOffset? Created = Item.CreationTime != default ? new DateTimeOffset(Item.CreationTime.ToUniversalTime()) : (DateTimeOffset?)null;
            DateTimeOffset? Modified = Item.LastModificationTime != default ? new DateTimeOffset(Item.LastModificationTime.ToUniversalTime())
                : Item.ItemDateTime != default ? new DateTimeOffset(Item.ItemDateTime.ToUniversalTime()) : (DateTimeOffset?)null;
            UploadSession Session = Invoke(Client => Client.CreateUploadSession(Drive, Parent, Name, Created, Modified), "Error writing document");
            return new DocumentItem(UserEmailID, Item.Item)
            {
                ItemID = Drive + ":" + (Parent.Length == 0 ? Name : Parent + "/" + Name),
                ItemName = Name,
                Name = Name,
                ParentItemID = Item.ParentItemID,
                SizeEstimate = Item.SizeEstimate,
                FileSize = Item.FileSize,
                MimeType = Item.MimeType,
                ItemDateTime = Item.ItemDateTime,
                UploadSessionUrl = Session.UploadUrl,
                Path = Item.Path,
            };
        }

        /// <summary>
        /// Sends the chunk's bytes at its StartOffset; the chunk marked IsEOF ends the file.
        /// </summary>
        public bool WriteChunk(DocumentItem DocumentItem, ref ChunkData ChunkData)
        {
            string UploadUrl = ChunkData.UploadSessionUrl ?? DocumentItem.UploadSessionUrl;
            byte[] Bytes = ChunkData.FileData ?? new byte[0];
            long Declared = ChunkData.FileSize > 0 ? ChunkData.FileSize : DocumentItem.FileSize > 0 ? DocumentItem.FileSize : DocumentItem.SizeEstimate;
            long Offset = ChunkData.StartOffset;
            long Total = ChunkData.IsEOF ? Offset + Bytes.Length : Math.Max(Declared, Offset + Bytes.Length + 1);
            DriveItem Written = Invoke(Client => Client.UploadChunk(UploadUrl, Offset, Bytes, Total), "Error writing document chunk");
            if (Written != null)
            {
                DocumentItem.IsEOF = true;
                DocumentItem.SizeEstimate = Written.Size ?? Total;
            }
            return true;
        }

        /// <summary>
        /// Reads chunk ChunkIndex of ChuckSize bytes (the whole file when no size is given); a
        /// file read whole in chunk 0 is also left in the item's FileData.
        /// </summary>
        public bool ReadChunk(DocumentItem DocumentItem, ref ChunkData ChunkData)
        {
            var (Drive, Path) = Split(DocumentItem.ItemID);
            long Size = DocumentItem.FileSize > 0 ? DocumentItem.FileSize : DocumentItem.SizeEstimate;
            long ChunkSize = ChunkData.ChuckSize > 0 ? ChunkData.ChuckSize : Math.Max(Size, 1);
            long Start = ChunkData.ChunkIndex * ChunkSize;
            byte[] Bytes = Invoke(Client => Client.GetContent(Drive, Path, Start, (int)Math.Min(ChunkSize, int.MaxValue)), "Error reading document chunk");
            ChunkData.FileData = Bytes;
            ChunkData.FileName = DocumentItem.Name ?? DocumentItem.ItemName;
            ChunkData.FileSize = Size;
            ChunkData.StartOffset = Start;
            ChunkData.EndOffset = Start + Bytes.Length - 1;
            ChunkData.IsEOF = Start + Bytes.Length >= Size;
            ChunkData.CreatedOnSource = DocumentItem.CreationTime;
            ChunkData.ModifiedOnSource = DocumentItem.LastModificationTime;
            if (ChunkData.ChunkIndex == 0 && ChunkData.IsEOF)
                DocumentItem.FileData = Bytes;
            DocumentItem.IsEOF = ChunkData.IsEOF;
            return true;
        }

        /// <summary>
        /// The resource's drive and, for a site, its document libraries, each as a root folder.
        /// </summary>
        public List<FolderItem> GetDriveList()
        {
            string Owner = string.Join("/", DriveID.Split('/').Take(2));
            return Invoke(Client => Client.ListDrives(Owner).Select(Drive => new FolderItem(UserEmailID, Drive)
            {
                ItemID = Drive.Id + ":",
                ItemName = Drive.Name,
                FolderType = FolderType.Drive,
                IsRootFolder = true,
            }).ToList(), "Error reading drives");
        }

        /// <summary>
        /// The drive and the path in it that an id names.
        /// </summary>
        private (string, string) Split(string ID)
        {
            if (string.IsNullOrEmpty(ID) || ID == RootID)
                return (DriveID, "");
            int Cut = ID.IndexOf(':');
            return Cut < 0 ? (DriveID, ID) : (ID.Substring(0, Cut), ID.Substring(Cut + 1));
        }

        /// <summary>
        /// A top item of the resource's drive has "ROOT" for parent.
        /// </summary>
        private string ParentOf(DriveItem Item)
        {
            string Drive = Item.ParentReference?.DriveId ?? DriveID;
            string Parent = Item.ParentReference?.Id ?? "";
            return Drive == DriveID && Parent.Length == 0 ? RootID : Drive + ":" + Parent;
        }

        private DocumentItem ToDocumentItem(DriveItem Item)
        {
            return new DocumentItem(UserEmailID, Item)
            {
                ItemID = (Item.ParentReference?.DriveId ?? DriveID) + ":" + Item.Id,
                ItemName = Item.Name,
                Name = Item.Name,
                ParentItemID = ParentOf(Item),
                SizeEstimate = Item.Size ?? 0,
                FileSize = Item.Size ?? 0,
                MimeType = Item.File?.MimeType,
                ItemDateTime = ToUtc(Item.LastModifiedDateTime),
                CreationTime = ToUtc(Item.CreatedDateTime),
                LastModificationTime = ToUtc(Item.LastModifiedDateTime),
                WebViewLink = Item.WebUrl,
            };
        }

        private FolderItem ToFolderItem(DriveItem Item)
        {
            return new FolderItem(UserEmailID, Item)
            {
                ItemID = (Item.ParentReference?.DriveId ?? DriveID) + ":" + Item.Id,
                ItemName = Item.Name,
                ParentItemID = ParentOf(Item),
                FolderType = FolderType.DriveFolder,
                ItemDateTime = ToUtc(Item.LastModifiedDateTime),
                Path = "\\" + Item.Id.Replace('/', '\\'),
            };
        }
    }
}
