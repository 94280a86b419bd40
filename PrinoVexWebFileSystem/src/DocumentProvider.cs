/*
 * Exposes documents and folders recorded in FileSystemRepo as provider items. Single reads look up
 * a record by source ID and pair it with FileInfo or DirectoryInfo, while listings go through the
 * nested iterators, which page through repository searches. File content moves in chunks:
 * ReadChunk slices the file at ChunkIndex times ChuckSize, and WriteChunk appends each chunk to
 * the stored file, or writes it in place when the file is already past the chunk's end. Write
 * creates the file with empty content, and the item it returns carries the numeric record ID that
 * WriteChunk parses to find that file.
 */
using System;
using System.Linq;
using System.IO;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PrinoVex.Web.Common;
using System.Security.AccessControl;
using PrinoVex.Web.FileSystem.DataProvider.Paging;
using PrinoVex.Web.FileSystem.DataProvider.Model;

namespace PrinoVex.Web.FileSystem
{
    public class DocumentProvider : FileSystemBaseProvider<DocumentItem>, IDocumentProvider<DocumentItem>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DocumentItem Read(ProviderSelect ProviderSelect)
        {
            DocumentItem documentItem = null;
            FileInfo file = null;

            try
            {
                // SizeEstimate is the file's current length on disk. ReadChunk uses it as the end
                // of the data, and IsPartialData marks that no content is loaded here.
                var dbfile = FileSystemRepo.FileRepo.GetBySourceID(ProviderSelect.ItemID);
                file = new FileInfo(dbfile.Path);

                documentItem = new DocumentItem(UserEmailID, file)
                {
                    ItemID = dbfile.SourceID,
                    ItemName = dbfile.Name,
                    ParentItemID = dbfile.SourceParentID,
                    Path = dbfile.Path,
                    ItemCreatedDateTime = dbfile.CreatedOn,
                    ItemDateTime = dbfile.ModifiedOn,
                    SizeEstimate = file.Length,
                    IsPartialData = true
                };
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error getting while reading Document", new Error(ErrorCode.ProviderUnknownError, ex));
            }
            return documentItem;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IProvider<DocumentItem> Initialize()
        {
            WorkLoadType = DataProvider.Model.WorkLoadType.Document;
            base.Initialize();
            return this;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<DocumentItem> Read(ProviderQuery ProviderQuery)
        {
            try
            {
                DocumentIterator documentIterator = new DocumentIterator(this);
                documentIterator.Initialize(ProviderQuery);
                return documentIterator;
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error getting document iterator", new Error(ErrorCode.ProviderUnknownError, ex));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Dictionary<string, DocumentItem> Write(List<DocumentItem> Items)
        {
            throw new NotSupportedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ProviderItem PrepareDocumentItem(ProviderItem SourceItem, DataProvider.Model.FilesystemFile DestinationFileObj, object Object)
        {
            return new DocumentItem(UserEmailID, DestinationFileObj) { ItemID = DestinationFileObj.ID.ToString(), ItemName = DestinationFileObj.Name, ParentItemID = DestinationFileObj.ParentID.ToString() };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DocumentItem Write(DocumentItem Item)
        {
            try
            {
                // The file is created empty. Its bytes arrive later through WriteChunk, which
                // finds the file by the numeric ItemID that PrepareDocumentItem puts on the
                // returned item.
                return WriteFile(Item, Item.ItemName, string.Empty, PrepareDocumentItem);
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error writing document", new Error(ErrorCode.ProviderUnknownError, ex));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            FolderItem folderItem = null;
            DirectoryInfo directoryInfo = null;
            try
            {
                // A null or empty ID is rejected before any repository lookup; like every error
                // here, it reaches the caller wrapped in a ProviderException.
                if (String.IsNullOrEmpty(ProviderSelect.ItemID))
                {
                    throw new InvalidArguementException("The ItemID for the invocation is either Null or Empty");
                }

                var folder = FileSystemRepo.FolderRepo.GetBySourceID(ProviderSelect.ItemID);
                directoryInfo = new DirectoryInfo(folder.Path);

                folderItem = new FolderItem(UserEmailID, directoryInfo)
                {
                    ItemID = ProviderSelect.ItemID,
                    ParentItemID = FileSystemRepo.FolderRepo.GetByID(folder.SourceParentID)?.SourceID,
                    Path = folder.Path,
                    ItemName = folder.Name,
                    ItemDateTime = folder.CreatedOn,
                    ItemCreatedDateTime = folder.CreatedOn,
                    FolderType = FolderType.FileSystem
                };
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error getting Reading Single Folder", new Error(ErrorCode.ProviderUnknownError, ex));
            }
            return folderItem;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            try
            {
                FolderIterator folderIterator = new FolderIterator(this);
                folderIterator.Initialize(ProviderQuery);
                return folderIterator;
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error getting document folder iterator", new Error(ErrorCode.ProviderUnknownError, ex));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Error Analyze()
        {
            try
            {
                // Unlike the other methods, Analyze reports failure by returning an Error with
                // SystemError instead of throwing; null means the scan started without an
                // exception.
                StartScan();
            }
            catch (Exception ex)
            {
                return new Error(ErrorCode.SystemError, ex);
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem WriteFolder(FolderItem Item)
        {
            try
            {
               return base.WriteFolder(Item);
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error wrirting document folder", new Error(ErrorCode.ProviderUnknownError, ex));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IDocumentProvider<DocumentItem>.ReadChunk(DocumentItem DocumentItem, ref ChunkData ChunkData)
        {
            FileStream ChunkStream = null;
            long ChunkSize;
            long CurrentPosition;
            long EndOffset;
            bool HasMoreData;
            try
            {
                ChunkSize = ChunkData.ChuckSize;
                // Offsets are zero-based and EndOffset is exclusive here. With ChuckSize 100 and
                // ChunkIndex 2, the chunk covers bytes 200 up to 300.
                CurrentPosition = ChunkData.ChunkIndex * ChunkSize;
                EndOffset = ChunkSize + CurrentPosition;

                if (DocumentItem.SizeEstimate <= EndOffset)
                {
                    // A start at or past the end, or an empty file, sets all EOF flags and returns
                    // true with no data read. With size 200 and index 2, 200 <= 200 takes this
                    // path.
                    if (DocumentItem.SizeEstimate <= CurrentPosition || DocumentItem.SizeEstimate == 0)
                    {
                        DocumentItem.IsEOF = HasMoreData = ChunkData.IsEOF = true;
                        return HasMoreData;
                    }
                }
                // With no path, nothing is read and FileData stays as it was, yet true is still
                // returned.
                if (!string.IsNullOrEmpty(DocumentItem.Path))
                {
                    ChunkStream = new FileStream(DocumentItem.Path, FileMode.Open, FileAccess.Read);
                    ChunkData.StartOffset = CurrentPosition;
                    // This is the last, short chunk. With size 250 and index 2, ChunkSize becomes
                    // 50, 50 bytes are read and IsEOF is set.
                    if (DocumentItem.SizeEstimate <= EndOffset)
                    {
                        EndOffset = DocumentItem.SizeEstimate;
                        ChunkSize = DocumentItem.SizeEstimate - CurrentPosition;
                        ChunkData.FileData = new byte[ChunkSize];
                        ChunkData.IsEOF = true;
                    }
                    else
                    {
                        ChunkData.FileData = new Byte[ChunkSize];
                        // The index moves forward only on a full chunk, so repeated calls with the
                        // same ChunkData walk the file. On the last chunk the index stays where it
                        // was.
                        ChunkData.ChunkIndex = ++ChunkData.ChunkIndex;
                    }
                    // The stored end offset is inclusive: 249 for the 250-byte example, 299 for a
                    // full chunk at index 2.
                    ChunkData.EndOffset = EndOffset - 1;
                    ChunkStream.Seek(CurrentPosition, SeekOrigin.Begin);
                    ChunkStream.Read(ChunkData.FileData, 0, (int)ChunkSize);
                    DocumentItem.IsEOF = ChunkData.IsEOF;
                }
                HasMoreData = true;
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error getting while Reading Chunk ", new Error(ErrorCode.ProviderUnknownError, ex));
            }
            finally
            {
                // The stream is closed on every path, including when the read throws.
                if (ChunkStream != null)
                {
                    ChunkStream.Close();
                }
            }
            return HasMoreData;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IDocumentProvider<DocumentItem>.WriteChunk(DocumentItem DocumentItem, ref ChunkData ChunkData)
        {
            try
            {
                int counter = 0;

                bool EOF = false;
                // ItemID must be the numeric record ID set by PrepareDocumentItem; any other text
                // makes Int64.Parse throw, and the catch wraps it.
                var filesysfile = FileSystemRepo.FileRepo.GetByID(Int64.Parse(DocumentItem.ItemID));
                // An empty file needs no data, so true is returned at once, after the record
                // lookup.
                if (ChunkData.FileSize == 0)
                {
                    return true;
                }
                // If no record is found, nothing is written and the method falls through to return
                // false.
                if (filesysfile != null)
                {
                    while (true)
                    {
                        try
                        {
                            // Append mode places the stream at the end, and Length is the bytes
                            // already written.
                            using (var fsOut = File.Open(filesysfile.Path, FileMode.Append))
                            {
                                // A file already longer than this chunk's inclusive end means
                                // these bytes were stored before, so they are written in place
                                // rather than appended. With EndOffset 249, a 300-byte file is
                                // rewritten at 200; a 200-byte file gets the 50 bytes appended.
                                if (fsOut.Length > ChunkData.EndOffset)
                                {
                                    EOF = true;
                                }
                                else
                                {
                                    fsOut.Write(ChunkData.FileData, 0, ChunkData.FileData.Length);
                                }
                            }
                            if (EOF)
                            {
                                using (var fsO = File.Open(filesysfile.Path, FileMode.Open))
                                {
                                    // The rewrite starts at the chunk's StartOffset for non-first
                                    // chunks.
                                    long Pos = ChunkData.ChunkIndex > 0 ? ChunkData.StartOffset : 0;
                                    fsO.Seek((Pos), SeekOrigin.Begin);
                                    if (ChunkData.FileData != null)
                                    {
                                        fsO.Write(ChunkData.FileData, 0, ChunkData.FileData.Length);
                                    }
                                }
                            }
                            // Leaving the loop here ends the retries once one attempt has gone
                            // through.
                            break;
                        }
                        catch (Exception)
                        {
                            // An open or write failure, such as a locked file, is retried up to
                            // six times in all, 15 seconds apart. After that the error is passed
                            // on to the caller.
                            if (counter++ < 5)
                            {
                                System.Threading.Thread.Sleep(15000);
                                continue;
                            }
                            throw;
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error wrirting document chunck", new Error(ErrorCode.ProviderUnknownError, ex));
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        List<FolderItem> IDocumentProvider<DocumentItem>.GetDriveList()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Pages through file records of the Document workload that sit directly under one parent
        /// folder. Initialize must come before GetPageData, and GetPageData before HasNextPage,
        /// because CurrentPagedList is set only by GetPageData.
        /// </summary>
        public class DocumentIterator : BasePageIterator<DocumentItem>
        {
            private readonly DocumentProvider Context;
            protected ProviderQuery ProviderQuery;
            

            protected PagedList<FileEntity> CurrentPagedList;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public DocumentIterator(DocumentProvider Context)
            {
                this.Context = Context;
                this.UserEmailID = this.Context.UserEmailID;
                this.Authenticator = this.Context.Authenticator;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override List<DocumentItem> GetPageData()
            {
                DocumentItem documentItem = null;
                var documentItemList = new List<DocumentItem>();
                try
                {
                    // The query's ParentID is a source ID, so it is turned into the numeric record
                    // ID that the filter compares. A missing folder throws and is wrapped below.
                    long parentid = Context.FileSystemRepo.FolderRepo.GetBySourceID(ProviderQuery.ParentID).ID;
                    // The first call asks for page 1 and later calls ask for the NextPage of the
                    // last result, so each call moves one page on. Both date bounds are exclusive,
                    // and the order is by "Path" when the query gives none.
                    var pagedlist = Context.FileSystemRepo.FileRepo.Search(new PagingParams()
                    {
                        PageSize = ProviderQuery.PageSize,
                        PageNumber = CurrentPagedList == null ? 1 : CurrentPagedList.Pages.NextPage
                    }, item => item.WorkLoadType == DataProvider.Model.WorkLoadType.Document
                    && item.ParentID == parentid
                    && ProviderQuery.From < item.CreatedOn && item.CreatedOn < ProviderQuery.To, ProviderQuery.OrderBy ?? "Path", false);
                    // The page is kept so that HasNextPage and the next page number can be worked
                    // out from it.
                    CurrentPagedList = new PagedList<FileEntity>(pagedlist.Items.ToList<FileEntity>(), pagedlist.Pages);
                    foreach (var eachfile in pagedlist.Items)
                    {
                        documentItem = new DocumentItem(UserEmailID, eachfile)
                        {
                            ItemID = eachfile.SourceID,
                            ItemName = eachfile.Name,
                            ParentItemID = ProviderQuery.ParentID,
                            Path = eachfile.Path,
                            ItemDateTime = eachfile.CreatedOn,
                            IsPartialData = true
                        };
                        documentItemList.Add(documentItem);
                    }
                }
                catch (Exception ex)
                {
                    throw new ProviderException("Error getting item page data", new Error(ErrorCode.ProviderUnknownError, ex));
                }
                return documentItemList;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override Boolean HasNextPage()
            {
                // This throws if GetPageData has not run yet, because CurrentPagedList is still
                // null.
                return CurrentPagedList.Pages.HasNextPage;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override Boolean Initialize(ProviderQuery ProviderQuery)
            {
                // Only the query is stored here; no search runs until GetPageData.
                this.ProviderQuery = ProviderQuery;
                return true;
            }
        }

        /// <summary>
        /// Pages through every folder record of the Document workload with no parent filter, using
        /// the same paging flow as DocumentIterator.
        /// </summary>
        public class FolderIterator : BasePageIterator<FolderItem>
        {
            private readonly DocumentProvider Context;
            protected ProviderQuery ProviderQuery;
            protected PagedList<FileEntity> CurrentPagedList;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public FolderIterator(DocumentProvider Context)
            {
                this.Context = Context;
                this.UserEmailID = this.Context.UserEmailID;
                this.Authenticator = this.Context.Authenticator;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override List<FolderItem> GetPageData()
            {
                FolderItem folderItem = null;
                var folderItemList = new List<FolderItem>();
                try
                {
                    var pagedlist = Context.FileSystemRepo.FolderRepo.Search(new PagingParams()
                    {
                        PageSize = ProviderQuery.PageSize,
                        PageNumber = CurrentPagedList == null ? 1 : CurrentPagedList.Pages.NextPage
                    }, item => item.WorkLoadType == DataProvider.Model.WorkLoadType.Document, ProviderQuery.OrderBy ?? "Path", false);
                    CurrentPagedList = new PagedList<FileEntity>(pagedlist.Items.ToList<FileEntity>(), pagedlist.Pages);
                    foreach (var eachFolder in pagedlist.Items)
                    {
                        // The record with SourceID "ROOT" is left out, so a page can hold one item
                        // fewer than PageSize while the paging still counts it. ParentItemID is
                        // not set on these items.
                        if (eachFolder.SourceID != "ROOT")
                        {
                            folderItem = new FolderItem(UserEmailID, eachFolder)
                            {
                                ItemID = eachFolder.SourceID,
                                ItemName = eachFolder.Name,
                                Path = eachFolder.Path,
                                ItemDateTime = eachFolder.CreatedOn,
                                IsPartialData = true,
                                FolderType = FolderType.FileSystem
                            };
                            folderItemList.Add(folderItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new ProviderException("Error getting Folder page data", new Error(ErrorCode.ProviderUnknownError, ex));
                }
                return folderItemList;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override Boolean HasNextPage()
            {
                // This also relies on GetPageData having run at least once.
                return CurrentPagedList.Pages.HasNextPage;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override Boolean Initialize(ProviderQuery ProviderQuery)
            {
                this.ProviderQuery = ProviderQuery;
                return true;
            }
        }
    }
}
