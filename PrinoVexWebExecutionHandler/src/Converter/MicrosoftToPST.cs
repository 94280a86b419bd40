using Aspose.Email;
using Aspose.Email.Mapi;
using Microsoft.Exchange.WebServices.Data;
using PrinoVex.Web.Common;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Folder = PrinoVex.Web.DataProvider.Model.Resource.Folder;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// Microsoft 365 (and its archive) to personal storage (PST); ExchangeToPST hands its mail and
    /// mail and contact folders on to it. Mail becomes a MAPI message of its MIME; contacts and
    /// events go as from a PST to Exchange (Graph to EWS) and then as from Exchange to a PST.
    /// Items and folders name their source parent, which the PST destination keeps its folders
    /// by.
    /// </summary>
    public class MicrosoftToPST : ProviderToFileSystem
    {
        /// <summary>
        /// Made at first use: ExchangeToPST makes a MicrosoftToPST.
        /// </summary>
        private PSTToExchange GraphToEWS;
        private ExchangeToPST EWSToPST;

        /// <summary>
        /// The folder of the source name (cleaned and trimmed as for files) under the source parent
        /// when that parent is known; at the top when it is not, or when the destination path
        /// would pass MaxPathLength.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem Convert(FolderItem SourceFolderItem, ConverterParam ConverterParam)
        {
            FolderItem DestinationFolderItem = base.Convert(SourceFolderItem, ConverterParam);
            if (DestinationFolderItem == null)
                return null;
            Folder ParentFolder = GetFolder(SourceFolderItem.ParentItemID, ConverterParam);
            if (ParentFolder != null && (HandlerHelper.GetFolderDestinationPath(ParentFolder) + "\\" + DestinationFolderItem.ItemName).Length > ConverterParam.ModuleSettings?.Document.MaxPathLength)
                ParentFolder = null;
            DestinationFolderItem.ParentItemID = ParentFolder?.SourceID;
            DestinationFolderItem.IsRootFolder = SourceFolderItem.IsRootFolder;
            DestinationFolderItem.Path = SourceFolderItem.Path;
            return DestinationFolderItem;
        }

        /// <summary>
        /// The MAPI message of the mail's MIME (the EWS message's, else Raw), read as the source
        /// was, in the folder of its source parent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EmailItem Convert(EmailItem SourceEmailItem, ConverterParam ConverterParam)
        {
            try
            {
                byte[] Mime = (SourceEmailItem.Item as EmailMessage)?.MimeContent?.Content ?? Encoding.UTF8.GetBytes(SourceEmailItem.Raw);
                MailMessage Message = MailMessage.Load(new MemoryStream(Mime));
                MapiMessage MapiMessage = MapiMessage.FromMailMessage(Message, MapiConversionOptions.UnicodeFormat);
                if (SourceEmailItem.IsRead)
                    MapiMessage.SetMessageFlags(MapiMessageFlags.MSGFLAG_READ);
                return new EmailItem(ConverterParam.DestinationEmailID, MapiMessage)
                {
                    ItemID = SourceEmailItem.ItemID,
                    ItemName = string.IsNullOrEmpty(Message.Subject) ? "(No Subject)" : Message.Subject,
                    ParentItemID = GetFolder(SourceEmailItem.ParentItemID, ConverterParam)?.SourceID,
                    Path = SourceEmailItem.Path,
                    ThreadID = SourceEmailItem.ThreadID,
                    IsRead = SourceEmailItem.IsRead,
                    SizeEstimate = SourceEmailItem.SizeEstimate,
                    ItemDateTime = SourceEmailItem.ItemDateTime,
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert email item", new Error(ErrorCode.PROVIDER_CONVERT_EMAIL_ITEM_ERROR, ex));
            }
        }

        /// <summary>
        /// The contact as from a PST to Exchange and then from Exchange to a PST.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ContactItem Convert(ContactItem SourceContactItem, ConverterParam ConverterParam)
        {
            return ConvertThrough(SourceContactItem, Item => Sharing(ref GraphToEWS).Convert(Item, ConverterParam), Item => Sharing(ref EWSToPST).Convert(Item, ConverterParam));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CalendarItem Convert(CalendarItem SourceCalendarItem, ConverterParam ConverterParam)
        {
            return ConvertThrough(SourceCalendarItem, Item => Sharing(ref GraphToEWS).Convert(Item, ConverterParam), Item => Sharing(ref EWSToPST).Convert(Item, ConverterParam));
        }
    }
}
