/*
 * Registers the .pst files found in a folder and scans them into folder and item records through
 * the injected repository. UpdatePSTFilesToDB marks new or changed files as pending and lists them
 * on the current user. Scan() then takes that list, or falls back to all pending files, and calls
 * Scan(string) for each file that is not yet complete. Scan(string) opens the PST, stores its
 * folder tree through RetriveFolders, then pages every stored folder's messages into file records
 * through RetriveFolderItems, with personalstorage and PSTFilePATh carrying the open file and its
 * path between these calls.
 */
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PrinoVex.Web.Common;
using System.IO;
using PrinoVex.Web.PST.DataProvider.Model;
using PrinoVex.Web.PST.DataProvider;
using PrinoVex.Web.PST.DataProvider.Repositories;

namespace PrinoVex.Web.PST
{
    /// <summary>
    /// Scan One Item or Bulk Items based on Input Parameter
    /// </summary>
    public partial class PSTScanner
    {
        /// <summary>
        /// Handles every read and write here: users, PST file records, folders and items.
        /// </summary>
        readonly IPSTRepository PSTRepository;
        /// <summary>
        /// Initializes the new PSTScanner Classes
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PSTScanner(IPSTRepository pSTRepository)
        {
            PSTFilePATh = string.Empty;
            PSTRepository = pSTRepository;
        }
        /// <summary>
        /// Path of the PST being scanned; it is stamped on every folder and item record so that
        /// records can later be filtered per file.
        /// </summary>
        internal string PSTFilePATh;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdatePSTFilesToDB(string FolderPath)
        {
            //Read all PST File from 
            string[] PSTFiles = Directory.GetFiles(FolderPath,"*.pst");
            if (PSTFiles != null)
            {
                // The user's SourceFileList is replaced on each call, so afterwards it holds only
                // the files that this call added or found changed, and Scan() works from that
                // list.
                var currentUser = PSTRepository.UserRepo.GetCurrentUser();
                currentUser.SourceFileList = new List<PSTFile>();
                foreach (var PSTFile in PSTFiles)
                {
                    // A file already recorded in the "Backup_Default" repository for the user's
                    // SourceEmailID is skipped entirely, whether or not it changed.
                    var DbPSTRepo = new PSTRepository("Backup_Default", currentUser.SourceEmailID);
                    if (DbPSTRepo.PSTFileRepo.Search(pstfile => pstfile.FilePath == PSTFile, "FilePath").FirstOrDefault() == null)
                    {
                        // Files are matched by the exact full path string that Directory.GetFiles
                        // returned.
                        var PSTFileAddOrUpdate = PSTRepository.PSTFileRepo.Search(file => file.FilePath == PSTFile, "FilePath").FirstOrDefault();
                        if (PSTFileAddOrUpdate == null)
                        {
                            var DbRecord = new DataProvider.Model.PSTFile
                            {
                                FilePath = PSTFile,
                                UserID = currentUser.ID
                            };
                            currentUser.ScanCompleted = false; //Here in User instance only to Avoid Serializing List
                            PSTRepository.PSTFileRepo.Insert(DbRecord);
                            currentUser.SourceFileList.Add(DbRecord);
                        }
                        else
                        {
                            // A known file is queued again only when its stored
                            // LastModificationTime differs from the file's current LastWriteTime;
                            // an unchanged file is neither updated nor listed.
                            var filelastmodifiedInformation = new FileInfo(PSTFile);
                            if (PSTFileAddOrUpdate.LastModificationTime != filelastmodifiedInformation.LastWriteTime)
                            {
                                PSTFileAddOrUpdate.ScanCompleted = false;
                                currentUser.ScanCompleted = false; //Here in User instance only to Avoid Serializing List
                                PSTRepository.PSTFileRepo.Update(PSTFileAddOrUpdate);
                                currentUser.SourceFileList.Add(PSTFileAddOrUpdate);
                            }
                        }


                    }
                }
                // The user is saved once after the loop, even when nothing was added, so the
                // freshly replaced SourceFileList is stored either way.
                PSTRepository.UserRepo.Update(currentUser);
            }
        }

        /// <summary>
        /// Scan Work Item
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Scan()
        {

            // After UpdatePSTFilesToDB this is its list of new or changed files; a null list falls
            // back to every stored file still marked incomplete.
            List<PSTFile> PSTFileCollection = PSTRepository.UserRepo.GetCurrentUser().SourceFileList;
            if (PSTFileCollection==null)
            {
                PSTFileCollection= PSTRepository.PSTFileRepo.Search(pstfile => pstfile.ScanCompleted == false, "FilePath").ToList();
            }
            if (PSTFileCollection != null)
            {
                foreach (PSTFile PSTFile in PSTFileCollection)
                {
                    // Completion is checked again for each file, so a file finished by an earlier
                    // call is skipped even if it is still listed.
                    if (!PSTRepository.PSTFileRepo.IsScanCompeted(PSTFile.FilePath))
                    {
                        // Scan(string) either returns true or throws, so a failure ends this loop
                        // and leaves the remaining files unmarked for a later call.
                        if (Scan(PSTFile.FilePath))
                            PSTRepository.PSTFileRepo.MarkScanCompeted(PSTFile.FilePath);
                    }
                }
            }
            // Always true when the method returns; failures surface only as exceptions.
            return true;

        }

        /// <summary>
        /// Scan Work Item
        /// </summary>
        /// 
        internal long currentFolderID;
        /// <summary>
        /// The PST open for the current Scan(string) call; RetriveFolders and RetriveFolderItems
        /// read it, and the finally block disposes and clears it.
        /// </summary>
        PersonalStorage personalstorage;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Scan(string PSTFilePath)
        {
            bool isScanCompleted = false;
            int FolderItemCount = 0;
            List<FolderInfo> RootSubFolders = new List<FolderInfo>();
            List<FilesystemFolder> IncompleteFiSyFoderScanInfo = new List<FilesystemFolder>();
            // Set before the file is opened, so every record written during this scan carries the
            // file path.
            PSTFilePATh = PSTFilePath;
            try
            {
                personalstorage = PersonalStorage.FromFile(PSTFilePath);
                 // Folders directly under the root are the starting point; RetriveFolders recurses
                 // below them.
                 RootSubFolders = personalstorage.RootFolder.GetSubFolders();
                
                if (RootSubFolders != null)
                    RetriveFolders(RootSubFolders);

                //Get All Subfolder Files Count and Insert based on the Information
                IncompleteFiSyFoderScanInfo = PSTRepository.FolderRepo.GetAll().Where(f => f.PSTFile == PSTFilePath).ToList();
                // The folder list comes from the repository, filtered by this file's path, so it
                // also includes folders stored by earlier scans of the same file.
                if (IncompleteFiSyFoderScanInfo.Count > 0)
                {
                    foreach (FilesystemFolder folder in IncompleteFiSyFoderScanInfo)
                    {
                        FolderInfo FSFinfo = null;
                        // A stored folder that can no longer be found in the PST, whether the
                        // lookup throws or returns null, is skipped instead of failing the whole
                        // scan.
                        try
                        {
                            FSFinfo = personalstorage.GetFolderById(folder.SourceID);
                        }
                        catch (Exception)
                        {
                        }
                        if (FSFinfo == null)
                            continue;
                        // Empty folders are skipped; the content count also bounds the paging in
                        // RetriveFolderItems.
                        FolderItemCount = FSFinfo.ContentCount;
                        if (FolderItemCount > 0)
                            RetriveFolderItems(FSFinfo, folder.ID, FolderItemCount);
                    }

                }

                isScanCompleted = true;

            }
            catch (Exception ex)
            {
                // Any error, including ones the helpers already wrapped, becomes a
                // ProviderException; the finally block still closes the file.
                throw new ProviderException("Error while Scanning the file : ", new Error(ErrorCode.DatabaseOperationFailure,ex));
            }
            finally
            {
                // Runs on success and on failure, so the file is released and the next
                // Scan(string) call starts with no leftover storage.
                if (personalstorage != null)
                {
                    personalstorage.Dispose();
                    personalstorage = null;
                }
            }
            return isScanCompleted;
        }


        /// <summary>
        /// Reads a folder's messages in pages of 100 and stores each one as a FilesystemFile under
        /// the folder's record ID, skipping entries that are already stored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void RetriveFolderItems(FolderInfo Folder, long ParentId, int FolderItemCount)
        {
            int InitalItemIndex = 0;
            int increment = 100;
            DataProvider.Model.ItemType itemType;
            // Declared outside the loop, but both branches assign it before use, so each item gets
            // its own date.
            DateTime time = DateTime.MinValue;
            try
            {
                // Same container-class mapping as RetriveFolders, so items carry their folder's
                // type.
                switch (Folder.ContainerClass)
                {
                    case "IPF.Appointment":
                        itemType = DataProvider.Model.ItemType.Calendar;
                        break;
                    case "IPF.Contact":
                        itemType = DataProvider.Model.ItemType.Contact;
                        break;
                    case "":
                    case "IPF.Note":
                    case "IPF.NOTE":
                    case "IPF.Note.OutlookHomepage":
                        itemType = DataProvider.Model.ItemType.Email;
                        break;
                    default:
                        itemType = DataProvider.Model.ItemType.Other;
                        break;
                }

                var lstfolders = Folder.GetContents(InitalItemIndex, increment);
                while (lstfolders != null)
                {
                    foreach (MessageInfo fit in lstfolders)
                    {
                        // Distribution lists are left out of the stored items.
                        if (fit.MessageClass == "IPM.DistList")
                        {
                            continue;
                        }
                        DateTime CreatedOn = DateTime.MinValue;
                        DateTime ModifiedOn = DateTime.MinValue;

                        if (itemType == DataProvider.Model.ItemType.Calendar)
                        {
                            // Calendar items are converted to MapiCalendar so that StartDate can
                            // serve as the item date; an item that does not convert makes the cast
                            // throw, which ends this folder's read with a ProviderException.
                            var calendar = (MapiCalendar)personalstorage.ExtractMessage(fit.EntryIdString).ToMapiMessageItem();
                            time = calendar.StartDate;
                            // If the property lookup yields null, Convert.ToDateTime(null) gives
                            // DateTime.MinValue.
                            CreatedOn = Convert.ToDateTime(calendar.Properties[MapiPropertyTag.PR_CREATION_TIME]?.GetValue());
                            ModifiedOn = Convert.ToDateTime(calendar.Properties[MapiPropertyTag.PR_LAST_MODIFICATION_TIME]?.GetValue());
                        }
                        else
                        {
                            var message = personalstorage.ExtractMessage(fit.EntryIdString);
                            CreatedOn = Convert.ToDateTime(message.Properties[MapiPropertyTag.PR_CREATION_TIME]?.GetValue());
                            ModifiedOn = Convert.ToDateTime(message.Properties[MapiPropertyTag.PR_LAST_MODIFICATION_TIME]?.GetValue());
                            // A sent or received message takes its submit time as the item date,
                            // or its delivery time when the submit time is MinValue; an unsent
                            // message uses its creation time.
                            if (!message.Flags.HasFlag(MapiMessageFlags.MSGFLAG_UNSENT))
                                time = message.ClientSubmitTime != DateTime.MinValue ? message.ClientSubmitTime : message.DeliveryTime;
                            else
                                time = CreatedOn;
                        }

                        // Path is the folder's full path rather than a per-item path, and ParentID
                        // links the item to its folder record.
                        var FilSysItem = new FilesystemFile
                        {
                            SourceID = fit.EntryIdString,
                            Name = fit.Subject,
                            ParentID = ParentId,
                            Path = Folder.RetrieveFullPath(),
                            ItemType = itemType,
                            CreatedOn = CreatedOn,
                            ModifiedOn = ModifiedOn,
                            PSTFile = PSTFilePATh,
                            ItemDateTime = time
                        };
                        // Deduplicating by entry ID keeps rescans from adding copies; an existing
                        // record is not updated with newer dates.
                        if (PSTRepository.FileRepo.GetExists(file => file.SourceID == FilSysItem.SourceID) == false)
                        {
                            PSTRepository.FileRepo.Insert(FilSysItem);
                        }
                    }
                    InitalItemIndex += increment;
                    // Example: with FolderItemCount 250, pages start at 0, 100 and 200; after the
                    // third page the index is 300, which is at least 250, so the loop ends.
                    // Exactly 100 items give one page, and a null page also ends the loop.
                    if (FolderItemCount <= InitalItemIndex)
                        break;
                    lstfolders = Folder.GetContents(InitalItemIndex, increment);
                }
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error while retrieving folder items  : ", new Error(ErrorCode.DatabaseOperationFailure,ex));
            }
        }
    }
}
