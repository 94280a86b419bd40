/*
 * GoogleVaultToO365 turns Google Vault items into Office 365 destination objects: folders become a
 * Graph MailFolder or DriveItem wrapper, mail becomes a new EWS EmailMessage carrying the source
 * MIME and extended properties, and a message can also be packaged as an .eml drive document.
 * Converted items keep the source ItemID. Parent IDs come from GetFolder or from
 * converterParam.Folders, and fall back to "ROOT" when no mapping exists. Failures in the email
 * and EML methods are rethrown as ConvertException with DestinationItemConvertFail.
 * GoogleVaultConverter declares no members of its own.
 */
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Services;
using log4net;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.Resource;
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// Declares no members, so every conversion it offers comes from BaseConverter.
    /// </summary>
    public class GoogleVaultConverter : BaseConverter
    {
    }

    class GoogleVaultToO365 : BaseConverter
    {
        #region public methods

        /// <summary>
        /// The destination object is chosen by FolderType. A type other than MailFolder or Drive
        /// matches no case and returns null.
        /// </summary>
        public override FolderItem Convert(FolderItem FolderItem, ConverterParam ConverterParam)
        {
            FolderItem rtnFolder = null;
            switch (FolderItem.FolderType)
            {
                case (FolderType.MailFolder):
                    var oFolder = new MailFolder
                    {
                        DisplayName = FolderItem.ItemName
                    };
                    var ModuleMode = ConverterParam.ModuleSettings.Email.DestinationMode;
                    // In archive mode a root-level "Inbox" with no path is given the path
                    // "\Inbox". This writes to the source item as well.
                    if (ModuleMode == ModuleMode.Archive && FolderItem.ItemName == "Inbox" && FolderItem.Path == null)
                    {
                        FolderItem.Path = @"\Inbox";
                    }
                    // ParentItemID is "ROOT" in either mode, so every converted mail folder is
                    // placed at the top level.
                    rtnFolder = new FolderItem(ConverterParam.DestinationEmailID, oFolder)
                    {
                        ItemID = FolderItem.ItemID,
                        ItemName = FolderItem.ItemName,
                        Path = FolderItem?.Path,
                        ParentItemID = ModuleMode == ModuleMode.Archive ? "ROOT" : "ROOT"
                    };
                    break;
                // A drive folder keeps its source parent ID, or "ROOT" when that is null, and
                // carries over both source timestamps.
                case (FolderType.Drive):
                    DriveItem DriveFile = new DriveItem();
                    DriveFile.Name = FolderItem.ItemName;
                    rtnFolder = new FolderItem(ConverterParam.DestinationEmailID, DriveFile)
                    {
                        ItemID = FolderItem.ItemID,
                        ItemName = FolderItem.ItemName,
                        ParentItemID = FolderItem?.ParentItemID ?? "ROOT",
                        ItemDateTime = FolderItem.ItemDateTime,
                        ItemCreatedDateTime = FolderItem.ItemCreatedDateTime
                    };
                    break;
            }
            return rtnFolder;
        }

        /// <summary>
        /// The source Item must be an EWS EmailMessage, because its MimeContent and
        /// ExtendedProperties are read directly.
        /// </summary>
        public override EmailItem Convert(EmailItem SourceEmailItem, ConverterParam converterParam)
        {
            EmailItem rtnEmailItem = null;
            EmailMessage NewMessage = null;
            EmailMessage Emessage = SourceEmailItem.Item as EmailMessage;
            try
            {
                // The message is built in memory around a fresh ExchangeService; only MIME
                // content, an empty flag and extended properties are set on it.
                NewMessage = new EmailMessage(new ExchangeService())
                {
                    MimeContent = Emessage.MimeContent,
                    Flag = new Microsoft.Exchange.WebServices.Data.Flag()
                };

                // In GoogleVaultToO365, tag 0x0E07 is written as 1 before the source properties
                // are copied, so a source value for the same tag overrides it.
                NewMessage.SetExtendedProperty(new ExtendedPropertyDefinition(0x0E07, MapiPropertyType.Integer), "1");

                // The null-conditional count means a message without an extended property
                // collection skips the copy loop.
                if (Emessage.ExtendedProperties?.Count > 0)
                {
                    foreach (ExtendedProperty prop in Emessage.ExtendedProperties)
                    {
                        // Each extended property is copied by its numeric tag and MAPI type. A
                        // property defined without a tag would fail on Tag.Value, and the catch
                        // below would wrap that in a ConvertException.
                        NewMessage.SetExtendedProperty(new ExtendedPropertyDefinition(prop.PropertyDefinition.Tag.Value, prop.PropertyDefinition.MapiType), prop.Value);
                    }
                }
                // GetFolder resolves the source parent to its mapped destination folder; with no
                // mapping the email is placed under "ROOT".
                PrinoVex.Web.DataProvider.Model.Resource.Folder OldFolder = GetFolder(SourceEmailItem.ParentItemID, converterParam);

                rtnEmailItem = new EmailItem(converterParam.DestinationEmailID, NewMessage)
                {
                    ItemID = SourceEmailItem.ItemID,
                    ParentItemID = OldFolder == null ? "ROOT" : OldFolder.DestinationID,
                    ThreadID = SourceEmailItem.ThreadID,
                    SizeEstimate = SourceEmailItem.SizeEstimate,
                    ItemDateTime = SourceEmailItem.ItemDateTime,
                    IsRead = SourceEmailItem.IsRead
                };
            }
            catch (Exception ex)
            {
                // Any failure, including a source item that is not an EmailMessage, is reported as
                // DestinationItemConvertFail.
                throw new ConvertException("Error convert email item", new PrinoVex.Web.Common.Error(ErrorCode.DestinationItemConvertFail, ex));
            }
            return rtnEmailItem;
        }

        /// <summary>
        /// Builds a Graph DriveItem that holds the whole message as an .eml file, placed under the
        /// folder mapped from the "Document_EmailFolder" source ID.
        /// </summary>
        public override DocumentItem ConvertEMLMime(EmailItem SourceEmailItem, ConverterParam converterParam)
        {
            byte[] rawContent = null;
            DocumentItem DestinationMime = null;
            try
            {
                var Mchar = "";
                // Characters not allowed in drive file names are replaced with "_" in the file
                // name only. ItemName keeps the unsanitized subject.
                Mchar = "[*:<>\u001C\u001C?\u001C\u001C/|\"#%,\t\r]";
                var ReplaceStr = "_";
                // A source Item that is not an EmailMessage throws here, and the catch below wraps
                // it in a ConvertException.
                Microsoft.Exchange.WebServices.Data.EmailMessage oEmailMessage = (EmailMessage)SourceEmailItem.Item;

                // The MIME bytes are decoded as UTF-8 only to read the subject. The bytes
                // themselves are uploaded unchanged.
                rawContent = rawContent = oEmailMessage.MimeContent.Content;
                var Subject = PrinoVex.Web.Common.Helper.GetEmailSubject(Encoding.UTF8.GetString(rawContent, 0, rawContent.Length));
                // With no "Document_EmailFolder" mapping, parentId is null and the document falls
                // back to "ROOT".
                var parentId = converterParam.Folders.FirstOrDefault(f => f.SourceID == "Document_EmailFolder")?.DestinationID;

                Microsoft.Graph.DriveItem EmlObject = new Microsoft.Graph.DriveItem();
                EmlObject.File = new Microsoft.Graph.File();
                EmlObject.Name = Subject + ".eml";
                // Each match is replaced by "_", so a subject such as "Q1: plan/draft?" yields the
                // file name "Q1_ plan_draft_.eml".
                Regex rgx = new Regex(Mchar);
                EmlObject.Name = rgx.Replace(EmlObject.Name, ReplaceStr);
                // The "_DRIVE" suffix keeps the document's ItemID distinct from the email item's.
                // Both timestamps are the local conversion time, not the message date.
                // IsPartialData is false because FileData holds the full MIME bytes.
                DestinationMime = new DocumentItem(converterParam.DestinationEmailID, EmlObject)
                {
                    ItemID = SourceEmailItem.ItemID + "_DRIVE",
                    IsAttachment = false,
                    IsPartialData = false,
                    ItemName = Subject + ".eml",
                    SizeEstimate = rawContent.Length,
                    IsEOF = false,
                    IsNewVersion = false,
                    IsSharedDriveItem = false,
                    MimeType = "message/rfc822",
                    ParentItemID = parentId ?? "ROOT",
                    FileData = rawContent,
                    ItemDateTime = System.DateTime.Now,
                    ItemCreatedDateTime = System.DateTime.Now
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert EML MIME item", new PrinoVex.Web.Common.Error(ErrorCode.DestinationItemConvertFail, ex));
            }
            return DestinationMime;

        }

        #endregion
    }
}
