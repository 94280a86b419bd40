using Microsoft.Graph;
using PrinoVex.Web.Common;
using System;
using System.Collections.Generic;
using CultureInfo = System.Globalization.CultureInfo;
using DateTimeStyles = System.Globalization.DateTimeStyles;
using System.Linq;
using FolderType = PrinoVex.Web.Common.FolderType;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// A user's calendars and events through Graph; items carry Graph Events, their attachments
    /// DocumentItems holding Graph FileAttachments. "ROOT" is the default calendar, "Calendar".
    /// </summary>
    public class CalendarProvider : MicrosoftBaseProvider<CalendarItem>, ICalendarProvider<CalendarItem>
    {
        public const string DefaultCalendarName = "Calendar";

        /// <summary>
        /// The event with its attachments.
        /// </summary>
        public override CalendarItem Read(ProviderSelect ProviderSelect)
        {
            return Invoke(Client =>
            {
                Event Event = Client.GetEvent(UserEmailID, ProviderSelect.ItemID);
                CalendarItem Item = ToCalendarItem(Event);
                Item.Attachments = Client.ListEventAttachments(UserEmailID, Event.Id).Select(Attachment => new DocumentItem(UserEmailID, Attachment)
                {
                    ItemID = Attachment.Id,
                    ItemName = Attachment.Name,
                    Name = Attachment.Name,
                    ParentItemID = Event.Id,
                    FileData = Attachment.ContentBytes,
                    SizeEstimate = Attachment.Size ?? 0,
                    FileSize = Attachment.Size ?? 0,
                    MimeType = Attachment.ContentType,
                    IsAttachment = true,
                    IsInlineAttachment = Attachment.IsInline == true,
                }).ToList();
                Item.HasAttachments = Item.Attachments.Count > 0;
                return Item;
            }, "Error reading event");
        }

        /// <summary>
        /// The events of the calendar ParentID starting between From and To, without attachments.
        /// </summary>
        public override IPageIterator<CalendarItem> Read(ProviderQuery ProviderQuery)
        {
            DateTimeOffset? From = ProviderQuery.From.HasValue ? new DateTimeOffset(ProviderQuery.From.Value.ToUniversalTime()) : (DateTimeOffset?)null;
            DateTimeOffset? To = ProviderQuery.To.HasValue ? new DateTimeOffset(ProviderQuery.To.Value.ToUniversalTime()) : (DateTimeOffset?)null;
            return Pages(ProviderQuery, (int Top, string SkipToken, out string NextSkipToken) =>
            {
                CollectionPage<Event> Page = Invoke(Client => Client.ListEvents(UserEmailID, CalendarID(Client, ProviderQuery.ParentID), Top, SkipToken, From, To), "Error getting event page data");
                NextSkipToken = Page.NextPageToken;
                return Page.Select(Event =>
                {
                    CalendarItem Item = ToCalendarItem(Event);
                    Item.IsPartialData = Event.HasAttachments == true;
                    return Item;
                }).ToList();
            });
        }

        /// <summary>
        /// Makes the event in the calendar ParentItemID, then adds its attachments.
        /// </summary>
        public override CalendarItem Write(CalendarItem Item)
        {
            Event Event = Item.Item as Event ?? throw new ProviderException("Error writing event", new Error(ErrorCode.ExceptionOccured, new InvalidArguementException("The item holds no Graph event")));
            return Invoke(Client =>
            {
                Event Written = Client.CreateEvent(UserEmailID, CalendarID(Client, Item.ParentItemID), Event);
                foreach (DocumentItem Attachment in Item.Attachments ?? new List<DocumentItem>())
                {
                    FileAttachment File = Attachment.Item as FileAttachment ?? new FileAttachment { Name = Attachment.Name ?? Attachment.ItemName, ContentBytes = Attachment.FileData };
                    Client.AddEventAttachment(UserEmailID, Written.Id, File);
                }
                CalendarItem WrittenItem = ToCalendarItem(Written);
                WrittenItem.HasAttachments = Item.Attachments?.Count > 0;
                return WrittenItem;
            }, "Error writing event");
        }

        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            return Invoke(Client => ToFolderItem(Client.GetCalendar(UserEmailID, CalendarID(Client, ProviderSelect.ItemID))), "Error reading calendar");
        }

        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            return Pages(ProviderQuery, () => Invoke(Client => Client.ListCalendars(UserEmailID).Select(ToFolderItem).ToList(), "Error getting calendar page data"));
        }

        /// <summary>
        /// Makes the calendar ItemName; one of that name already there is taken.
        /// </summary>
        public override FolderItem WriteFolder(FolderItem Item)
        {
            string Name = Item.ItemName ?? (Item.Item as Calendar)?.Name;
            Calendar Calendar;
            try
            {
                Calendar = Invoke(Client => Client.CreateCalendar(UserEmailID, new Calendar { Name = Name }), "Error writing calendar");
            }
            catch (ProviderException ex) when (IsConflict(ex))
            {
                Calendar = Invoke(Client => Client.ListCalendars(UserEmailID).First(c => string.Equals(c.Name, Name, StringComparison.OrdinalIgnoreCase)), "Error writing calendar");
            }
            FolderItem Written = ToFolderItem(Calendar);
            Written.Path = Item.Path;
            return Written;
        }

        /// <summary>
        /// "ROOT" (or none) is the default calendar, made when missing.
        /// </summary>
        private string CalendarID(GraphServiceClient Client, string ID)
        {
            if (!string.IsNullOrEmpty(ID) && ID != RootID)
                return ID;
            Calendar Default = Client.ListCalendars(UserEmailID).FirstOrDefault(c => c.Name == DefaultCalendarName)
                ?? Client.CreateCalendar(UserEmailID, new Calendar { Name = DefaultCalendarName });
            return Default.Id;
        }

        private CalendarItem ToCalendarItem(Event Event)
        {
            return new CalendarItem(UserEmailID, Event)
            {
                ItemID = Event.Id,
                ParentItemID = Event.Id.Substring(0, Event.Id.IndexOf('/')),
                ItemName = Event.Subject,
                ItemDateTime = StartUtc(Event) ?? ToUtc(Event.CreatedDateTime),
                TimeZone = Event.Start?.TimeZone,
                HasAttachments = Event.HasAttachments == true,
            };
        }

        /// <summary>
        /// The start's wall-clock time read in its own zone (UTC when it names none or an unknown one).
        /// </summary>
        private static DateTime? StartUtc(Event Event)
        {
            if (!DateTime.TryParse(Event.Start?.DateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime Start))
                return null;
            TimeZoneInfo Zone = TimeZoneInfo.Utc;
            try
            {
                if (!string.IsNullOrEmpty(Event.Start.TimeZone))
                    Zone = TimeZoneInfo.FindSystemTimeZoneById(Event.Start.TimeZone);
            }
            catch (Exception)
            {
                Zone = TimeZoneInfo.Utc;
            }
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(Start, DateTimeKind.Unspecified), Zone);
        }

        private FolderItem ToFolderItem(Calendar Calendar)
        {
            return new FolderItem(UserEmailID, Calendar)
            {
                ItemID = Calendar.Id,
                ItemName = Calendar.Name,
                ParentItemID = RootID,
                FolderType = FolderType.Calendar,
                Path = "\\" + Calendar.Name,
            };
        }
    }
}
