using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.Google
{
    /// <summary>
    /// The user's Google calendars (the folders) and their events.
    /// </summary>
    public class CalendarProvider : GoogleBaseProvider<CalendarItem>, ICalendarProvider<CalendarItem>
    {
        public CalendarService CalendarServiceObj;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IProvider<CalendarItem> Initialize()
        {
            base.Initialize();
            CalendarServiceObj = new CalendarService(ServiceInitializer);
            return this;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CalendarItem Read(ProviderSelect ProviderSelect)
        {
            try
            {
                string CalendarID = string.IsNullOrEmpty(ProviderSelect.ParentID) ? "primary" : ProviderSelect.ParentID;
                return ToCalendarItem(CalendarServiceObj.Events.Get(CalendarID, ProviderSelect.ItemID).Execute(), CalendarID);
            }
            catch (Exception Ex)
            {
                throw Fail("Error reading calendar item", Ex);
            }
        }

        private CalendarItem ToCalendarItem(Event Event, string CalendarID)
        {
            return new CalendarItem(UserEmailID, Event)
            {
                ItemID = Event.Id,
                ItemName = Event.Summary,
                ParentItemID = CalendarID,
                ItemDateTime = Event.Updated ?? Event.Created ?? default(DateTime),
                TimeZone = Event.Start?.TimeZone,
                HasAttachments = Event.Attachments != null && Event.Attachments.Count > 0
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<CalendarItem> Read(ProviderQuery ProviderQuery)
        {
            EventIterator EventIterator = new EventIterator(this);
            EventIterator.Initialize(ProviderQuery);
            return EventIterator;
        }

        /// <summary>
        /// Pages through the events of a calendar (ParentID; the primary one without it) that
        /// fall between From and To.
        /// </summary>
        public class EventIterator : BasePageIterator<CalendarItem>
        {
            private readonly CalendarProvider Context;
            private EventsResource.ListRequest ListRequestObj;
            private Events EventsList;
            private string CalendarID;

            public EventIterator(CalendarProvider Context)
            {
                this.Context = Context;
                this.UserEmailID = this.Context.UserEmailID;
                this.Authenticator = this.Context.Authenticator;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                CalendarID = string.IsNullOrEmpty(ProviderQuery.ParentID) ? "primary" : ProviderQuery.ParentID;
                ListRequestObj = Context.CalendarServiceObj.Events.List(CalendarID);
                ListRequestObj.TimeMin = ProviderQuery.From;
                ListRequestObj.TimeMax = ProviderQuery.To;
                ListRequestObj.MaxResults = ProviderQuery.PageSize;
                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override List<CalendarItem> GetPageData()
            {
                try
                {
                    if (EventsList != null && EventsList.NextPageToken != null)
                    {
                        ListRequestObj.PageToken = EventsList.NextPageToken;
                    }
                    EventsList = ListRequestObj.Execute();
                    return (EventsList.Items ?? new List<Event>()).Select(Event => Context.ToCalendarItem(Event, CalendarID)).ToList();
                }
                catch (Exception Ex)
                {
                    throw Fail("Error getting calendar page data", Ex);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool HasNextPage()
            {
                return EventsList != null && EventsList.NextPageToken != null;
            }
        }

        /// <summary>
        /// Adds the event to the calendar its ParentItemID names when that is one of the user's
        /// calendars, else to the primary calendar.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CalendarItem Write(CalendarItem Item)
        {
            try
            {
                string CalendarID = Item.ParentItemID != null && Calendars().Any(Entry => Entry.Id == Item.ParentItemID) ? Item.ParentItemID : "primary";
                return ToCalendarItem(CalendarServiceObj.Events.Insert((Event)Item.Item, CalendarID).Execute(), CalendarID);
            }
            catch (Exception Ex)
            {
                throw Fail("Error writing calendar item", Ex);
            }
        }

        private List<CalendarListEntry> Calendars()
        {
            var Entries = new List<CalendarListEntry>();
            var Request = CalendarServiceObj.CalendarList.List();
            CalendarList Page;
            do
            {
                Page = Request.Execute();
                Entries.AddRange(Page.Items ?? new List<CalendarListEntry>());
                Request.PageToken = Page.NextPageToken;
            }
            while (Page.NextPageToken != null);
            return Entries;
        }

        private FolderItem ToFolderItem(CalendarListEntry Entry)
        {
            return new FolderItem(UserEmailID, Entry)
            {
                ItemID = Entry.Id,
                ItemName = Entry.Summary,
                Path = Entry.Summary,
                FolderType = FolderType.CalendarEvents,
                IsRootFolder = Entry.Primary == true
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            try
            {
                CalendarListEntry Entry = Calendars().FirstOrDefault(e => e.Id == ProviderSelect.ItemID || (ProviderSelect.ItemID == "primary" && e.Primary == true));
                if (Entry == null)
                {
                    throw new InvalidArguementException("No calendar " + ProviderSelect.ItemID);
                }
                return ToFolderItem(Entry);
            }
            catch (Exception Ex)
            {
                throw Fail("Error reading calendar folder", Ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            CalendarFolderIterator FolderIterator = new CalendarFolderIterator(this);
            FolderIterator.Initialize(ProviderQuery);
            return FolderIterator;
        }

        /// <summary>
        /// Pages through the user's calendar list.
        /// </summary>
        public class CalendarFolderIterator : BasePageIterator<FolderItem>
        {
            private readonly CalendarProvider Context;
            private CalendarListResource.ListRequest ListRequestObj;
            private CalendarList CalendarList;

            public CalendarFolderIterator(CalendarProvider Context)
            {
                this.Context = Context;
                this.UserEmailID = this.Context.UserEmailID;
                this.Authenticator = this.Context.Authenticator;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                ListRequestObj = Context.CalendarServiceObj.CalendarList.List();
                ListRequestObj.MaxResults = ProviderQuery.PageSize;
                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override List<FolderItem> GetPageData()
            {
                try
                {
                    if (CalendarList != null && CalendarList.NextPageToken != null)
                    {
                        ListRequestObj.PageToken = CalendarList.NextPageToken;
                    }
                    CalendarList = ListRequestObj.Execute();
                    return (CalendarList.Items ?? new List<CalendarListEntry>()).Select(Context.ToFolderItem).ToList();
                }
                catch (Exception Ex)
                {
                    throw Fail("Error getting calendar folder page data", Ex);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool HasNextPage()
            {
                return CalendarList != null && CalendarList.NextPageToken != null;
            }
        }

        /// <summary>
        /// The primary calendar for an entry marked primary or named by the user's address; else
        /// the calendar of that summary, made when there is none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem WriteFolder(FolderItem Item)
        {
            try
            {
                CalendarListEntry Wanted = (CalendarListEntry)Item.Item;
                var Entries = Calendars();
                CalendarListEntry Entry = Wanted.Primary == true || string.Equals(Wanted.Id, UserEmailID, StringComparison.OrdinalIgnoreCase)
                    ? Entries.First(e => e.Primary == true)
                    : Entries.FirstOrDefault(e => e.Primary != true && string.Equals(e.Summary, Wanted.Summary, StringComparison.OrdinalIgnoreCase));
                if (Entry == null)
                {
                    Calendar Created = CalendarServiceObj.Calendars.Insert(new Calendar { Summary = Wanted.Summary }).Execute();
                    Entry = new CalendarListEntry { Id = Created.Id, Summary = Created.Summary };
                }
                FolderItem Written = ToFolderItem(Entry);
                Written.ParentItemID = Item.ParentItemID;
                Written.FolderType = Item.FolderType;
                Written.ItemDateTime = Item.ItemDateTime;
                return Written;
            }
            catch (Exception Ex)
            {
                throw Fail("Error writing calendar folder", Ex);
            }
        }
    }
}
