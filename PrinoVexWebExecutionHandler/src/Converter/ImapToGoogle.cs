/*
 * Turns IMAP items into Gmail and Google Drive payloads for a Google destination. A message
 * becomes a Gmail Message whose Raw is the UTF-8 source text in base64url, labelled with its
 * mapped parent folder and with UNREAD when needed. Drive folders become Drive folder files under
 * "root", while mail folders go through OperateEmailFolder. That method maps well-known IMAP names
 * to system label IDs and builds user labels for everything else. ConvertEMLMime decodes a
 * base64url body into bytes for a .eml Drive document. Parent lookups read converterParam.Folders,
 * so a parent that is not yet mapped there leaves the result without a parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model.Resource;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    public class ImapToGoogle : BaseConverter
    {
        /// <summary>
        /// Keys are matched case-sensitively against the source folder's own name, which is why
        /// "INBOX" and "Inbox" are both listed. A value found here is used as a system label Id,
        /// e.g. "[Gmail]/Sent Mail" gives Id "SENT".
        /// </summary>
        Dictionary<string, string> EmailFolderMappings = new Dictionary<string, string>()
        {
            {"INBOX","INBOX"},
            {"Sent Mail","SENT"},
            {"Sent","SENT"},
            {"Important","IMPORTANT"},
            {"Spam","SPAM"},
            { "Starred","STARRED"},
            { "Drafts","DRAFT"},
            { "[Gmail]/Sent Mail","SENT"},
            { "[Gmail]/Important","IMPORTANT"},
            { "[Gmail]/Drafts","DRAFT"},
            { "[Gmail]/Spam","SPAM"},
            { "[Gmail]/Starred","STARRED"},
            {"Inbox", "INBOX"},
            {"Draft", "DRAFT"},
            {"Bulk Mail", "SPAM"},
            {"Sent Items", "SENT"},
            {"Junk Email", "SPAM"},
            {"Outbox", "Microsoft Outbox"}
        };
        /// <summary>
        /// Lowercase names that get a "_" prefix when the folder has no mapped parent, so a
        /// top-level "Trash" becomes a user label "_Trash".
        /// </summary>
        List<string> GsuitFolderCollection = new List<string>() { "important", "spam", "snoozed", "starred", "scheduled", "social", "updates", "promotions", "forums", "trash", "all mail", "chats" };
        /// <summary>
        /// Suffix counter for trimmed names that collide. It lives on the instance, starts at 1,
        /// rises once per collision and is never reset.
        /// </summary>
        int count = 1;
        #region public methods
        public override PrinoVex.Web.Common.UserItem Convert(UserItem UserItem, ConverterParam converterParam)
        {
            return UserItem;
        }
        public override PrinoVex.Web.Common.EmailItem Convert(EmailItem SourceEmailItem, ConverterParam converterParam)
        {
            EmailItem TargetEmail = null;
            try
            {
                char[] charsToTrim = new char[] { '=' };
                var DestinationData = new global::Google.Apis.Gmail.v1.Data.Message
                {
                    // The list starts non-null, so the UNREAD label can be added even when no
                    // parent label is found.
                    LabelIds = new List<string>()
                };
                // A parent with no mapping or an empty DestinationID gives the message no folder
                // label.
                var parantFolder = converterParam.Folders.FirstOrDefault(f => f.SourceID == SourceEmailItem.ParentItemID)?.DestinationID;
                if (!String.IsNullOrEmpty(parantFolder))
                {
                    DestinationData.LabelIds = new List<string>()
                    {
                        parantFolder
                    };
                }

                if (!SourceEmailItem.IsRead)
                {
                    DestinationData.LabelIds.Add("UNREAD");
                }

                // A null Raw makes GetBytes throw, which surfaces as the ConvertException below.
                Byte[] bytes = Encoding.UTF8.GetBytes(SourceEmailItem.Raw);
                #region IMAP
                // Items of any size get base64url with the '=' padding trimmed, e.g. 3 bytes
                // become 4 characters with no padding and 4 bytes become "AAAAAA" after trimming
                // "==".
                DestinationData.Raw = System.Convert.ToBase64String(bytes).TrimEnd(charsToTrim).Replace('+', '-').Replace('/', '_');
                #endregion
                TargetEmail = new EmailItem(converterParam.DestinationEmailID, DestinationData)
                {
                    ItemName = SourceEmailItem.ItemName,
                    ItemID = SourceEmailItem.ParentItemID,
                    SizeEstimate = SourceEmailItem.SizeEstimate
                };
            }

            catch (Exception ex)
            {
                // Every failure is rethrown as ConvertException with DestinationItemConvertFail,
                // keeping the original exception inside the Error.
                throw new ConvertException("Error convert email item", new Error(ErrorCode.DestinationItemConvertFail, ex));
            }
            return TargetEmail;
        }

        public override FolderItem Convert(FolderItem SourceFolderItem, ConverterParam converterParam)
        {
            try
            {
                FolderItem TargetFolder = null;
                // Drive folders are always placed under "root" whatever their source parent, so
                // their ParentItemID is "root".
                if (SourceFolderItem.FolderType == FolderType.Drive)
                {
                    var NewDriveFile = new global::Google.Apis.Drive.v3.Data.File
                    {
                        Name = SourceFolderItem.ItemName,
                        MimeType = "application/vnd.google-apps.folder",
                        CreatedTime = SourceFolderItem.ItemCreatedDateTime,
                        ModifiedTime = SourceFolderItem.ItemDateTime
                    };
                    NewDriveFile.Parents = new List<string>()
                        {
                            "root"
                        };
                    TargetFolder = new FolderItem(converterParam.DestinationEmailID, NewDriveFile)
                    {
                        FolderType = SourceFolderItem.FolderType,
                        ItemID = SourceFolderItem.ItemID,
                        ItemName = SourceFolderItem.ItemName,
                        ParentItemID = NewDriveFile.Parents?[0],
                        Path = SourceFolderItem.Path,
                        SizeEstimate = SourceFolderItem.SizeEstimate
                    };
                }
                else
                {
                    TargetFolder = OperateEmailFolder(SourceFolderItem, converterParam);
                }
                return TargetFolder;
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert folder item", new Error(ErrorCode.DestinationItemConvertFail, ex));
            }
        }

        private FolderItem OperateEmailFolder(PrinoVex.Web.Common.FolderItem SourceFolderItem, ConverterParam converterParam)
        {
            StringBuilder destinationfolderid = new StringBuilder(1024);
            string labeltype = null;
            string sourceFolderName = null;

            global::Google.Apis.Gmail.v1.Data.Label destinationLabel = new global::Google.Apis.Gmail.v1.Data.Label();
            PrinoVex.Web.DataProvider.Model.Resource.Folder rearrangedParentfolder = null;
            PrinoVex.Web.Common.FolderItem TargetFolder = null;
            try
            {
                sourceFolderName = SourceFolderItem.ItemName;

                // Only names longer than the configured limit are trimmed and checked for
                // duplicates. A trimmed name that matches another source folder's DestinationName
                // gets the counter appended, e.g. "Name_1" and then "Name_2" on the next
                // collision.
                if (sourceFolderName.Length > converterParam.ModuleSettings.Email.MaxFolderNameLength)
                {
                    sourceFolderName = Helper.TrimFolderName(sourceFolderName, converterParam.ModuleSettings.Email.MaxFolderNameLength);
                    var existingFolder = converterParam.Folders.FirstOrDefault(f => f.DestinationName == sourceFolderName);
                    if (existingFolder != null && existingFolder.SourceID != SourceFolderItem.ItemID)
                    {
                        sourceFolderName = sourceFolderName + "_" + count.ToString();
                        count++;
                    }
                }

                if (SourceFolderItem.ParentItemID != null)
                {
                    // This parent mapping supplies the result's ParentItemID. It stays null for a
                    // root folder or a parent that has not been mapped yet.
                    rearrangedParentfolder = converterParam.Folders.FirstOrDefault(f => f.SourceID == SourceFolderItem.ParentItemID);
                    if (destinationfolderid.Length > converterParam.ModuleSettings.Email.MaxPathLength)
                    {
                        rearrangedParentfolder = null;
                        destinationfolderid.Length = 0;
                    }
                }

                // The prefix is checked against the possibly trimmed name, and only when the
                // parent is not found in Folders, which includes a null ParentItemID.
                if (converterParam.Folders.FirstOrDefault(f => f.SourceID == SourceFolderItem.ParentItemID) == null && GsuitFolderCollection.Contains(sourceFolderName.ToLower()))
                {
                    sourceFolderName = "_" + sourceFolderName;
                }

                // The lookup uses the original ItemName rather than the trimmed or prefixed name,
                // so a nested "Sent" also maps to SENT. A mapped "Spam" keeps the SPAM system
                // label even after the prefix step.
                if (EmailFolderMappings.Keys.Contains(SourceFolderItem.ItemName))
                {
                    if (SourceFolderItem.ItemName == "Archive")
                    {
                        destinationfolderid.Append(EmailFolderMappings["Archive"]);
                        labeltype = "system";
                    }
                    else
                    {
                        destinationfolderid.Append(EmailFolderMappings[SourceFolderItem.ItemName]);
                        labeltype = "system";
                    }
                }
                else
                {
                    destinationfolderid.Append(sourceFolderName);
                }
                // This mutates the source item, so later code can add warnings without a null
                // check.
                if (SourceFolderItem.WarningErrors == null)
                {
                    SourceFolderItem.WarningErrors = new List<Error>();
                }
                if (labeltype == null)
                {
                    labeltype = "user";
                }
                // This is empty only when the mapping step appended nothing, which in practice
                // means an empty source name.
                if (destinationfolderid.Length == 0)
                {
                    destinationfolderid.Append(sourceFolderName);
                }
                // The label name comes from the source path, unless the trimming or "_" prefix
                // above changed the name of a user label, which then takes the changed name. A
                // user label always ends with a null Id.
                destinationLabel = new global::Google.Apis.Gmail.v1.Data.Label
                {
                    // For a system label the Id is the mapped value with any '/' removed from both
                    // ends.
                    Name = labeltype == "user" && sourceFolderName != SourceFolderItem.ItemName ? sourceFolderName : SourceFolderItem.Path,
                    Type = labeltype,
                    Id = labeltype == "system" ? destinationfolderid.ToString().Trim('/') : null
                };
                if (destinationLabel.Type != "system")
                {
                    destinationLabel.Id = null;
                }

                // ItemName carries the label name chosen above, and ItemID keeps the source
                // folder's ID.
                TargetFolder = new FolderItem(converterParam.DestinationEmailID, destinationLabel)
                {
                    ItemName = destinationLabel.Name,
                    IsRootFolder = SourceFolderItem.IsRootFolder,
                    FolderType = SourceFolderItem.FolderType,
                    Path = SourceFolderItem.Path,
                    ParentItemID = rearrangedParentfolder?.DestinationID,
                    ItemDateTime = SourceFolderItem.ItemDateTime,
                    ItemID = SourceFolderItem.ItemID
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert email folder item", new Error(ErrorCode.DestinationItemConvertFail, ex));
            }
            return TargetFolder;
        }

        public override DocumentItem ConvertEMLMime(PrinoVex.Web.Common.EmailItem SourceEmailItem, ConverterParam converterParam)
        {
            byte[] rawContent = null;
            PrinoVex.Web.Common.DocumentItem DestinationMime = null;
            try
            {
                // The item's string form is treated as base64url text, and '-' and '_' are turned
                // back into '+' and '/' so FromBase64String can read it.
                StringBuilder EmailRaw = new StringBuilder(SourceEmailItem.Item.ToString());
                rawContent = System.Convert.FromBase64String(EmailRaw.Replace('-', '+').Replace('_', '/').ToString());
                // The parent is the destination of the special "Document_EmailFolder" mapping.
                // Without that mapping the Parents list holds a single null entry.
                var parentId = converterParam.Folders.FirstOrDefault(f => f.SourceID == "Document_EmailFolder")?.DestinationID;

                global::Google.Apis.Drive.v3.Data.File EmlObject = new global::Google.Apis.Drive.v3.Data.File()
                {
                    MimeType = "message/rfc822",
                    Name = SourceEmailItem.ItemName + ".eml",
                    Parents = new List<string> { parentId }
                };
                // The "_DRIVE" suffix sets this document's ID apart from the message's ID. The
                // whole decoded message goes in FileData, and SizeEstimate is its byte count.
                DestinationMime = new DocumentItem(converterParam.DestinationEmailID, EmlObject)
                {
                    ItemID = SourceEmailItem.ItemID + "_DRIVE",
                    IsAttachment = false,
                    IsPartialData = true,
                    ItemName = EmlObject.Name,
                    SizeEstimate = rawContent.Length,
                    IsEOF = false,
                    IsNewVersion = false,
                    IsSharedDriveItem = false,
                    MimeType = "message/rfc822",
                    ParentItemID = EmlObject.Parents[0],
                    FileData = rawContent
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert EML MIME item", new Error(ErrorCode.DestinationItemConvertFail, ex));
            }
            return DestinationMime;
        }
        #endregion
    }
}
