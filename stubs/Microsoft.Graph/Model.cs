// Stand-in for the Microsoft Graph v4 model (the package's client core cannot be had here):
// plain model classes with the members the code reads and sets, and the base classes that carry
// the inherited ones.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.Graph
{
    public class Entity
    {
        public string Id { get; set; }
    }

    public class OutlookItem : Entity
    {
        public IEnumerable<string> Categories { get; set; }
        public DateTimeOffset? CreatedDateTime { get; set; }
        public DateTimeOffset? LastModifiedDateTime { get; set; }
    }

    public class BaseItem : Entity
    {
        public DateTimeOffset? CreatedDateTime { get; set; }
        public string Description { get; set; }
        public DateTimeOffset? LastModifiedDateTime { get; set; }
        public string Name { get; set; }
        public ItemReference ParentReference { get; set; }
        public string WebUrl { get; set; }
    }

    public class DriveItem : BaseItem
    {
        public File File { get; set; }
        public Folder Folder { get; set; }
        public long? Size { get; set; }
    }

    public class File
    {
        public string MimeType { get; set; }
    }

    public class Calendar : Entity
    {
        public string Name { get; set; }
    }

    public class MailFolder : Entity
    {
        public string DisplayName { get; set; }
        public string ParentFolderId { get; set; }
    }

    public class ContactFolder : Entity
    {
        public string DisplayName { get; set; }
        public string ParentFolderId { get; set; }
    }

    public class Attachment : Entity
    {
        public string ContentType { get; set; }
        public bool? IsInline { get; set; }
        public string Name { get; set; }
        public int? Size { get; set; }
    }

    public class FileAttachment : Attachment
    {
        public byte[] ContentBytes { get; set; }
    }

    public class EmailAddress
    {
        public string Address { get; set; }
        public string Name { get; set; }
    }

    public class Recipient
    {
        public EmailAddress EmailAddress { get; set; }
    }

    public class AttendeeBase : Recipient
    {
        public AttendeeType? Type { get; set; }
    }

    public class Attendee : AttendeeBase
    {
        public ResponseStatus Status { get; set; }
    }

    public class ResponseStatus
    {
        public ResponseType? Response { get; set; }
    }

    public class ItemBody
    {
        public string Content { get; set; }
        public BodyType? ContentType { get; set; }
    }

    public class PhysicalAddress
    {
        public string City { get; set; }
        public string CountryOrRegion { get; set; }
        public string PostalCode { get; set; }
        public string State { get; set; }
        public string Street { get; set; }
    }

    public class Location
    {
        public PhysicalAddress Address { get; set; }
        public string DisplayName { get; set; }
        public string LocationEmailAddress { get; set; }
    }

    public class DateTimeTimeZone
    {
        /// <summary>The wall-clock time as ISO 8601 text without an offset.</summary>
        public string DateTime { get; set; }
        public string TimeZone { get; set; }

        /// <summary>
        /// Takes the wall-clock value of the given time; the zone is UTC for a UTC time and
        /// otherwise left for the caller to set, since a local DateTime does not say its zone.
        /// </summary>
        public static DateTimeTimeZone FromDateTime(System.DateTime dateTime)
        {
            return new DateTimeTimeZone
            {
                DateTime = dateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture),
                TimeZone = dateTime.Kind == DateTimeKind.Utc ? "UTC" : null
            };
        }
    }

    public class RecurrencePattern
    {
        public int? DayOfMonth { get; set; }
        public IEnumerable<DayOfWeek> DaysOfWeek { get; set; }
        public DayOfWeek? FirstDayOfWeek { get; set; }
        public WeekIndex? Index { get; set; }
        public int? Interval { get; set; }
        public int? Month { get; set; }
        public RecurrencePatternType? Type { get; set; }
    }

    public class RecurrenceRange
    {
        public Date EndDate { get; set; }
        public int? NumberOfOccurrences { get; set; }
        public string RecurrenceTimeZone { get; set; }
        public Date StartDate { get; set; }
        public RecurrenceRangeType? Type { get; set; }
    }

    public class PatternedRecurrence
    {
        public RecurrencePattern Pattern { get; set; }
        public RecurrenceRange Range { get; set; }
    }

    public class Event : OutlookItem
    {
        public IEnumerable<Attendee> Attendees { get; set; }
        public ItemBody Body { get; set; }
        public string BodyPreview { get; set; }
        public DateTimeTimeZone End { get; set; }
        public bool? HasAttachments { get; set; }
        public string ICalUId { get; set; }
        public Importance? Importance { get; set; }
        public bool? IsAllDay { get; set; }
        public bool? IsCancelled { get; set; }
        public bool? IsOrganizer { get; set; }
        public bool? IsReminderOn { get; set; }
        public Location Location { get; set; }
        public string OnlineMeetingUrl { get; set; }
        public Recipient Organizer { get; set; }
        public string OriginalEndTimeZone { get; set; }
        public string OriginalStartTimeZone { get; set; }
        public PatternedRecurrence Recurrence { get; set; }
        public int? ReminderMinutesBeforeStart { get; set; }
        public bool? ResponseRequested { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
        public Sensitivity? Sensitivity { get; set; }
        public FreeBusyStatus? ShowAs { get; set; }
        public DateTimeTimeZone Start { get; set; }
        public string Subject { get; set; }
    }

    public class Contact : OutlookItem
    {
        public string AssistantName { get; set; }
        public DateTimeOffset? Birthday { get; set; }
        public PhysicalAddress BusinessAddress { get; set; }
        public string BusinessHomePage { get; set; }
        public IEnumerable<string> BusinessPhones { get; set; }
        public IEnumerable<string> Children { get; set; }
        public string CompanyName { get; set; }
        public string Department { get; set; }
        public string DisplayName { get; set; }
        public IEnumerable<EmailAddress> EmailAddresses { get; set; }
        public string FileAs { get; set; }
        public string Generation { get; set; }
        public string GivenName { get; set; }
        public PhysicalAddress HomeAddress { get; set; }
        public IEnumerable<string> HomePhones { get; set; }
        public IEnumerable<string> ImAddresses { get; set; }
        public string Initials { get; set; }
        public string JobTitle { get; set; }
        public string Manager { get; set; }
        public string MiddleName { get; set; }
        public string MobilePhone { get; set; }
        public string NickName { get; set; }
        public string OfficeLocation { get; set; }
        public PhysicalAddress OtherAddress { get; set; }
        public string ParentFolderId { get; set; }
        public string PersonalNotes { get; set; }
        public string Profession { get; set; }
        public string SpouseName { get; set; }
        public string Surname { get; set; }
        public string Title { get; set; }
        public string YomiCompanyName { get; set; }
        public string YomiGivenName { get; set; }
        public string YomiSurname { get; set; }
    }
}
