/*
 * Turns IMAP items into Exchange and Graph objects for an Office 365 mailbox. For an email, it
 * builds an EWS EmailMessage with the read state, a cleared flag, integer extended property 3591
 * set to 1, two SystemTime extended properties holding the source date in UTC, and the raw MIME
 * text as bytes. The message is then wrapped with the destination folder ID returned by the base
 * class's GetFolder. For a folder, it produces an item only for user folders, naming a Graph
 * MailFolder after the last path segment normalised by GetStandardFolderName. The parent is
 * resolved through GetFolder, falling back to the "ROOT" folder.
 */
using Google.Apis.Http;
using Google.Apis.Util;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using PrinoVex.Web.Common;
using System;
using System.Globalization;
using System.Text;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    public class ImapToOffice365 : BaseConverter
    {
        public ImapToOffice365() : base()
        {
        }

        public override PrinoVex.Web.Common.EmailItem 
        Convert(PrinoVex.Web.Common.EmailItem SourceEmailItem, 
                ConverterParam ConverterParam)
        {
            PrinoVex.Web.Common.EmailItem emailItem = null;
            PrinoVex.Web.DataProvider.Model.Resource.Folder dfolder;
            // This cast is outside the try block, so a non-Chilkat item raises an unwrapped
            // InvalidCastException.
            Chilkat.Email sourceMessage = (Chilkat.Email)SourceEmailItem.Item;
            EmailMessage email = new EmailMessage(new ExchangeService()) { IsRead = SourceEmailItem.IsRead };
            try
            {
                email.Flag = new Flag();
                email.Flag.FlagStatus = ItemFlagStatus.NotFlagged;
                email.SetExtendedProperty(new ExtendedPropertyDefinition(3591, MapiPropertyType.Integer), 1);

                //Date
                DateTime DateUTCse = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // ToUniversalTime treats a Local or Unspecified DateTime as local time and shifts
                // it. A value whose Kind is already Utc is returned unchanged.
                DateUTCse = SourceEmailItem.ItemDateTime.ToUniversalTime();
                // Both time properties get the same invariant-culture string, with second
                // precision and a literal Z suffix. Fractional seconds are dropped.
                email.SetExtendedProperty(new ExtendedPropertyDefinition(0x0039, MapiPropertyType.SystemTime), (DateUTCse.ToUniversalTime()).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture));
                email.SetExtendedProperty(new ExtendedPropertyDefinition(0x0E06, MapiPropertyType.SystemTime), (DateUTCse.ToUniversalTime()).ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture));

                // When Raw is null or empty, MimeContent is left unset, so no source body or
                // headers are carried over.
                if (SourceEmailItem.Raw != null && SourceEmailItem.Raw != "")
                {
                    // The bytes are UTF-8 even though the character-set label passed is "unicode".
                    email.MimeContent = new MimeContent("unicode", System.Text.Encoding.UTF8.GetBytes(SourceEmailItem.Raw));
                }
                //Convert email
                emailItem = new PrinoVex.Web.Common.EmailItem(ConverterParam.DestinationEmailID, email);

                //path
                dfolder = GetFolder(SourceEmailItem.ParentItemID, ConverterParam);

                // Rebuilds the item so it carries the destination parent ID. If GetFolder returned
                // null, reading DestinationID throws, and the catch below wraps that exception as
                // a ConvertException.
                emailItem = new PrinoVex.Web.Common.EmailItem(ConverterParam.DestinationEmailID, email)
                {
                    ParentItemID = dfolder.DestinationID,
                    IsRead = SourceEmailItem.IsRead
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert email item", new PrinoVex.Web.Common.Error(ErrorCode.ConvertDataFailure, ex));
            }
            return emailItem;
        }

        public override PrinoVex.Web.Common.FolderItem Convert
            (PrinoVex.Web.Common.FolderItem SourceFolderItem, 
             ConverterParam ConverterParam)
        {
            PrinoVex.Web.Common.FolderItem folderItem = null;
            PrinoVex.Web.DataProvider.Model.Resource.Folder destFolder = null;
            try
            {
                MailFolder mailFolder = new MailFolder();

                int _index = 0;
                string FolderName = "";

                // LastIndexOf returns -1 when there is no slash. In that case Substring(0) keeps
                // the whole name, so "Inbox" stays "Inbox". "[Imap]/Sent" gives index 6 and the
                // name "Sent". A name that starts with its only slash, at index 0, leaves
                // FolderName empty.
                _index = SourceFolderItem.ItemName.LastIndexOf("/");

                if (_index != 0)
                {
                    FolderName = SourceFolderItem.ItemName.Substring(_index + 1);
                }

                // Only user folders produce an item. For any other FolderType the method returns
                // null without looking up a parent.
                if (SourceFolderItem.FolderType == FolderType.User)
                {
                    mailFolder.DisplayName = FolderName;
                    folderItem = new PrinoVex.Web.Common.FolderItem(ConverterParam.DestinationEmailID, mailFolder);
                }

                if (folderItem != null)
                {
                    // A parent of "ROOT" skips the lookup. destFolder stays null and is resolved
                    // by the "ROOT" lookup below.
                    if (!(SourceFolderItem.ParentItemID == ("ROOT")))
                    {
                        destFolder = GetFolder(SourceFolderItem.ParentItemID, ConverterParam);
                    }

                    // Falls back to the folder registered under "ROOT" when the parent is top
                    // level or has no mapping. If that lookup also yields null, the parent ID is
                    // set to the literal "ROOT" further down.
                    if (destFolder == null)
                    {
                        destFolder = GetFolder("ROOT", ConverterParam);
                    }
                    else
                    {
                        folderItem.ItemName = FolderName;
                        string path = HandlerHelper.GetFolderDestinationPath(destFolder) + "\\" + folderItem.ItemName;
                    }

                    folderItem.FolderType = SourceFolderItem.FolderType;
                    // ItemName and the Graph DisplayName both receive the standardised name, which
                    // overrides the value assigned in the else branch. For example, "Sent Mail"
                    // becomes "Sent Items" and "Junk" becomes "Junk Email".
                    folderItem.ItemName = mailFolder.DisplayName = GetStandardFolderName(FolderName);
                    folderItem.ParentItemID = destFolder == null ? "ROOT" : destFolder.DestinationID;
                }
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert folder item", new PrinoVex.Web.Common.Error(ErrorCode.ConvertDataFailure, ex));
            }
            return folderItem;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. "inbox" becomes "Inbox", but "INBOX" is returned
        /// unchanged. "spam " with its trailing space is a separate case from "Spam". Any name
        /// without a case, including null, falls through to the default and is returned as passed.
        /// </summary>
        private string GetStandardFolderName(string path)
        {
            string name = null;
            switch (path)
            {
                case "Sent Mail":
                    name = "Sent Items";
                    break;
                case "Sent":
                    name = "Sent Items";
                    break;
                case "spam ":
                    name = "Spam";
                    break;
                case "trash":
                    name = "Trash";
                    break;
                case "chat":
                    name = "Chats";
                    break;
                case "Draft":
                    name = "Drafts";
                    break;
                case "Important":
                    name = "Important";
                    break;
                case "inbox":
                    name = "Inbox";
                    break;
                case "Spam":
                    name = "Spam";
                    break;
                case "Starred":
                    name = "Starred";
                    break;
                case "Drafts":
                    name = "Drafts";
                    break;
                case "_Archive":
                    name = "Archive";
                    break;
                case "Junk":
                    name = "Junk Email";
                    break;
                case "Snoozed":
                    name = "Snoozed";
                    break;
                default:
                    name = path;
                    break;
            }
            return name;
        }
    }
}
