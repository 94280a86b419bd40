using Microsoft.Graph;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using EmailMessage = Microsoft.Exchange.WebServices.Data.EmailMessage;
using ExchangeService = Microsoft.Exchange.WebServices.Data.ExchangeService;
using ExtendedPropertyDefinition = Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition;
using Flag = Microsoft.Exchange.WebServices.Data.Flag;
using ItemFlagStatus = Microsoft.Exchange.WebServices.Data.ItemFlagStatus;
using MapiPropertyType = Microsoft.Exchange.WebServices.Data.MapiPropertyType;
using MimeContent = Microsoft.Exchange.WebServices.Data.MimeContent;
using CalendarData = Google.Apis.Calendar.v3.Data;
using GmailMessage = Google.Apis.Gmail.v1.Data.Message;
using PeopleData = Google.Apis.PeopleService.v1.Data;
using GoogleEvent = Google.Apis.Calendar.v3.Data.Event;
using Person = Google.Apis.PeopleService.v1.Data.Person;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// Google Workspace to Microsoft 365: a Gmail message becomes an EWS message of its MIME, a
    /// label the mail folder of its last name part (system labels as Microsoft 365's folders),
    /// a person a Graph contact, a Google event a Graph event (its recurrence is not carried
    /// over); calendars, contact groups and Drive files go as between Microsoft 365 mailboxes.
    /// </summary>
    public class GoogleToMicrosoft : MicrosoftToMicrosoft
    {
        private static readonly Dictionary<string, string> SystemLabelFolders = new Dictionary<string, string>
        {
            { "INBOX", "Inbox" },
            { "SENT", "Sent Items" },
            { "DRAFT", "Drafts" },
            { "SPAM", "Junk Email" },
            { "TRASH", "Deleted Items" },
            { "CATEGORY_PERSONAL", "Archive" },
        };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem Convert(FolderItem SourceFolderItem, ConverterParam ConverterParam)
        {
            FolderItem DestinationFolderItem = base.Convert(SourceFolderItem, ConverterParam);
            if (DestinationFolderItem.Item is MailFolder MailFolder)
            {
                string Name = SourceFolderItem.ItemName.Split('/').Last();
                DestinationFolderItem.ItemName = MailFolder.DisplayName = SystemLabelFolders.TryGetValue(SourceFolderItem.ItemID ?? "", out string Standard) ? Standard : Name;
            }
            return DestinationFolderItem;
        }

        /// <summary>
        /// The EWS message of the Gmail message's MIME (Raw, base64url), unread when it has the
        /// UNREAD label, flagged when STARRED, dated as it was received.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EmailItem Convert(EmailItem SourceEmailItem, ConverterParam ConverterParam)
        {
            try
            {
                GmailMessage Message = (GmailMessage)SourceEmailItem.Item;
                bool IsRead = Message.LabelIds?.Contains("UNREAD") != true;
                EmailMessage DestinationMessage = new EmailMessage(new ExchangeService())
                {
                    MimeContent = new MimeContent("UTF-8", Encoding.UTF8.GetBytes(Helper.GetMimeFromEmailRaw(Message.Raw))),
                    IsRead = IsRead,
                    Flag = new Flag { FlagStatus = Message.LabelIds?.Contains("STARRED") == true ? ItemFlagStatus.Flagged : ItemFlagStatus.NotFlagged },
                };
                DateTime Received = Message.InternalDate.HasValue ? DateTimeOffset.FromUnixTimeMilliseconds(Message.InternalDate.Value).UtcDateTime : SourceEmailItem.ItemDateTime.ToUniversalTime();
                foreach (int Tag in new[] { 0x0E06, 0x0039 })
                    DestinationMessage.SetExtendedProperty(new ExtendedPropertyDefinition(Tag, MapiPropertyType.SystemTime), Received.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
                EmailItem DestinationEmailItem = base.Convert(SourceEmailItem, ConverterParam);
                DestinationEmailItem.Item = DestinationMessage;
                DestinationEmailItem.IsRead = IsRead;
                return DestinationEmailItem;
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert email item", new Error(ErrorCode.DestinationItemConvertFail, ex));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ContactItem Convert(ContactItem SourceContactItem, ConverterParam ConverterParam)
        {
            ContactItem DestinationContactItem = base.Convert(SourceContactItem, ConverterParam);
            if (SourceContactItem.Item is Person Person)
            {
                var Name = Person.Names?.FirstOrDefault();
                var Organization = Person.Organizations?.FirstOrDefault();
                var Birthday = Person.Birthdays?.FirstOrDefault()?.Date;
                List<string> Phones(params string[] Types) => (Person.PhoneNumbers ?? new List<PeopleData.PhoneNumber>())
                    .Where(p => Types.Contains(p.Type?.ToLowerInvariant())).Select(p => p.Value).ToList();
                PhysicalAddress Address(string Type) => (Person.Addresses ?? new List<PeopleData.Address>()).Where(a => a.Type?.ToLowerInvariant() == Type)
                    .Select(a => new PhysicalAddress { Street = a.StreetAddress, City = a.City, State = a.Region, PostalCode = a.PostalCode, CountryOrRegion = a.Country }).FirstOrDefault();
                DestinationContactItem.Item = new Contact
                {
                    DisplayName = Name?.DisplayName,
                    GivenName = Name?.GivenName,
                    MiddleName = Name?.MiddleName,
                    Surname = Name?.FamilyName,
                    NickName = Person.Nicknames?.FirstOrDefault()?.Value,
                    CompanyName = Organization?.Name,
                    JobTitle = Organization?.Title,
                    Department = Organization?.Department,
                    OfficeLocation = Organization?.Location,
                    EmailAddresses = (Person.EmailAddresses ?? new List<PeopleData.EmailAddress>())
                        .Select(e => new Microsoft.Graph.EmailAddress { Address = e.Value, Name = e.DisplayName ?? Name?.DisplayName }).ToList(),
                    BusinessPhones = Phones("work"),
                    HomePhones = Phones("home"),
                    MobilePhone = Phones("mobile").FirstOrDefault(),
                    BusinessAddress = Address("work"),
                    HomeAddress = Address("home"),
                    Birthday = Birthday?.Year > 0 && Birthday.Month > 0 && Birthday.Day > 0
                        ? new DateTimeOffset(Birthday.Year.Value, Birthday.Month.Value, Birthday.Day.Value, 0, 0, 0, TimeSpan.Zero) : (DateTimeOffset?)null,
                    PersonalNotes = Person.Biographies?.FirstOrDefault()?.Value,
                };
            }
            return DestinationContactItem;
        }

        /// <summary>
        /// The Graph event of a Google event: times in their zone (Windows ids), all-day dates,
        /// attendees at their destination addresses, free or busy by its transparency.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CalendarItem Convert(CalendarItem SourceCalendarItem, ConverterParam ConverterParam)
        {
            CalendarItem DestinationCalendarItem = base.Convert(SourceCalendarItem, ConverterParam);
            if (SourceCalendarItem.Item is GoogleEvent Source)
            {
                DateTimeTimeZone Time(CalendarData.EventDateTime Value)
                {
                    if (Value == null)
                        return null;
                    string Zone = Value.TimeZone ?? SourceCalendarItem.TimeZone;
                    Zone = Zone != null && TimeZoneConverter.TZConvert.TryIanaToWindows(Zone, out string Windows) ? Windows : Zone ?? "UTC";
                    if (Value.Date != null)
                        return new DateTimeTimeZone { DateTime = Value.Date + "T00:00:00", TimeZone = Zone };
                    DateTimeOffset At = DateTimeOffset.Parse(Value.DateTimeRaw, CultureInfo.InvariantCulture);
                    return new DateTimeTimeZone { DateTime = At.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss"), TimeZone = "UTC" };
                }
                Event Event = new Event
                {
                    Subject = Source.Summary,
                    Body = new ItemBody { Content = Source.Description, ContentType = BodyType.Html },
                    Location = string.IsNullOrEmpty(Source.Location) ? null : new Location { DisplayName = Source.Location },
                    Start = Time(Source.Start),
                    End = Time(Source.End),
                    IsAllDay = Source.Start?.Date != null,
                    ShowAs = Source.Transparency == "transparent" ? FreeBusyStatus.Free : FreeBusyStatus.Busy,
                    Sensitivity = Source.Visibility == "private" || Source.Visibility == "confidential" ? Sensitivity.Private : Sensitivity.Normal,
                    OnlineMeetingUrl = Source.HangoutLink,
                    Organizer = Source.Organizer?.Email == null ? null : new Recipient { EmailAddress = new Microsoft.Graph.EmailAddress { Address = Source.Organizer.Email, Name = Source.Organizer.DisplayName } },
                    Attendees = (Source.Attendees ?? new List<CalendarData.EventAttendee>()).Select(a => new Attendee
                    {
                        Type = a.Resource == true ? AttendeeType.Resource : a.Optional == true ? AttendeeType.Optional : AttendeeType.Required,
                        EmailAddress = new Microsoft.Graph.EmailAddress { Address = a.Email, Name = a.DisplayName },
                    }).ToList(),
                };
                Event.OriginalStartTimeZone = Event.Start?.TimeZone;
                Event.OriginalEndTimeZone = Event.End?.TimeZone;
                MapAddresses(Event, ConverterParam);
                DestinationCalendarItem.Item = Event;
            }
            return DestinationCalendarItem;
        }
    }
}
