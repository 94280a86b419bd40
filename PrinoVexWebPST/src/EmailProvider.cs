/*
 * Moves email and folders between PST files and the PST repository in both directions. Reads look
 * up a repository file entry by source ID, pull the MAPI message out of the PST that entry names,
 * and rebuild it as an EWS EmailMessage with MIME content, flags, categories, reminder and
 * importance. Query reads hand paging to item and folder iterators. Writes put a MAPI message into
 * the folder found through the repository and add to the running PST size. Folder writes create or
 * reuse PST folders, then insert or update their repository records and the cached
 * DestinationFolderList. Each write calls LogOnPSTStore first whenever personalStorage is null.
 */
using Aspose.Email.Mapi;
using Microsoft.Exchange.WebServices.Data;
using PrinoVex.Web.Common;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using WS = Microsoft.Exchange.WebServices.Data;
using PrinoVex.Web.PST.DataProvider.Model;

namespace PrinoVex.Web.PST
{
    public class EmailProvider : PSTBaseProvider<EmailItem>, IEmailProvider<EmailItem>
    {
        /// <summary>
        /// Guards switching personalStorage and extracting messages in the single-item Read, so two
        /// readers cannot change the open store while the other is extracting.
        /// </summary>
        private readonly object lockObject;

        public EmailProvider() : base() => this.lockObject = new object();

        /// <summary>
        /// Folders go through ConvertFolderItem. Files become a lightweight EmailItem whose subject
        /// is the entry name and whose size is 0, with no message content loaded. Any other entity
        /// type, or a TItem the result can't be cast to, returns null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override TItem ConvertToItem<TItem>(FileEntity Item, bool IsPartialData = true)
        {
            object convertedItem = null;
            if (typeof(FilesystemFolder) == Item.GetType())
            {
                convertedItem = ConvertFolderItem(Item);
            }
            else if (typeof(FilesystemFile) == Item.GetType())
            {
                var email = new EmailMessage(new ExchangeService());
                email.Subject = Item.Name;
                // The parent's source ID comes from the folder record with the file's numeric
                // ParentID, so the result refers to the parent by source ID and not by repository
                // key.
                string parentItemId = PSTRepository.FolderRepo.GetByID(Item.ParentID).SourceID;
                convertedItem = new EmailItem(UserEmailID, email)
                {
                    ItemID = Item.SourceID,
                    ThreadID = Item.SourceID,
                    ParentItemID = parentItemId,
                    SizeEstimate = 0,
                    ItemName = Item.Name
                };
            }
            return convertedItem as TItem;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ItemType GetPSTDocumentType()
        {
            return ItemType.Email;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EmailItem Read(ProviderSelect ProviderSelect)
        {
            EmailItem emailItem = null;
            WS.EmailMessage email = null;
            MapiMessage message = null;
            MemoryStream emlStream = null;
            DateTime submittedOn = DateTime.MinValue;
            try
            {
                if (string.IsNullOrEmpty(ProviderSelect.ItemID))
                    throw new InvalidArguementException("The ItemID for the invocation is either Null or Empty");
                FilesystemFile fileSystemfile = PSTRepository.FileRepo.GetBySourceID(ProviderSelect.ItemID);
                if (fileSystemfile != null)
                {
                    // Opening and extracting both happen under the lock. LogOnPSTStore is called
                    // with the entry's PST file when no store is open yet, or when FilePath
                    // differs from that file.
                    lock (this.lockObject)
                    {
                        if (personalStorage == null)
                        {
                            LogOnPSTStore(fileSystemfile.PSTFile);
                        }
                        else if (FilePath != fileSystemfile.PSTFile)
                        {
                            LogOnPSTStore(fileSystemfile.PSTFile);
                        }

                        message = personalStorage.ExtractMessage(fileSystemfile.SourceID);
                    }
                    // From here on the code uses only the extracted message, so the rest of the
                    // conversion runs outside the lock.
                    emlStream = new MemoryStream();
                    message.Save(emlStream, new Aspose.Email.EmlSaveOptions(Aspose.Email.MailMessageSaveType.EmlFormat));
                    email = new WS.EmailMessage(new ExchangeService());
                    if (!string.IsNullOrEmpty(message.Subject))
                        email.Subject = message.Subject;
                    email.MimeContent = new MimeContent("UTF-8", emlStream.ToArray());
                    if (message.Flags.HasFlag(MapiMessageFlags.MSGFLAG_READ))
                        email.IsRead = true;
                    else
                        email.IsRead = false;
                    // Drafts keep submittedOn at MinValue, so ItemDateTime below falls back to the
                    // repository entry's CreatedOn.
                    if (!message.Flags.HasFlag(MapiMessageFlags.MSGFLAG_UNSENT))
                        submittedOn = message.ClientSubmitTime;
                    if (message.Categories != null)
                        email.Categories = new StringList(message.Categories);
                    var followupOptions = FollowUpManager.GetOptions(message);
                    email.Flag = new WS.Flag();
                    // Only the exact request text "Follow up" marks the item Flagged. A completed
                    // follow-up then overrides either state with Complete. For example, "Follow
                    // up" with IsCompleted true ends as Complete.
                    if (followupOptions.FlagRequest == "Follow up")
                        email.Flag.FlagStatus = ItemFlagStatus.Flagged;
                    else
                        email.Flag.FlagStatus = ItemFlagStatus.NotFlagged;
                    if (followupOptions.IsCompleted)
                        email.Flag.FlagStatus = ItemFlagStatus.Complete;
                    // MinValue means the date is not set, so each date is copied only when
                    // present. A reminder time also switches IsReminderSet on.
                    if (followupOptions.DueDate != DateTime.MinValue)
                        email.Flag.DueDate = followupOptions.DueDate;
                    if (followupOptions.StartDate != DateTime.MinValue)
                        email.Flag.StartDate = followupOptions.StartDate;
                    if (followupOptions.ReminderTime != DateTime.MinValue)
                    {
                        email.IsReminderSet = true;
                        email.ReminderDueBy = followupOptions.ReminderTime;
                    }
                    // Low is the default for a missing, non-integer or out-of-range PR_IMPORTANCE.
                    // The switch maps 0 to Low, 1 to Normal and 2 to High, so a stored value of 5
                    // stays Low.
                    email.Importance = WS.Importance.Low;
                    var importanceValue = message.Properties[MapiPropertyTag.PR_IMPORTANCE].GetValue();
                    if (importanceValue is int)
                    {
                        switch ((int)importanceValue)
                        {
                            case 0:
                                email.Importance = WS.Importance.Low;
                                break;
                            case 1:
                                email.Importance = WS.Importance.Normal;
                                break;
                            case 2:
                                email.Importance = WS.Importance.High;
                                break;
                            default:
                                break;
                        }
                    }
                    emailItem = new EmailItem(UserEmailID, email)
                    {
                        ItemID = fileSystemfile.SourceID,
                        ThreadID = message.Headers.Contains("References") ? message.Headers["References"] : message.Headers["Message-ID"],
                        ParentItemID = ProviderSelect.ParentID,
                        ItemName = message.Subject,
                        ItemDateTime = (submittedOn != DateTime.MinValue) ? submittedOn : fileSystemfile.CreatedOn,
                        IsDraft = message.Flags.HasFlag(MapiMessageFlags.MSGFLAG_UNSENT),
                        IsRead = email.IsRead,
                        SizeEstimate = message.Properties[MapiPropertyTag.PR_MESSAGE_SIZE].GetLong()
                    };
                }
                else
                {
                    // This throw sits inside the try, so the catch below wraps it again. Callers
                    // see "Error reading email" with this exception as the inner error.
                    throw new ProviderException("Mail entry not found in PST repository", new Error(ErrorCode.UnknownError, new System.Exception()));
                }
            }
            catch (System.Exception e)
            {
                throw new ProviderException("Error reading email", new Error(ErrorCode.UnknownError, e));
            }
            return emailItem;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<EmailItem> Read(ProviderQuery ProviderQuery)
        {
            var iterator = new ItemIterator(this);
            iterator.Initialize(ProviderQuery);
            return iterator;
        }

        /// <summary>
        /// Unlike the single email Read, a folder missing from the repository returns null instead
        /// of throwing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            Microsoft.Graph.MailFolder folder = null;
            FolderItem folderItem = null;
            if (string.IsNullOrEmpty(ProviderSelect.ItemID))
                throw new InvalidArguementException("The ItemID for the invocation is either Null or Empty");
            FilesystemFolder fileSystemFolder = PSTRepository.FolderRepo.GetByID(ProviderSelect.ItemID);
            if (fileSystemFolder != null)
            {
                folder = new Microsoft.Graph.MailFolder
                {
                    Id = fileSystemFolder.SourceID,
                    ParentFolderId = fileSystemFolder.ParentID.ToString(),
                    DisplayName = fileSystemFolder.Name
                };
                folderItem = new FolderItem(UserEmailID, folder)
                {
                    ItemID = folder.Id,
                    ParentItemID = folder.ParentFolderId,
                    ItemName = folder.DisplayName,
                    FolderType = FolderType.EmailFolder
                };
            }
            return folderItem;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            var iterator = new FolderIterator(this);
            iterator.Initialize(ProviderQuery);
            return iterator;
        }

        /// <summary>
        /// Puts a MAPI message (Item.Item must be a MapiMessage) into the destination PST. The
        /// result carries the new entry ID, or null when no target folder was found.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EmailItem Write(EmailItem Item)
        {
            string id = null;
            EmailItem emailItem = null;
            MapiMessage message;
            FilesystemFolder existingFolder = null; 
            Aspose.Email.Storage.Pst.FolderInfo personalStorageFolder = null;

            try
            {
                if (personalStorage == null)
                {
                    LogOnPSTStore(FilePath);
                }

                ValidateWriteItem(Item);
                message = (Aspose.Email.Mapi.MapiMessage)Item.Item;

                // LockCurrentPST covers the size check, the counter, folder lookup and the add, so
                // concurrent writers see a consistent PST.
                lock (LockCurrentPST)
                {
                    ValidatePSTSizeBeforeWrite(Item.SizeEstimate);
                    ItemCounter++;
                    if (Item.ParentItemID != null)
                    {
                        // Finds the folder record created by WriteFolder for this parent's source
                        // ID, if there is one.
                        existingFolder = PSTRepository.FolderRepo.Search(x => x.SourceID == Item.ParentItemID, "Name", false).FirstOrDefault();
                    }

                    if (existingFolder != null)
                    {
                        personalStorageFolder = personalStorage.GetFolderById(existingFolder.DestinationID);
                    }
                    else
                    {
                        // With no repository record, the parent ID is used as the name of a
                        // subfolder directly under the PST root.
                        personalStorageFolder = personalStorage.RootFolder.GetSubFolder(Item.ParentItemID);
                    }
                    try
                    {
                        if (personalStorageFolder != null)
                        {
                            id = personalStorageFolder.AddMessage(message);
                        }

                    }
                    catch (System.Exception)
                    {
                        id = personalStorageFolder.AddMapiMessageItem(message);
                    }
                }

                if (id != null)
                {
                    emailItem = new EmailItem(UserEmailID, id)
                    {
                        ItemID = id,
                        ItemName = Item.ItemName,
                        Path = "" + FilePath + "\\" + Item.Path,
                        ParentItemID = Item.ParentItemID,
                        ItemDateTime = Item.ItemDateTime,
                        ThreadID = Item.ThreadID,
                        WarningErrors = Item.WarningErrors
                    };
                    // The size is added only after a successful add. A 2048-byte estimate raises
                    // CurrentpstFileSize by 2048 for the next ValidatePSTSizeBeforeWrite.
                    CurrentpstFileSize += Item.SizeEstimate;
                }
            }
            catch (System.Exception e)
            {
                throw new ProviderException("Error creating Email", new Error(ErrorCode.UnknownError, e));
            }
            return emailItem;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem WriteFolder(FolderItem Item)
        {
            Aspose.Email.Storage.Pst.FolderInfo folder = null;
            FolderItem folderItem = null;
            long parentID = 0;
            string folderPath = null;

            try
            {
                if (personalStorage == null)
                {
                    LogOnPSTStore(FilePath);
                }

                // Runs before any DestinationFolderList lookup below.
                GetExistingPSTFoldersList();
                // A root folder is looked up by name under the PST root and never created here.
                // Its repository record gets the source ID, and folder stays null, so the block at
                // the end leaves this result in place.
                if (Item.IsRootFolder)
                {
                    var root = personalStorage.RootFolder.GetSubFolder(Item.ItemName);
                    var destinationFolder = DestinationFolderList.FirstOrDefault(f => f.Name == Item.ItemName && f.ItemType == ItemType.Email);
                    destinationFolder.SourceID = Item.ItemID;
                    PSTRepository.FolderRepo.Update(destinationFolder);
                    DestinationFolderList.Where(f => f.Name == Item.ItemName && f.ItemType == ItemType.Email)
                        .Select(f => f = destinationFolder);
                    folderPath = root.RetrieveFullPath();
                    // Drops everything up to and including the first backslash, so "Top\Inbox\Sub"
                    // becomes "Inbox\Sub". A path without a backslash gives IndexOf -1, so the
                    // whole path is kept.
                    folderPath = folderPath.Substring(folderPath.IndexOf('\\') + 1);
                    folderItem = new FolderItem(UserEmailID, root)
                    {
                        ItemID = root.EntryIdString,
                        ItemName = root.DisplayName,
                        Path = folderPath,
                        ParentItemID = Item.ParentItemID,
                        FolderType = FolderType.EmailFolder
                    };

                }
                else
                {
                    // A child folder is added under the destination folder of its parent's record,
                    // and that record's repository ID becomes the ParentID.
                    if (Item.ParentItemID != null)
                    {
                        var parentFolder = DestinationFolderList.FirstOrDefault(f => f.SourceID == Item.ParentItemID && f.ItemType == ItemType.Email);
                        var parentId = parentFolder?.DestinationID;
                        folder = personalStorage.GetFolderById(parentId).AddSubFolder(Item.ItemName);
                        parentID = parentFolder.ID;
                    }
                    else if (personalStorage.RootFolder.GetSubFolder(Item.ItemName) == null)
                    {
                        folder = personalStorage.RootFolder.AddSubFolder(Item.ItemName, null);
                    }
                    else
                    {
                        folder = personalStorage.RootFolder.GetSubFolder(Item.ItemName);
                    }
                    folderPath = folder?.RetrieveFullPath();
                    folderPath = folderPath?.Substring(folderPath.IndexOf('\\') + 1);
                    // parentID stays 0 for top-level folders. The record links the source folder
                    // ID to the PST folder's entry ID, which Write later resolves through
                    // GetFolderById.
                    var filesystemFolder = new FilesystemFolder
                    {
                        SourceID = Item.ItemID,
                        Name = Item.ItemName,
                        Path = folderPath,
                        ItemType = ItemType.Email,
                        DestinationID = folder.EntryIdString,
                        ParentID = parentID
                    };
                    // Keyed on SourceID, so writing the same source folder twice updates its
                    // record instead of inserting a second one.
                    if (!PSTRepository.FolderRepo.GetExists(file => file.SourceID == filesystemFolder.SourceID))
                    {
                        PSTRepository.FolderRepo.Insert(filesystemFolder);
                    }
                    else
                    {
                        PSTRepository.FolderRepo.Update(filesystemFolder);
                    }

                    // A new source folder is added to the cached list so later child folders in
                    // this run can find their parent.
                    if (DestinationFolderList.FirstOrDefault(f => f.SourceID == Item.ItemID) != null)
                    {
                        DestinationFolderList.Where(f => f.Name == Item.ItemName && f.ItemType == ItemType.Email)
                            .Select(f => f = filesystemFolder);
                    }
                    else
                    {
                        DestinationFolderList.Add(filesystemFolder);
                    }
                }

            }
            catch (System.Exception e)
            {
                throw new ProviderException("Error creating folder", new Error(ErrorCode.UnknownError, e));
            }
            // Only the non-root path sets folder, so only that path builds its result here.
            if (folder != null)
            {
                folderItem = new FolderItem(UserEmailID, folder)
                {
                    ItemID = folder.EntryIdString,
                    ItemName = folder.DisplayName,
                    Path = folderPath,
                    ParentItemID = Item.ParentItemID,
                    FolderType = FolderType.EmailFolder
                };
            }
            return folderItem;
        }
    }
}
