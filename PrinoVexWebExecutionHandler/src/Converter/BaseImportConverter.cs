/*
 * Turns a source folder item into the folder object its import destination needs. Email folders
 * become Gmail labels or Microsoft Graph or EWS mail folders, and document folders become Google
 * Drive folder files or Graph drive items. Convert picks a builder from the folder type and the
 * email module's DestinationExportMode. Each builder looks up converterParam.Folders, the mappings
 * already recorded from source folders to destination folders, to find the parent and work out the
 * name and path. A parent with no recorded mapping leaves the result at top level. Name and path
 * limits from the module settings cause names to be trimmed or the folder to fall back to the
 * root, and every failure is rethrown as a ConvertException with EMAIL_FOLDER_CONVERT_FAILED.
 */
using Google.Apis.Gmail.v1.Data;
using log4net;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using static PrinoVex.Web.Common.Constants;
using EAFolder = Microsoft.Exchange.WebServices.Data.Folder;
using File = Google.Apis.Drive.v3.Data.File;
using FolderType = PrinoVex.Web.Common.FolderType;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    public class BaseImportConverter : BaseConverter
    {
        /// <summary>
        /// Every call on this instance shares this counter. Each collision after trimming takes the
        /// current value and then raises it, so suffixes keep climbing across all folders (_1, then
        /// _2 and so on) instead of restarting for each name.
        /// </summary>
        int increamentalcount = 1;
        /// <summary>
        /// Regex character class used only in the Windows Live Horizon drive branch; every
        /// character it matches is replaced with ReplaceString.
        /// </summary>
        string InvalidCharacterSet = "[*:<>\u001C\u001C?\u001C\u001C/|\"#%,\t\r]";
        string ReplaceString = "_";
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override Common.FolderItem Convert(Common.FolderItem SourceFolderItem, ConverterParam converterParam)
        {
            Common.FolderItem DestinationFolderItem = null;
            // Folder types other than Email and Document match no case and return null.
            switch (SourceFolderItem.FolderType)
            {
                case FolderType.Email:                    
                    // Any destination mode other than GoogleWorkSpace goes to the Office 365
                    // builder.
                    if (converterParam.ModuleSettings.Email.DestinationExportMode == Common.ExportMode.GoogleWorkSpace)
                    {
                        DestinationFolderItem = GetGsuiteFolder(SourceFolderItem, converterParam);
                    }
                    else
                    {
                        DestinationFolderItem = Getoffice365Folder(SourceFolderItem, converterParam);
                    }
                    break;
                case FolderType.Document:
                    // Document folders use the same email DestinationExportMode setting to choose
                    // their branch inside OperateDriveFolder.
                    DestinationFolderItem = OperateDriveFolder(SourceFolderItem, converterParam);
                    break;
            }
            return DestinationFolderItem;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Common.FolderItem GetGsuiteFolder(Common.FolderItem SourceFolderItem, ConverterParam converterParam)
        {
            Common.FolderItem DestinationFolderItem = null;
            StringBuilder path = new StringBuilder(1024);
            string lablType = null;
            DataProvider.Model.Resource.Folder parentFolder = null;
            string SourceFolderName = null;
            string ParentFolder = null;
            try
            {
                SourceFolderName = SourceFolderItem.ItemName;                
                // Only names longer than MaxFolderNameLength are trimmed and checked for a
                // collision. A trimmed name equal to another source folder's DestinationName gets
                // a "_n" suffix, while shorter names are never checked.
                if (SourceFolderName.Length > converterParam.ModuleSettings.Email.MaxFolderNameLength)
                {
                    SourceFolderName = Common.Helper.TrimFolderName(SourceFolderName, converterParam.ModuleSettings.Email.MaxFolderNameLength);
                    var FolderExists = converterParam.Folders.FirstOrDefault(f => f.DestinationName == SourceFolderName);
                    if (FolderExists != null && FolderExists.SourceID != SourceFolderItem.ItemID)
                    {
                        SourceFolderName = SourceFolderName + "_" + increamentalcount.ToString();
                        increamentalcount++;
                    }
                }
                // The label path built below puts "/" between levels, so a slash inside one name
                // is replaced to keep it from reading as an extra level.
                if (SourceFolderName.Contains("/"))
                {
                    SourceFolderName = SourceFolderName.Replace("/", "_");
                }
                if (SourceFolderItem.ParentItemID != null)
                {
                    parentFolder = converterParam.Folders.FirstOrDefault(f => f.SourceID == SourceFolderItem.ParentItemID);
                    // Walks up from the direct parent and prepends each ancestor's name, stepping
                    // to the next ancestor by matching its DestinationParentID against
                    // DestinationID. For example, parent "B" whose destination parent is "A"
                    // yields the prefix "A/B/". The walk stops at an ancestor with no
                    // DestinationParentID or one whose parent is not in Folders.
                    while (parentFolder != null)
                    {
                        if (!string.IsNullOrEmpty(parentFolder.DestinationName))
                        {
                            path.Insert(0, parentFolder.DestinationName + "/");
                        }
                        else
                        {
                            // An ancestor with no DestinationName yet stands in with its source
                            // name, trimmed to the same length limit.
                            ParentFolder = parentFolder.SourceName;
                            if (ParentFolder.Length > converterParam.ModuleSettings.Email.MaxFolderNameLength)
                            {
                                ParentFolder = Common.Helper.TrimFolderName(ParentFolder, converterParam.ModuleSettings.Email.MaxFolderNameLength);
                            }
                            path.Insert(0, ParentFolder + "/");
                        }
                        parentFolder = string.IsNullOrEmpty(parentFolder.DestinationParentID) ? null : converterParam.Folders.FirstOrDefault(f => f.DestinationID == parentFolder.DestinationParentID);
                    }
                    // Only the ancestor prefix is measured, before this folder's name is appended.
                    // If it is over MaxPathLength, the prefix is dropped and the label is created
                    // at top level under its own name.
                    if (path.Length > converterParam.ModuleSettings.Email.MaxPathLength)
                    {
                        parentFolder = null;
                        path.Length = 0;
                    }
                }
                
                // A folder whose parent is not mapped and whose lower-cased name is in
                // GSUITE_SYSTEM_FOLDERS gets a leading underscore, so a source "Inbox" becomes the
                // label "_Inbox". A folder whose prefix was dropped for length still has a mapped
                // parent, so it is not prefixed.
                if (converterParam.Folders.FirstOrDefault(f => f.SourceID == SourceFolderItem.ParentItemID) == null && GSUITE_SYSTEM_FOLDERS.Contains(SourceFolderName.ToLower()))
                {
                    SourceFolderName = "_" + SourceFolderName;
                }
                path.Append(SourceFolderName);
                

                if (lablType == null)
                {
                    lablType = "user";
                }

                if (path.Length == 0)
                {
                    path.Append(SourceFolderName); 
                }

                // lablType is "user" here, so Id stays null. Trim strips any leading or trailing
                // slashes from the joined path.
                Label Folder = new Label() { Name = path.ToString().Trim(new char[] { '/' }), Type = lablType, Id = lablType == "system" ? path.ToString().Trim(new char[] { '/' }) : null }; 
                // Path holds the full label path while ItemName is only the last segment. The
                // source ItemID and ParentItemID are kept so later lookups can link the source to
                // the destination.
                DestinationFolderItem = new Common.FolderItem(converterParam.DestinationEmailID, Folder )
                {
                    Path = Folder.Name,
                    ItemName = SourceFolderName,
                    ParentItemID = SourceFolderItem.ParentItemID,
                    ItemID = SourceFolderItem.ItemID
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert email folder item", new Common.Error(Common.ErrorCode.EMAIL_FOLDER_CONVERT_FAILED, ex));
            }
            return DestinationFolderItem;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private Common.FolderItem OperateDriveFolder(Common.FolderItem SourceFolderItem, ConverterParam converterParam)
        {
            Common.FolderItem DestinationFolderItem = null;
            File DriveFolderData = null;
            DriveItem dirctoryFolder = null;
            DriveItem DriveFolder = new DriveItem();            
            string SourceFolderName = SourceFolderItem.ItemName;
            DataProvider.Model.Resource.Folder DriveFolders = null;
            try
            {
                // The two export-mode checks are independent, and a mode matching neither one
                // returns null.
                if (converterParam.ModuleSettings.Email.DestinationExportMode == Common.ExportMode.GoogleWorkSpace)
                {
                    try
                    {
                        if (SourceFolderItem.Item != null)
                        {
                            // A non-null Item of any type other than a Graph DriveItem throws
                            // here, and the catch below wraps the error.
                            dirctoryFolder = (Microsoft.Graph.DriveItem)SourceFolderItem.Item;
                        }
                        if (dirctoryFolder == null)
                        {
                            // With no source item, a placeholder name is used: the user's email
                            // for the root folder, otherwise ItemName.
                            dirctoryFolder = new DriveItem() { Name = SourceFolderItem.IsRootFolder ? SourceFolderItem.UserEmailID : SourceFolderItem.ItemName };
                        }
                        // The Google Drive folder MIME type makes this Drive file a folder. Its
                        // description and timestamps are copied from the source.
                        DriveFolderData = new File()
                        {
                            Name = dirctoryFolder.Name,
                            MimeType = "application/vnd.google-apps.folder",
                            Description = dirctoryFolder.Description,
                            CreatedTime = SourceFolderItem.ItemCreatedDateTime,
                            ModifiedTime = SourceFolderItem.ItemDateTime
                        };
                        // The parent's DestinationID becomes the single Drive parent. The sentinel
                        // "ROOT" is lowered to "root", the alias the Drive API accepts for the
                        // drive's root.
                        if (converterParam.Folders.FirstOrDefault(f => f.SourceID == SourceFolderItem.ParentItemID) != null)
                        {
                            DriveFolderData.Parents = new List<string>() { converterParam.Folders.FirstOrDefault(f => f.SourceID == SourceFolderItem.ParentItemID)?.DestinationID };
                            if (DriveFolderData.Parents[0] == "ROOT")
                            {
                                DriveFolderData.Parents[0] = "root";
                            }
                        }
                        else
                        { 
                            // With no mapped parent, Parents stays null, and ParentItemID below is
                            // null as well.
                            DriveFolderData.Parents = null; 
                        }

                        DestinationFolderItem = new Common.FolderItem(converterParam.DestinationEmailID, DriveFolderData)
                        {
                            FolderType = SourceFolderItem.FolderType,
                            IsPartialData = SourceFolderItem.IsPartialData,
                            IsRootFolder = SourceFolderItem.IsRootFolder,
                            ItemDateTime = SourceFolderItem.ItemDateTime,
                            ItemID = SourceFolderItem.ItemID,
                            ItemName = SourceFolderItem.ItemName,
                            ParentItemID = DriveFolderData.Parents?[0],
                            Path = SourceFolderItem.Path,
                            SizeEstimate = SourceFolderItem.SizeEstimate
                        };
                    }
                    catch (Exception ex)
                    {
                        throw new ConvertException("Error convert drive folder item of Gsuite", new Common.Error(Common.ErrorCode.EMAIL_FOLDER_CONVERT_FAILED, ex));
                    }
                }

                if (converterParam.ModuleSettings.Email.DestinationExportMode == Common.ExportMode.WindowsLiveHorizon)
                {
                    try
                    {
                        // Sanitizing runs in order: regex matches, then backslashes, then dots
                        // become "_", then the name is trimmed to Document.MaxFolderNameLength and
                        // stripped of whitespace. For example, "a.b\c" becomes "a_b_c".
                        if (SourceFolderName != null)
                        {
                            Regex reg = new Regex(InvalidCharacterSet);
                            SourceFolderName = reg.Replace(SourceFolderName, ReplaceString);
                            SourceFolderName = SourceFolderName.Replace("\\", ReplaceString);
                            SourceFolderName = SourceFolderName.Replace(".", ReplaceString);
                            SourceFolderName = Common.Helper.TrimFolderName(SourceFolderName, converterParam.ModuleSettings.Document.MaxFolderNameLength);
                            DriveFolder.Name = SourceFolderName.Trim();
                        }
                        // A root folder is renamed to the user's email, replacing the sanitized
                        // name and skipping sanitizing for that value.
                        if (SourceFolderItem.IsRootFolder)
                        {
                            DriveFolder.Name = SourceFolderItem.UserEmailID;
                        }
                        // If no mapping is found for the parent ID, the mapping stored under
                        // "ROOT" is tried instead.
                        DriveFolders = GetFolder(SourceFolderItem.ParentItemID, converterParam);
                        if (DriveFolders == null)
                        {
                            DriveFolders = GetFolder("ROOT", converterParam);
                        }

                        // ParentItemID is the found mapping's DestinationID, or the literal "ROOT"
                        // when there is none.
                        DestinationFolderItem = new Common.FolderItem(converterParam.DestinationEmailID, DriveFolder)
                        {
                            FolderType = SourceFolderItem.FolderType,
                            ItemName = DriveFolder.Name,
                            Path = SourceFolderItem.Path,
                            ParentItemID = DriveFolders?.DestinationID == null ? "ROOT" : DriveFolders.DestinationID,
                            ItemDateTime = SourceFolderItem.ItemDateTime,
                            ItemCreatedDateTime = SourceFolderItem.ItemCreatedDateTime
                        };
                        // The parent's destination path, a backslash and the new name are measured
                        // against Document.MaxPathLength. For example, with a limit of 400, a
                        // 395-character parent path plus "\Reports" gives 403, so the folder is
                        // moved under ROOT.
                        if (DriveFolders != null)
                        {
                            if ((HandlerHelper.GetFolderDestinationPath(DriveFolders) + "\\" + DestinationFolderItem.ItemName).Length
                            > converterParam.ModuleSettings?.Document.MaxPathLength)
                            {
                                DriveFolders = GetFolder("ROOT", converterParam);
                                DestinationFolderItem.ParentItemID = (DriveFolders?.DestinationID == null) ? "ROOT" : DriveFolders.DestinationID;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new ConvertException("Error convert drive folder item of O365", new Common.Error(Common.ErrorCode.EMAIL_FOLDER_CONVERT_FAILED, ex));
                    }
                }
            }
            catch (Exception ex)
            {
                // This outer catch wraps again, so a failure from either branch arrives as a
                // ConvertException nested inside another.
                throw new ConvertException("Error convert drive folder item", new Common.Error(Common.ErrorCode.EMAIL_FOLDER_CONVERT_FAILED, ex));
            }
            return DestinationFolderItem;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Common.FolderItem Getoffice365Folder(Common.FolderItem SourceFolderItem, ConverterParam converterParam)
        {
            Common.FolderItem DestinationFolderItem = null;
            DataProvider.Model.Resource.Folder parentFolder = null;
            try
            {
                // A Graph MailFolder is the default; Archive mode replaces the result with an EWS
                // folder.
                MailFolder EmailFolder = new MailFolder();

                DestinationFolderItem = new Common.FolderItem(converterParam.DestinationEmailID, EmailFolder);

                // One trailing slash is removed from the source item's own Path, which changes the
                // caller's object.
                if (SourceFolderItem.Path.EndsWith("/"))
                {
                    SourceFolderItem.Path = SourceFolderItem.Path.Remove((SourceFolderItem.Path.Length - 1));
                }

                if (converterParam.ModuleSettings.Email.DestinationMode == ModuleMode.Archive)
                {
                    // The EWS folder is built on a new ExchangeService and only its DisplayName is
                    // set, from ItemName. The later name assignments go to the Graph EmailFolder,
                    // not to this one.
                    EAFolder EAFolder = new EAFolder(new ExchangeService());
                    EAFolder.DisplayName = SourceFolderItem.ItemName;

                    DestinationFolderItem = new Common.FolderItem(converterParam.DestinationEmailID, EAFolder);

                    // For PST sources, the execution's FolderPath and one separator are cut off
                    // and backslashes become slashes. For example, FolderPath "D:\x.pst" with Path
                    // "D:\x.pst\Inbox\Sub" gives "Inbox/Sub".
                    if (converterParam.ModuleSettings.Email.SourceExportMode == Common.ExportMode.PST)
                    {
                        //Added For PST in EWS
                        SourceFolderItem.Path = SourceFolderItem.Path.Substring(converterParam.ResourceContext.ExecutionMetaData.FolderPath.Length + 1).Replace("\\", "/");
                    }

                }


                // For a nested path, the name is what follows the parent's SourcePath and one
                // separator. For example, "Inbox/Projects/2020" under parent "Inbox/Projects"
                // becomes "2020". With no parent found, the whole path is the name and the parent
                // is "ROOT".
                if (SourceFolderItem.Path.Contains("/"))
                {                    
                    parentFolder = HandlerHelper.GetEmailDestinationParentFolder(SourceFolderItem, converterParam);

                    if (parentFolder != null)
                    {
                        DestinationFolderItem.ItemName = EmailFolder.DisplayName = SourceFolderItem.Path.Substring(parentFolder.SourcePath.Length + 1);
                    }
                    else
                    {
                        DestinationFolderItem.ItemName = EmailFolder.DisplayName = SourceFolderItem.Path;
                    }

                    DestinationFolderItem.ParentItemID = parentFolder?.DestinationID == null ? "ROOT" : parentFolder.DestinationID;

                    DestinationFolderItem.Path = SourceFolderItem.Path;

                }
                else
                {
                    // A path with no slash is a top-level folder whose name is the whole path.
                    DestinationFolderItem.ItemName = EmailFolder.DisplayName = SourceFolderItem.Path;
                    DestinationFolderItem.ParentItemID = "ROOT";
                    DestinationFolderItem.Path = SourceFolderItem.Path;
                }
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert email folder item", new Common.Error(Common.ErrorCode.EMAIL_FOLDER_CONVERT_FAILED, ex));
            }
            return DestinationFolderItem;
        }    
    }
}
