/*
 * Holds per-resource settings and builds synthetic well-known folders. A WellKnownFolder makes a
 * FolderItem whose ID joins the workload and the folder kind, then finds the mapped Folder with
 * that ID in a given list.
 */
namespace PrinoVex.Web.ExecutionHandler {
    using PrinoVex.Web.Common;
    using PrinoVex.Web.DataProvider.Model;
    using PrinoVex.Web.DataProvider.Model.Master;
    using PrinoVex.Web.DataProvider.Model.Resource;
    using PrinoVex.Web.ExecutionHandler.Events;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class ResourceSettings {
        public String ResourceName { get; set; }
        public String DBRelativePath { get; set; }
    }

    public class WellKnownFolder {
        public const String ROOT_FOLDERID = "ROOT";
        public const String DRIVE_FOLDER = "Drive";

        public readonly FolderItem Folder;

        public readonly WorkLoadType WorkLoadType;

        public WellKnownFolder(String UserEmailID, WorkLoadType WorkLoadType, WellKnownFolderSupported WellKnownFolder) {
            this.WorkLoadType = WorkLoadType;
            // Example: Office365Email with ArchiveEmail gives the ID "Office365Email_ArchiveEmail"
            // and the name "ArchiveEmail". GetWellKnownFolderReference matches on this ID.
            String folderID = WorkLoadType.ToString() + "_" + WellKnownFolder.ToString();
            String folderName = WellKnownFolder.ToString();
            // Both timestamps are taken at construction, so two instances for the same folder
            // differ here.
            Folder = new FolderItem(UserEmailID, null) {
                ItemName = folderName,
                ItemID = folderID,
                ParentItemID = ROOT_FOLDERID,
                IsMakedForExecution = false,
                ItemCreatedDateTime = DateTime.Now.ToUniversalTime(),
                ItemDateTime = DateTime.Now.ToUniversalTime()
            };

            // Workloads without a case keep whatever FolderType a new FolderItem starts with.
            switch (WorkLoadType) {
                case WorkLoadType.Gmail:
                    Folder.FolderType = FolderType.Label;

                    break;
                case WorkLoadType.Office365Email:
                    Folder.FolderType = FolderType.MailFolder;
                    // Only these two Office365Email kinds lose the ROOT parent; every other kind
                    // stays under ROOT.
                    if (WellKnownFolder == WellKnownFolderSupported.ArchiveEmail || WellKnownFolder == WellKnownFolderSupported.LowPriorityEmail) {
                        Folder.ParentItemID = null;
                    }
                    break;
                case WorkLoadType.Drive:
                    Folder.FolderType = FolderType.DriveFolder;
                    break;
                case WorkLoadType.OneDrive:
                    Folder.FolderType = FolderType.OneDriveFolder;
                    break;
            }
        }

        /// <summary>
        /// Returns null when no entry has both the same ID and workload; a null FolderList makes
        /// FirstOrDefault throw.
        /// </summary>
        public Folder GetWellKnownFolderReference(List<Folder> FolderList) {
            return FolderList.FirstOrDefault(f =>
                f.SourceID == Folder.ItemID &&
                f.WorkLoadType == this.WorkLoadType);
        }

        /// <summary>
        /// Builds a fresh instance on each call; nothing is cached.
        /// </summary>
        public static WellKnownFolder GetWellKnownFolder(String UserEmailID, WorkLoadType WorkLoadType, WellKnownFolderSupported WellKnownFolder) {

            return new WellKnownFolder(UserEmailID, WorkLoadType, WellKnownFolder);
        }
    }
}
