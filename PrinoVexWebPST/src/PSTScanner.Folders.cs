/*
 * Walks a PST file's folder tree and stores each folder as a FilesystemFolder record, mapping its
 * container class to an item type and linking it to its parent's stored ID. RetriveFolders
 * recurses depth-first and reads the personalstorage and PSTFilePATh fields, so it only works
 * while Scan(string) has a PST open. SetParentFolderID, with GetParentFolder, recomputes parent
 * links from stored paths instead of entry IDs. GetUserDatabasePath builds a per-user file path
 * under the application data folder.
 */
using Aspose.Email.Storage.Pst;
using PrinoVex.Web.Common;
using PrinoVex.Web.PST.DataProvider.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PrinoVex.Web.PST.DataProvider.Repositories;


namespace PrinoVex.Web.PST
{
    /// <summary>
    /// Scan One Item or Bulk Items based on Input Parameter
    /// </summary>
    public partial class PSTScanner
    {

        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<FolderInfo> RetriveFolders(List<FolderInfo> FolderList)
        {


            // Shared across iterations, but each folder reassigns it below, so no value carries
            // over from a sibling.
            long ParentFolderID = 0;

            try
            {
                var RootFolder = personalstorage.GetPredefinedFolder(StandardIpmFolder.Root);

                foreach (var Folder in FolderList)
                {

                    // The root folder gets no record of its own, so any list entry matching it is
                    // skipped.
                    if (Folder.EntryIdString == RootFolder.EntryIdString)
                    {
                        continue;
                    }
                    DataProvider.Model.ItemType itemType;
                    // An empty container class counts as email, as do both spellings of IPF.Note;
                    // any class not listed becomes Other.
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
                        case "IPF.Note.OutlookHomepage":
                        case "IPF.NOTE":
                            itemType = DataProvider.Model.ItemType.Email;
                            break;
                        default:
                            itemType = DataProvider.Model.ItemType.Other;
                            break;
                    }
                    var ParentfolderPath = personalstorage.GetParentFolder(Folder.EntryIdString);
                    // A folder is inserted before its subfolders are visited, so a child's parent
                    // record is normally already stored; when no record matches, as for folders
                    // directly under the root, the parent ID falls back to 0.
                    var ParentFolder = PSTRepository.FolderRepo.GetBySourceID(ParentfolderPath.EntryIdString);

                    if (ParentFolder != null)
                    {
                        ParentFolderID = ParentFolder.ID;
                    }
                    else
                    {
                        ParentFolderID = 0;
                    }
                    FilesystemFolder filesystemFolder = new FilesystemFolder()
                    {
                        SourceID = Folder.EntryIdString,
                        Name = Folder.DisplayName,
                        Path = Folder.RetrieveFullPath(),
                        ItemType = itemType,
                        ParentID = ParentFolderID,
                        PSTFile = PSTFilePATh
                    };
                    // Inserts only when no record has this entry ID, so rescanning the same PST
                    // leaves folders that are already stored as they were.
                    if (PSTRepository.FolderRepo.GetExists(DBfolder => DBfolder.SourceID == filesystemFolder.SourceID) == false)
                    {
                        PSTRepository.FolderRepo.Insert(filesystemFolder);
                    }

                    if (Folder.HasSubFolders)
                    {
                        var childSubFolders = Folder.GetSubFolders();
                        // The returned list is discarded; the recursive call's only effect is its
                        // inserts.
                        RetriveFolders(childSubFolders);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one already wrapped by a deeper recursive call, is
                // wrapped again as a ProviderException with DatabaseOperationFailure.
                throw new ProviderException("Error while retrieving folder items : ", new Error(ErrorCode.DatabaseOperationFailure,ex));
            }
            return FolderList;
        }



        /// <summary>
        /// Recomputes ParentID for every folder in the collection from its path, using 0 when no
        /// folder in the same collection has the parent path, then saves the whole collection in
        /// one Update call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetParentFolderID(List<FilesystemFolder> FileSystemFolderCollection)
        {
            try
            {
                foreach (FilesystemFolder fs in FileSystemFolderCollection)
                {
                    FilesystemFolder parent = GetParentFolder(fs, FileSystemFolderCollection);
                    fs.ParentID = parent == null ? 0 : parent.ID;
                }
                PSTRepository.FolderRepo.Update(FileSystemFolderCollection);
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error while UpdateParentFolder : ", new Error(ErrorCode.DatabaseOperationFailure,ex));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private FilesystemFolder GetParentFolder(FilesystemFolder FilesystemFolder, List<FilesystemFolder> ScanCompletedFolders)
        {
            // Example: the path "Top\Inbox\Sub" gives the parent path "Top\Inbox", and the first
            // folder in the list with exactly that path is returned; a path with no backslash, or
            // with one only at index 0, yields null.
            var LastIndex = FilesystemFolder.Path.LastIndexOf("\\");

            if (LastIndex > 0)
            {
                var ParentPath = FilesystemFolder.Path.Substring(0, LastIndex);
                return ScanCompletedFolders.FirstOrDefault(folder => folder.Path == ParentPath);
            }
            return null;
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        string GetUserDatabasePath(string DomainName, string UserEmail, string FileName)
        {
            var UserFolderpath = Helper.GetAppDataDomainUserPath(DomainName, UserEmail);
            if (!System.IO.Directory.Exists(UserFolderpath))
            {
                System.IO.Directory.CreateDirectory(UserFolderpath);
            }
            return UserFolderpath + "\\" + UserEmail + FileName + "_Serialize.txt";
        }

    }
}
