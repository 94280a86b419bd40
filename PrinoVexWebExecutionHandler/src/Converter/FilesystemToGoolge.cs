using Google.Apis.Gmail.v1.Data;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// File system, MBOX or MSG to Google Workspace (the name is as HandlerHelper picks it): mail
    /// folders become Gmail labels as BaseImportConverter names them, a message's MIME (Raw) goes
    /// under the label of its folder; contacts and events are read as for Microsoft 365 and go on
    /// to Google as from Microsoft 365, as do other folders and the files.
    /// </summary>
    public class FilesystemToGoolge : FilesystemToMicrosoft
    {
        private MicrosoftToGoogle GraphToGoogle;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem Convert(FolderItem SourceFolderItem, ConverterParam ConverterParam)
        {
            return ConverterParam.WorkLoadType == WorkLoadType.Email
                ? GetGsuiteFolder(SourceFolderItem, ConverterParam)
                : Sharing(ref GraphToGoogle).Convert(SourceFolderItem, ConverterParam);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EmailItem Convert(EmailItem SourceEmailItem, ConverterParam ConverterParam)
        {
            try
            {
                string Label = GetFolder(SourceEmailItem.ParentItemID, ConverterParam)?.DestinationID;
                List<string> Labels = new List<string>();
                if (Label != null && Label != "ROOT")
                    Labels.Add(Label);
                if (!SourceEmailItem.IsRead)
                    Labels.Add("UNREAD");
                return new EmailItem(ConverterParam.DestinationEmailID, new Message
                {
                    Raw = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(SourceEmailItem.Raw)).TrimEnd('=').Replace('+', '-').Replace('/', '_'),
                    LabelIds = Labels,
                })
                {
                    ItemID = SourceEmailItem.ItemID,
                    ItemName = SourceEmailItem.ItemName,
                    ParentItemID = Label,
                    IsRead = SourceEmailItem.IsRead,
                    SizeEstimate = SourceEmailItem.SizeEstimate,
                    ItemDateTime = SourceEmailItem.ItemDateTime,
                };
            }
            catch (System.Exception ex)
            {
                throw new ConvertException("Error convert email item", new Error(ErrorCode.ERROR_EMAIL_NOT_CONVERTED, ex));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DocumentItem Convert(DocumentItem SourceDocumentItem, ConverterParam ConverterParam)
        {
            return Sharing(ref GraphToGoogle).Convert(SourceDocumentItem, ConverterParam);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ContactItem Convert(ContactItem SourceContactItem, ConverterParam ConverterParam)
        {
            return ConvertThrough(SourceContactItem, Item => base.Convert(Item, ConverterParam), Item => Sharing(ref GraphToGoogle).Convert(Item, ConverterParam));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CalendarItem Convert(CalendarItem SourceCalendarItem, ConverterParam ConverterParam)
        {
            return ConvertThrough(SourceCalendarItem, Item => base.Convert(Item, ConverterParam), Item => Sharing(ref GraphToGoogle).Convert(Item, ConverterParam));
        }
    }
}
