using Google.Apis.Calendar.v3.Data;
using Google.Apis.Gmail.v1.Data;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EWS = Microsoft.Exchange.WebServices.Data;
using PeopleData = Google.Apis.PeopleService.v1.Data;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// Lotus Notes to Google Workspace: items are built as for Exchange; a message then goes as
    /// its MIME under the label of its folder (a label named by the folder's path), contacts and
    /// appointments as Graph contacts and events on to Google as from Microsoft 365.
    /// </summary>
    public class LotusNotesToGoogle : LotusNotesToExchange
    {
        private MicrosoftToGoogle GraphToGoogle;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem Convert(FolderItem SourceFolderItem, ConverterParam ConverterParam)
        {
            FolderItem DestinationFolderItem = base.Convert(SourceFolderItem, ConverterParam);
            if (DestinationFolderItem == null)
                return null;
            switch (ConverterParam.WorkLoadType)
            {
                case WorkLoadType.Calendar:
                    DestinationFolderItem.Item = new CalendarListEntry { Summary = DestinationFolderItem.ItemName };
                    break;
                case WorkLoadType.Contact:
                    DestinationFolderItem.Item = new PeopleData.ContactGroup { Name = DestinationFolderItem.ItemName };
                    break;
                default:
                    DestinationFolderItem.Item = new Label { Name = (DestinationFolderItem.Path ?? DestinationFolderItem.ItemName).Trim('\\').Replace('\\', '/'), Type = "user" };
                    break;
            }
            if (DestinationFolderItem.ParentItemID == "ROOT")
                DestinationFolderItem.ParentItemID = null;
            return DestinationFolderItem;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EmailItem Convert(EmailItem SourceEmailItem, ConverterParam ConverterParam)
        {
            EmailItem DestinationEmailItem = base.Convert(SourceEmailItem, ConverterParam);
            if (DestinationEmailItem?.Item is EWS.EmailMessage Message)
            {
                List<string> Labels = new List<string>();
                if (DestinationEmailItem.ParentItemID != "ROOT")
                    Labels.Add(DestinationEmailItem.ParentItemID);
                if (!Message.IsRead)
                    Labels.Add("UNREAD");
                DestinationEmailItem.Item = new Message { Raw = System.Convert.ToBase64String(Message.MimeContent.Content).TrimEnd('=').Replace('+', '-').Replace('/', '_'), LabelIds = Labels };
            }
            return DestinationEmailItem;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ContactItem Convert(ContactItem SourceContactItem, ConverterParam ConverterParam)
        {
            return ConvertThrough(SourceContactItem, Item =>
            {
                ContactItem EWSItem = base.Convert(Item, ConverterParam);
                EWSItem.Item = ExchangeToO365.ToGraphContact((EWS.Contact)EWSItem.Item);
                return EWSItem;
            }, Item => Sharing(ref GraphToGoogle).Convert(Item, ConverterParam));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CalendarItem Convert(CalendarItem SourceCalendarItem, ConverterParam ConverterParam)
        {
            return ConvertThrough(SourceCalendarItem, Item =>
            {
                CalendarItem EWSItem = base.Convert(Item, ConverterParam);
                EWSItem.Item = ExchangeToO365.ToGraphEvent((EWS.Appointment)EWSItem.Item);
                return EWSItem;
            }, Item => Sharing(ref GraphToGoogle).Convert(Item, ConverterParam));
        }
    }
}
