/*
 * Copies IMAP messages and folders to another IMAP account with almost no change. For an email,
 * the source item's fields are copied onto a new item addressed to the destination mailbox. The
 * parent folder ID is then replaced by the matching destination folder ID from
 * ConverterParam.Folders. For a folder, a folder type of "system" is chosen when the name appears
 * in a fixed mapping table, and the source folder's properties are copied. Exceptions raised
 * inside either try block are rethrown as ConvertException with ErrorCode.ConvertDataFailure.
 */
using PrinoVex.Web.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    public class ImapToImap : BaseConverter
    {
        /// <summary>
        /// Maps source folder names to upper-case destination labels. Lookups use the default
        /// case-sensitive string comparer, so "INBOX" and "Inbox" each need their own key.
        /// </summary>
        Dictionary<string, string> EmailFolderMappings;
        public ImapToImap() : base()
        {
            EmailFolderMappings = new Dictionary<string, string>
            {
                { "INBOX", "INBOX" },
                { "Sent Mail" , "SENT" },
                { "Sent" , "SENT" },
                { "Important" , "IMPORTANT" },
                { "Spam" , "SPAM" },
                { "Starred" , "STARRED" },
                { "Drafts" , "DRAFT" },
                { "Deleted Items" , "TRASH"},
                { "Trash" , "TRASH" },
                { "[Imap]/Snoozed" , "SNOOZED" },
                { "[Imap]/Sent" , "SENT" },
                { "[Imap]/Important" , "IMPORTANT" },
                { "[Imap]/Draft" , "DRAFT" },
                { "[Imap]/Spam" , "SPAM" },
                { "[Imap]/Starred" , "STARRED" },
                { "Snoozed" , "SNOOZED" },
                { "[Imap]/Archive" , "ALL MAIL" },
                { "Archive" , "ALl MAIL" },
                { "Inbox", "INBOX" },
                { "Draft" , "DRAFT" },
                { "Bulk Mail" , "SPAM" },
                { "Sent Items" , "SENT" }
            };
        }

        public override PrinoVex.Web.Common.EmailItem Convert(PrinoVex.Web.Common.EmailItem SourceEmailItem, ConverterParam converterParam)
        {
            PrinoVex.Web.Common.EmailItem destEmailItem = null;
            // The cast sits outside the try block. If Item is not a Chilkat.Email, the
            // InvalidCastException escapes without being wrapped in a ConvertException.
            Chilkat.Email sourceMessage = (Chilkat.Email)SourceEmailItem.Item;
            try
            {
                // ItemID is filled from the source's ItemID, so it carries the message's own
                // identifier.
                destEmailItem = new PrinoVex.Web.Common.EmailItem(converterParam.DestinationEmailID, null)
                {
                    Raw = SourceEmailItem.Raw,
                    ItemName = SourceEmailItem.ItemName,
                    ItemID = SourceEmailItem.ItemID,
                    SizeEstimate = SourceEmailItem.SizeEstimate,
                    ItemDateTime = SourceEmailItem.ItemDateTime,
                    ParentItemID = SourceEmailItem.ParentItemID,
                    IsRead = SourceEmailItem.IsRead
                };
                // Takes the first Folder whose SourceID equals the source parent ID. For example,
                // a parent "F1" mapped to DestinationID "D9" becomes "D9". If there is no match,
                // or the DestinationID is null, the copied source parent ID is kept.
                var ff = converterParam.Folders.FirstOrDefault(f => f.SourceID == SourceEmailItem.ParentItemID);
                string dId = ff?.DestinationID;
                if (dId != null)
                    destEmailItem.ParentItemID = dId;
            }
            catch (Exception ex)
            {
                // Keeps the original exception inside the Error so callers can see the cause
                // behind ConvertDataFailure.
                throw new ConvertException("Error email item", new Error(ErrorCode.ConvertDataFailure, ex));
            }
            return destEmailItem;
        }
        public override PrinoVex.Web.Common.FolderItem Convert(PrinoVex.Web.Common.FolderItem SourceFolderItem, ConverterParam converterParam)
        {            
            PrinoVex.Web.Common.FolderItem fitem = null;
            string folderType = null;
            StringBuilder sb = new StringBuilder(1024);
            try
            {
                // Only names that are keys of EmailFolderMappings get a folderType. Any other
                // name, such as a user-created folder, leaves folderType null when it is passed to
                // the constructor below.
                if (EmailFolderMappings.Keys.Contains(SourceFolderItem.ItemName))
                {
                    switch (SourceFolderItem.ItemName)
                    {
                        case "Archive":
                            sb.Append(EmailFolderMappings[SourceFolderItem.ItemName]);
                            folderType = "system";
                            break;
                        case "Outbox":
                            sb.Append(EmailFolderMappings[SourceFolderItem.ItemName]);
                            folderType = "user";
                            break;
                        default:
                            sb.Append(EmailFolderMappings[SourceFolderItem.ItemName]);
                            folderType = "system";
                            break;
                    }
                }
                // The computed folderType string goes to the constructor. The FolderType property
                // is still copied from the source item rather than derived from that string.
                fitem = new PrinoVex.Web.Common.FolderItem(converterParam.DestinationEmailID, folderType)
                {
                    Path = SourceFolderItem.Path,
                    IsRootFolder = SourceFolderItem.IsRootFolder,
                    ItemID = SourceFolderItem.ItemID,
                    ItemName = SourceFolderItem.ItemName,
                    ParentItemID = SourceFolderItem.ParentItemID,
                    FolderType = SourceFolderItem.FolderType
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert folder item", new Error(ErrorCode.ConvertDataFailure, ex));
            }
            return fitem;
        }
    }
}
