// Stand-in for Exchange Web Services: property definitions, the schemas that name them, property
// sets and MAPI extended properties. A property's name is its key in an object's values and in
// the item files on disk (see MailboxStore.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class PropertyDefinitionBase
    {
        internal abstract string Key { get; }
    }

    public sealed class PropertyDefinition : PropertyDefinitionBase
    {
        private static readonly Dictionary<string, PropertyDefinition> byName = new Dictionary<string, PropertyDefinition>(StringComparer.OrdinalIgnoreCase);

        internal PropertyDefinition(string name, Type type, bool stored = true)
        {
            Name = name;
            Type = type;
            Stored = stored;
            lock (byName)
            {
                byName.TryAdd(name, this);
            }
        }

        internal string Name { get; }

        /// <summary>The type its value has in an object and is read back as from a file.</summary>
        internal Type Type { get; }

        /// <summary>False for values the store works out (ids, size, ...), which are not written to files.</summary>
        internal bool Stored { get; }

        internal override string Key => Name;

        internal static PropertyDefinition Find(string name)
        {
            // The schema classes register their definitions when first touched.
            _ = ItemSchema.Subject; _ = AppointmentSchema.Start; _ = ContactSchema.DisplayName; _ = EmailMessageSchema.IsRead; _ = FolderSchema.FolderClass;
            lock (byName)
            {
                return byName.TryGetValue(name, out var definition) ? definition : null;
            }
        }
    }

    public sealed class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType)
        {
            Tag = tag;
            MapiType = mapiType;
        }

        public int? Tag { get; }

        public MapiPropertyType MapiType { get; }

        internal override string Key => "0x" + Tag.Value.ToString("X4", CultureInfo.InvariantCulture);

        /// <summary>Brings a value given as text or another type to this property's MAPI type.</summary>
        internal object Normalize(object value)
        {
            if (value == null) return null;
            switch (MapiType)
            {
                case MapiPropertyType.Integer:
                    return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case MapiPropertyType.Boolean:
                    if (value is string text)
                        return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
                    return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                case MapiPropertyType.SystemTime:
                    var time = value is DateTime dateTime ? dateTime : DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                    return time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }

    public sealed class ExtendedProperty
    {
        internal ExtendedProperty(ExtendedPropertyDefinition propertyDefinition, object value)
        {
            PropertyDefinition = propertyDefinition;
            Value = value;
        }

        public ExtendedPropertyDefinition PropertyDefinition { get; }

        public object Value { get; internal set; }
    }

    public sealed class ExtendedPropertyCollection : IEnumerable<ExtendedProperty>
    {
        private readonly List<ExtendedProperty> properties = new List<ExtendedProperty>();

        public int Count => properties.Count;

        internal ExtendedProperty Find(int tag) => properties.FirstOrDefault(p => p.PropertyDefinition.Tag == tag);

        internal void Set(ExtendedPropertyDefinition definition, object value)
        {
            var existing = Find(definition.Tag.Value);
            if (existing != null) properties.Remove(existing);
            properties.Add(new ExtendedProperty(definition, value));
        }

        public IEnumerator<ExtendedProperty> GetEnumerator() => properties.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The properties a bind or a find loads. With FirstClassProperties everything the store holds
    /// is loaded except MimeContent, which is loaded only when named; otherwise only the id and the
    /// named properties are.
    /// </summary>
    public sealed class PropertySet : IEnumerable<PropertyDefinitionBase>
    {
        private readonly List<PropertyDefinitionBase> properties = new List<PropertyDefinitionBase>();

        public PropertySet(params PropertyDefinitionBase[] additionalProperties)
        {
            properties.AddRange(additionalProperties ?? new PropertyDefinitionBase[0]);
        }

        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties) : this(additionalProperties)
        {
            FirstClass = basePropertySet == BasePropertySet.FirstClassProperties;
        }

        internal bool FirstClass { get; }

        /// <summary>When Text, HTML bodies are loaded converted to plain text.</summary>
        public BodyType? RequestedBodyType { get; set; }

        public void Add(PropertyDefinitionBase property) => properties.Add(property);

        internal bool Includes(string key)
        {
            if (key == ItemSchema.Id.Key) return true;
            if (FirstClass && key != ItemSchema.MimeContent.Key) return true;
            return properties.Any(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase));
        }

        internal bool IncludesExtended(int tag) => FirstClass || properties.OfType<ExtendedPropertyDefinition>().Any(p => p.Tag == tag);

        public IEnumerator<PropertyDefinitionBase> GetEnumerator() => properties.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinition Id = new PropertyDefinition("Id", typeof(ItemId), false);
        public static readonly PropertyDefinition ParentFolderId = new PropertyDefinition("ParentFolderId", typeof(FolderId), false);
        public static readonly PropertyDefinition Size = new PropertyDefinition("Size", typeof(int), false);
        public static readonly PropertyDefinition MimeContent = new PropertyDefinition("MimeContent", typeof(MimeContent), false);
        public static readonly PropertyDefinition Attachments = new PropertyDefinition("Attachments", typeof(AttachmentCollection), false);
        public static readonly PropertyDefinition HasAttachments = new PropertyDefinition("HasAttachments", typeof(bool), false);
        public static readonly PropertyDefinition ConversationId = new PropertyDefinition("ConversationId", typeof(ConversationId), false);
        public static readonly PropertyDefinition InternetMessageHeaders = new PropertyDefinition("InternetMessageHeaders", typeof(string), false);
        public static readonly PropertyDefinition ItemClass = new PropertyDefinition("ItemClass", typeof(string));
        public static readonly PropertyDefinition Subject = new PropertyDefinition("Subject", typeof(string));
        public static readonly PropertyDefinition Body = new PropertyDefinition("Body", typeof(MessageBody));
        public static readonly PropertyDefinition Categories = new PropertyDefinition("Categories", typeof(StringList));
        public static readonly PropertyDefinition Importance = new PropertyDefinition("Importance", typeof(Importance));
        public static readonly PropertyDefinition Sensitivity = new PropertyDefinition("Sensitivity", typeof(Sensitivity));
        public static readonly PropertyDefinition Flag = new PropertyDefinition("Flag", typeof(Flag));
        public static readonly PropertyDefinition DateTimeCreated = new PropertyDefinition("DateTimeCreated", typeof(DateTime));
        public static readonly PropertyDefinition DateTimeReceived = new PropertyDefinition("DateTimeReceived", typeof(DateTime));
        public static readonly PropertyDefinition DateTimeSent = new PropertyDefinition("DateTimeSent", typeof(DateTime));
        public static readonly PropertyDefinition LastModifiedTime = new PropertyDefinition("LastModifiedTime", typeof(DateTime));
        public static readonly PropertyDefinition IsDraft = new PropertyDefinition("IsDraft", typeof(bool));
        public static readonly PropertyDefinition IsResend = new PropertyDefinition("IsResend", typeof(bool));
        public static readonly PropertyDefinition IsReminderSet = new PropertyDefinition("IsReminderSet", typeof(bool));
        public static readonly PropertyDefinition ReminderDueBy = new PropertyDefinition("ReminderDueBy", typeof(DateTime));
        public static readonly PropertyDefinition ReminderMinutesBeforeStart = new PropertyDefinition("ReminderMinutesBeforeStart", typeof(int));
    }

    public static class EmailMessageSchema
    {
        public static readonly PropertyDefinition IsRead = new PropertyDefinition("IsRead", typeof(bool));
        public static readonly PropertyDefinition InternetMessageId = new PropertyDefinition("InternetMessageId", typeof(string));
    }

    public static class FolderSchema
    {
        public static readonly PropertyDefinition Id = new PropertyDefinition("Id", typeof(FolderId), false);
        public static readonly PropertyDefinition ParentFolderId = ItemSchema.ParentFolderId;
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("DisplayName", typeof(string));
        public static readonly PropertyDefinition FolderClass = new PropertyDefinition("FolderClass", typeof(string));
    }

    public static class AppointmentSchema
    {
        public static readonly PropertyDefinition Start = new PropertyDefinition("Start", typeof(DateTime));
        public static readonly PropertyDefinition End = new PropertyDefinition("End", typeof(DateTime));
        public static readonly PropertyDefinition StartTimeZone = new PropertyDefinition("StartTimeZone", typeof(TimeZoneInfo));
        public static readonly PropertyDefinition EndTimeZone = new PropertyDefinition("EndTimeZone", typeof(TimeZoneInfo));
        public static readonly PropertyDefinition TimeZone = new PropertyDefinition("TimeZone", typeof(string));
        public static readonly PropertyDefinition IsAllDayEvent = new PropertyDefinition("IsAllDayEvent", typeof(bool));
        public static readonly PropertyDefinition Location = new PropertyDefinition("Location", typeof(string));
        public static readonly PropertyDefinition LegacyFreeBusyStatus = new PropertyDefinition("LegacyFreeBusyStatus", typeof(LegacyFreeBusyStatus));
        public static readonly PropertyDefinition Recurrence = new PropertyDefinition("Recurrence", typeof(Recurrence));
        public static readonly PropertyDefinition RequiredAttendees = new PropertyDefinition("RequiredAttendees", typeof(AttendeeCollection));
        public static readonly PropertyDefinition OptionalAttendees = new PropertyDefinition("OptionalAttendees", typeof(AttendeeCollection));
        public static readonly PropertyDefinition IsCancelled = new PropertyDefinition("IsCancelled", typeof(bool));
        public static readonly PropertyDefinition AppointmentState = new PropertyDefinition("AppointmentState", typeof(int));
        public static readonly PropertyDefinition AppointmentType = new PropertyDefinition("AppointmentType", typeof(string));
        public static readonly PropertyDefinition ICalRecurrenceId = new PropertyDefinition("ICalRecurrenceId", typeof(DateTime));
        public static readonly PropertyDefinition OriginalStart = new PropertyDefinition("OriginalStart", typeof(DateTime));
        public static readonly PropertyDefinition FirstOccurrence = new PropertyDefinition("FirstOccurrence", typeof(DateTime));
        public static readonly PropertyDefinition LastOccurrence = new PropertyDefinition("LastOccurrence", typeof(DateTime));
        public static readonly PropertyDefinition ModifiedOccurrences = new PropertyDefinition("ModifiedOccurrences", typeof(List<DateTime>));
        public static readonly PropertyDefinition IsMeeting = new PropertyDefinition("IsMeeting", typeof(bool), false);
        public static readonly PropertyDefinition IsRecurring = new PropertyDefinition("IsRecurring", typeof(bool), false);
        internal static readonly PropertyDefinition Resources = new PropertyDefinition("Resources", typeof(AttendeeCollection));
        internal static readonly PropertyDefinition Organizer = new PropertyDefinition("Organizer", typeof(EmailAddress));
        internal static readonly PropertyDefinition MeetingWorkspaceUrl = new PropertyDefinition("MeetingWorkspaceUrl", typeof(string));
    }

    public static class ContactSchema
    {
        public static readonly PropertyDefinition DisplayName = FolderSchema.DisplayName;
        internal static readonly PropertyDefinition GivenName = new PropertyDefinition("GivenName", typeof(string));
        internal static readonly PropertyDefinition MiddleName = new PropertyDefinition("MiddleName", typeof(string));
        internal static readonly PropertyDefinition Surname = new PropertyDefinition("Surname", typeof(string));
        internal static readonly PropertyDefinition Title = new PropertyDefinition("Title", typeof(string));
        internal static readonly PropertyDefinition Initials = new PropertyDefinition("Initials", typeof(string));
        internal static readonly PropertyDefinition Generation = new PropertyDefinition("Generation", typeof(string));
        internal static readonly PropertyDefinition NickName = new PropertyDefinition("NickName", typeof(string));
        internal static readonly PropertyDefinition FileAs = new PropertyDefinition("FileAs", typeof(string));
        internal static readonly PropertyDefinition PhoneticFirstName = new PropertyDefinition("PhoneticFirstName", typeof(string));
        internal static readonly PropertyDefinition PhoneticLastName = new PropertyDefinition("PhoneticLastName", typeof(string));
        internal static readonly PropertyDefinition PhoneticFullName = new PropertyDefinition("PhoneticFullName", typeof(string));
        internal static readonly PropertyDefinition CompanyName = new PropertyDefinition("CompanyName", typeof(string));
        internal static readonly PropertyDefinition Companies = new PropertyDefinition("Companies", typeof(StringList));
        internal static readonly PropertyDefinition Department = new PropertyDefinition("Department", typeof(string));
        internal static readonly PropertyDefinition JobTitle = new PropertyDefinition("JobTitle", typeof(string));
        internal static readonly PropertyDefinition Profession = new PropertyDefinition("Profession", typeof(string));
        internal static readonly PropertyDefinition Manager = new PropertyDefinition("Manager", typeof(string));
        internal static readonly PropertyDefinition AssistantName = new PropertyDefinition("AssistantName", typeof(string));
        internal static readonly PropertyDefinition OfficeLocation = new PropertyDefinition("OfficeLocation", typeof(string));
        internal static readonly PropertyDefinition BusinessHomePage = new PropertyDefinition("BusinessHomePage", typeof(string));
        internal static readonly PropertyDefinition SpouseName = new PropertyDefinition("SpouseName", typeof(string));
        internal static readonly PropertyDefinition Children = new PropertyDefinition("Children", typeof(StringList));
        internal static readonly PropertyDefinition Birthday = new PropertyDefinition("Birthday", typeof(DateTime?));
        internal static readonly PropertyDefinition WeddingAnniversary = new PropertyDefinition("WeddingAnniversary", typeof(DateTime?));
        internal static readonly PropertyDefinition EmailAddresses = new PropertyDefinition("EmailAddresses", typeof(EmailAddressDictionary));
        internal static readonly PropertyDefinition ImAddresses = new PropertyDefinition("ImAddresses", typeof(ImAddressDictionary));
        internal static readonly PropertyDefinition PhoneNumbers = new PropertyDefinition("PhoneNumbers", typeof(PhoneNumberDictionary));
        internal static readonly PropertyDefinition PhysicalAddresses = new PropertyDefinition("PhysicalAddresses", typeof(PhysicalAddressDictionary));
    }
}
