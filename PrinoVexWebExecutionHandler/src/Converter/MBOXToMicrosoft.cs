/*
 * Turns folders and messages read from a mailbox export into destination items for a Microsoft
 * mailbox. The folder overload builds a Graph mail folder for email-type folders only, renames
 * well-known source folder names through a fixed table, and resolves the parent folder, falling
 * back to "ROOT". The email overload wraps the raw message text as MIME content in an Exchange
 * message, stamps fixed and time-based extended properties, and links it to its resolved parent.
 * Both overloads look up parents through the inherited GetFolder and wrap any failure in a
 * ConvertException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using System.Runtime.CompilerServices;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.Resource;
namespace PrinoVex.Web.ExecutionHandler.Converter
{
    class MBOXToMicrosoft: MicrosoftToMicrosoft
    {
        /// <summary>
        /// Source names are matched exactly with the default case-sensitive comparer, so "INBOX"
        /// becomes "Inbox" but "inbox" is left as is; several keys, such as "Archived" and
        /// "CATEGORY_PERSONAL", share one destination name.
        /// </summary>
        Dictionary<string, string> EmailFolderMappings = new Dictionary<string, string>()
        {
            { "Outlook Outbox", "Outbox" },
            { "CATEGORY_PERSONAL", "Archive" },
            { "INBOX", "Inbox" },
            { "SENT", "Sent Items" },
            { "DRAFT", "Drafts" },
            { "SPAM", "Junk E-mail" },
            { "TRASH", "Deleted Items" },
            { "Archived", "Archive" },
            { "Sent", "Sent Items" },
            { "Spam", "Junk E-mail" }
        };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem Convert(FolderItem SourceFolderItem, ConverterParam ConverterParam)
        {
            FolderItem DestinationFolderItem = null;
            Folder ParentFolder = null;
            try
            {
                string cfoldername = SourceFolderItem.ItemName;
                // Only email folders get a destination object; for any other folder type the
                // method returns null.
                if (SourceFolderItem.FolderType == FolderType.Email)
                {
                    var destFolder = new Microsoft.Graph.MailFolder()
                    {
                        DisplayName = cfoldername
                    };

                    // The Graph folder keeps the unmapped source name as its display name, while
                    // the mapped name is only written to ItemName further down.
                    DestinationFolderItem = new FolderItem(ConverterParam.DestinationEmailID, destFolder);
                    // For example, a source folder named "Sent" ends up with ItemName "Sent
                    // Items", and a name missing from the table keeps its original text.
                    if (EmailFolderMappings.Keys.Contains(cfoldername))
                    cfoldername = EmailFolderMappings[cfoldername];
                }

                if (DestinationFolderItem != null)
                {
                    // get the folder path information
                    ParentFolder = GetFolder(SourceFolderItem.ParentItemID, ConverterParam);

                    if (ParentFolder == null)
                    {
                        // A parent that cannot be resolved is replaced by the root folder.
                        ParentFolder = GetFolder("ROOT", ConverterParam);
                    }
                    else
                    {
                        int FolderPathLength = (HandlerHelper.GetFolderDestinationPath(ParentFolder) + "\\" + DestinationFolderItem.ItemName).Length;
                        // When ModuleSettings is null, the lifted comparison yields false and the
                        // current parent is kept.
                        if (FolderPathLength > ConverterParam.ModuleSettings?.Document.MaxPathLength && SourceFolderItem.FolderType == FolderType.SpecialFolder)
                        {
                            ParentFolder = GetFolder("ROOT", ConverterParam);
                        }
                    }
                    // assgin all information
                    DestinationFolderItem.FolderType = SourceFolderItem.FolderType;
                    DestinationFolderItem.ItemName = cfoldername;
                    // If even the root lookup returns null, the literal "ROOT" is used as the
                    // parent id.
                    DestinationFolderItem.ParentItemID = ParentFolder == null ? "ROOT" : ParentFolder.DestinationID;
                }
            }
            catch (Exception ex)
            {
                // Any failure during lookup or construction is reported as a ConvertException
                // carrying the folder conversion error code.
                throw new ConvertException("Error convert folder item", new Error(ErrorCode.ConvertFolderError, ex));
            }
            return DestinationFolderItem;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EmailItem Convert(EmailItem SourceEmailItem, ConverterParam ConverterParam)
        {
            EmailItem DestinationEmailItem = null;
            // The ExchangeService here is newly created and never bound, so the message only
            // serves as a property container for the destination item.
            Microsoft.Exchange.WebServices.Data.EmailMessage emailMessage = new Microsoft.Exchange.WebServices.Data.EmailMessage(new Microsoft.Exchange.WebServices.Data.ExchangeService());
            Folder ParentFolder = null;
            try
            {
                emailMessage.Flag = new Microsoft.Exchange.WebServices.Data.Flag();
                emailMessage.Flag.FlagStatus = Microsoft.Exchange.WebServices.Data.ItemFlagStatus.NotFlagged;
                emailMessage.SetExtendedProperty(
                    new Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition(0xe07, Microsoft.Exchange.WebServices.Data.MapiPropertyType.Integer),
                    "1");
                DateTime unixEpochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // The source timestamp is moved to UTC, and both extended properties below get the
                // same value in "yyyy-MM-ddTHH:mm:ssZ" form with the invariant culture.
                unixEpochStart = SourceEmailItem.ItemDateTime.ToUniversalTime();

                emailMessage.SetExtendedProperty(new Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition(0x0039, Microsoft.Exchange.WebServices.Data.MapiPropertyType.SystemTime), unixEpochStart.ToUniversalTime().ToString(@"yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
                emailMessage.SetExtendedProperty(
                new Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition(0x0E06, Microsoft.Exchange.WebServices.Data.MapiPropertyType.SystemTime),
                unixEpochStart.ToUniversalTime().ToString(@"yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));

                // The raw message text is encoded as UTF-8 and attached as the MIME content, so
                // Raw must hold the complete message.
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(SourceEmailItem.Raw);
                emailMessage.MimeContent = new Microsoft.Exchange.WebServices.Data.MimeContent("unicode",
                    bytes);
                ParentFolder = GetFolder(SourceEmailItem.ParentItemID, ConverterParam);
                // The id, size, read state and path are copied unchanged, and the parent falls
                // back to "ROOT" when GetFolder finds nothing.
                DestinationEmailItem = new EmailItem(ConverterParam.DestinationEmailID, emailMessage)
                {
                    ItemID = SourceEmailItem.ItemID,
                    SizeEstimate = SourceEmailItem.SizeEstimate,
                    ParentItemID = ParentFolder == null ? "ROOT" : ParentFolder.DestinationID,
                    IsRead = SourceEmailItem.IsRead,
                    Path = SourceEmailItem.Path,
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert email item", new Error(ErrorCode.ConvertFolderError, ex));
            }
            return DestinationEmailItem;
        }
    }
}
