// Stand-in for Exchange Web Services: items (mail, posts, appointments, contacts) and their
// attachments. An object keeps its loaded or assigned properties by name; Bind, Save and Delete
// work on the mailbox folders that MailboxStore.cs describes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

// The Microsoft 365 provider hands on the messages it reads from Graph as loaded ones, not dirty.
[assembly: InternalsVisibleTo("PrinoVex.Web.SysMicrosoft")]

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class ServiceObject
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ServiceObject(ExchangeService service)
        {
            Service = service;
        }

        public ExchangeService Service { get; internal set; }

        internal ExtendedPropertyCollection Extended { get; } = new ExtendedPropertyCollection();

        /// <summary>A property that is neither loaded nor assigned reads as its type's default.</summary>
        internal T Get<T>(PropertyDefinition definition)
        {
            return Values.TryGetValue(definition.Name, out var value) && value is T typed ? typed : default;
        }

        internal T GetOrAdd<T>(PropertyDefinition definition) where T : class, new()
        {
            var value = Get<T>(definition);
            if (value == null)
            {
                value = new T();
                Values[definition.Name] = value;
            }
            return value;
        }

        internal void Set(PropertyDefinition definition, object value)
        {
            Values[definition.Name] = value;
            IsDirty = true;
        }

        public bool IsDirty { get; internal set; }

        /// <summary>False when the property was neither loaded nor assigned, or holds another type.</summary>
        public bool TryGetProperty<T>(PropertyDefinitionBase propertyDefinition, out T value)
        {
            object found = null;
            if (propertyDefinition is ExtendedPropertyDefinition extended)
                found = Extended.Find(extended.Tag.Value)?.Value;
            else
                Values.TryGetValue(propertyDefinition.Key, out found);
            if (found is T typed)
            {
                value = typed;
                return true;
            }
            value = default;
            return false;
        }
    }

    public class Item : ServiceObject
    {
        internal Item(ExchangeService service, string itemClass) : base(service)
        {
            Values[ItemSchema.ItemClass.Name] = itemClass;
        }

        public ItemId Id => Get<ItemId>(ItemSchema.Id);

        public FolderId ParentFolderId => Get<FolderId>(ItemSchema.ParentFolderId);

        public string Subject { get => Get<string>(ItemSchema.Subject); set => Set(ItemSchema.Subject, value); }

        public MessageBody Body { get => Get<MessageBody>(ItemSchema.Body); set => Set(ItemSchema.Body, value); }

        public StringList Categories { get => Get<StringList>(ItemSchema.Categories); set => Set(ItemSchema.Categories, value); }

        public Importance Importance { get => Get<Importance?>(ItemSchema.Importance) ?? Importance.Normal; set => Set(ItemSchema.Importance, value); }

        public Sensitivity Sensitivity { get => Get<Sensitivity?>(ItemSchema.Sensitivity) ?? Sensitivity.Normal; set => Set(ItemSchema.Sensitivity, value); }

        public Flag Flag { get => Get<Flag>(ItemSchema.Flag); set => Set(ItemSchema.Flag, value); }

        public MimeContent MimeContent { get => Get<MimeContent>(ItemSchema.MimeContent); set => Set(ItemSchema.MimeContent, value); }

        public DateTime DateTimeCreated => Get<DateTime>(ItemSchema.DateTimeCreated);

        public int Size => Get<int>(ItemSchema.Size);

        public bool HasAttachments => Get<bool>(ItemSchema.HasAttachments) || Get<AttachmentCollection>(ItemSchema.Attachments)?.Count > 0;

        public AttachmentCollection Attachments => GetOrAdd<AttachmentCollection>(ItemSchema.Attachments);

        public ExtendedPropertyCollection ExtendedProperties => Extended;

        public bool IsReminderSet { get => Get<bool>(ItemSchema.IsReminderSet); set => Set(ItemSchema.IsReminderSet, value); }

        public DateTime ReminderDueBy { get => Get<DateTime>(ItemSchema.ReminderDueBy); set => Set(ItemSchema.ReminderDueBy, value); }

        public int ReminderMinutesBeforeStart { get => Get<int>(ItemSchema.ReminderMinutesBeforeStart); set => Set(ItemSchema.ReminderMinutesBeforeStart, value); }

        internal string ItemClass => Get<string>(ItemSchema.ItemClass);

        /// <summary>
        /// Keeps the value as an extended property. The MAPI tags for the read flag, the sent,
        /// received, created and modified times and the importance also set those properties.
        /// </summary>
        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            var normalized = extendedPropertyDefinition.Normalize(value);
            Extended.Set(extendedPropertyDefinition, normalized);
            IsDirty = true;
            switch (extendedPropertyDefinition.Tag.Value)
            {
                case 0x0E07: // message flags: bit 1 is "read"
                    Values[EmailMessageSchema.IsRead.Name] = normalized is bool read ? read : (System.Convert.ToInt32(normalized) & 1) != 0;
                    break;
                case 0x0039: // client submit time
                    Values[ItemSchema.DateTimeSent.Name] = normalized;
                    break;
                case 0x0E06: // message delivery time
                    Values[ItemSchema.DateTimeReceived.Name] = normalized;
                    break;
                case 0x3007: // creation time
                    Values[ItemSchema.DateTimeCreated.Name] = normalized;
                    break;
                case 0x3008: // last modification time
                    Values[ItemSchema.LastModifiedTime.Name] = normalized;
                    break;
                case 0x0017: // importance: 0 low, 1 normal, 2 high
                    Values[ItemSchema.Importance.Name] = (Importance)Math.Clamp(System.Convert.ToInt32(normalized), 0, 2);
                    break;
            }
        }

        /// <summary>
        /// Writes this item as a new item of the folder, in the mailbox the service names at the
        /// time of the call; an item that has an id already is copied there.
        /// </summary>
        public Task Save(FolderId parentFolderId)
        {
            return MailboxStore.Run(() => MailboxStore.SaveItem(this, parentFolderId));
        }

        public Task Delete(DeleteMode deleteMode)
        {
            return MailboxStore.Run(() => MailboxStore.DeleteItem(this));
        }

        internal static Task<T> Bind<T>(ExchangeService service, ItemId id, PropertySet propertySet) where T : Item
        {
            return MailboxStore.Run(() =>
            {
                var item = MailboxStore.BindItem(service, id, propertySet);
                return item as T ?? throw new ServiceResponseException(
                    $"The type of the object in the store ({item.GetType().Name}) does not match that of the local object ({typeof(T).Name}).", ServiceError.ErrorObjectTypeMismatch);
            });
        }
    }

    public class EmailMessage : Item
    {
        public EmailMessage(ExchangeService service) : base(service, "IPM.Note")
        {
        }

        public static Task<EmailMessage> Bind(ExchangeService service, ItemId id, PropertySet propertySet) => Bind<EmailMessage>(service, id, propertySet);

        public bool IsRead { get => Get<bool>(EmailMessageSchema.IsRead); set => Set(EmailMessageSchema.IsRead, value); }
    }

    public class PostItem : Item
    {
        internal PostItem(ExchangeService service) : base(service, "IPM.Post")
        {
        }
    }

    public class Appointment : Item
    {
        public Appointment(ExchangeService service) : base(service, "IPM.Appointment")
        {
        }

        public static Task<Appointment> Bind(ExchangeService service, ItemId id, PropertySet propertySet) => Bind<Appointment>(service, id, propertySet);

        /// <summary>Invitations are never sent: there is no transport.</summary>
        public Task Save(FolderId destinationFolderId, SendInvitationsMode sendInvitationsMode) => Save(destinationFolderId);

        public DateTime Start { get => Get<DateTime>(AppointmentSchema.Start); set => Set(AppointmentSchema.Start, value); }

        public DateTime End { get => Get<DateTime>(AppointmentSchema.End); set => Set(AppointmentSchema.End, value); }

        public TimeZoneInfo StartTimeZone { get => Get<TimeZoneInfo>(AppointmentSchema.StartTimeZone); set => Set(AppointmentSchema.StartTimeZone, value); }

        public TimeZoneInfo EndTimeZone { get => Get<TimeZoneInfo>(AppointmentSchema.EndTimeZone); set => Set(AppointmentSchema.EndTimeZone, value); }

        public bool IsAllDayEvent { get => Get<bool>(AppointmentSchema.IsAllDayEvent); set => Set(AppointmentSchema.IsAllDayEvent, value); }

        public string Location { get => Get<string>(AppointmentSchema.Location); set => Set(AppointmentSchema.Location, value); }

        public LegacyFreeBusyStatus LegacyFreeBusyStatus { get => Get<LegacyFreeBusyStatus?>(AppointmentSchema.LegacyFreeBusyStatus) ?? LegacyFreeBusyStatus.Busy; set => Set(AppointmentSchema.LegacyFreeBusyStatus, value); }

        public Recurrence Recurrence { get => Get<Recurrence>(AppointmentSchema.Recurrence); set => Set(AppointmentSchema.Recurrence, value); }

        public string MeetingWorkspaceUrl { get => Get<string>(AppointmentSchema.MeetingWorkspaceUrl); set => Set(AppointmentSchema.MeetingWorkspaceUrl, value); }

        /// <summary>The mailbox owner when the appointment is saved without one.</summary>
        public EmailAddress Organizer => Get<EmailAddress>(AppointmentSchema.Organizer);

        public AttendeeCollection RequiredAttendees => GetOrAdd<AttendeeCollection>(AppointmentSchema.RequiredAttendees);

        public AttendeeCollection OptionalAttendees => GetOrAdd<AttendeeCollection>(AppointmentSchema.OptionalAttendees);

        public AttendeeCollection Resources => GetOrAdd<AttendeeCollection>(AppointmentSchema.Resources);
    }

    public class Contact : Item
    {
        public Contact(ExchangeService service) : base(service, "IPM.Contact")
        {
        }

        public static Task<Contact> Bind(ExchangeService service, ItemId id, PropertySet propertySet) => Bind<Contact>(service, id, propertySet);

        public string DisplayName { get => Get<string>(ContactSchema.DisplayName); set => Set(ContactSchema.DisplayName, value); }
        public string GivenName { get => Get<string>(ContactSchema.GivenName); set => Set(ContactSchema.GivenName, value); }
        public string MiddleName { get => Get<string>(ContactSchema.MiddleName); set => Set(ContactSchema.MiddleName, value); }
        public string Surname { get => Get<string>(ContactSchema.Surname); set => Set(ContactSchema.Surname, value); }
        public string Initials { get => Get<string>(ContactSchema.Initials); set => Set(ContactSchema.Initials, value); }
        public string Generation { get => Get<string>(ContactSchema.Generation); set => Set(ContactSchema.Generation, value); }
        public string NickName { get => Get<string>(ContactSchema.NickName); set => Set(ContactSchema.NickName, value); }
        public string FileAs { get => Get<string>(ContactSchema.FileAs); set => Set(ContactSchema.FileAs, value); }
        public string PhoneticFirstName => Get<string>(ContactSchema.PhoneticFirstName);
        public string PhoneticLastName => Get<string>(ContactSchema.PhoneticLastName);
        public string PhoneticFullName => Get<string>(ContactSchema.PhoneticFullName);
        public string CompanyName { get => Get<string>(ContactSchema.CompanyName); set => Set(ContactSchema.CompanyName, value); }
        public StringList Companies => GetOrAdd<StringList>(ContactSchema.Companies);
        public string Department { get => Get<string>(ContactSchema.Department); set => Set(ContactSchema.Department, value); }
        public string JobTitle { get => Get<string>(ContactSchema.JobTitle); set => Set(ContactSchema.JobTitle, value); }
        public string Profession { get => Get<string>(ContactSchema.Profession); set => Set(ContactSchema.Profession, value); }
        public string Manager { get => Get<string>(ContactSchema.Manager); set => Set(ContactSchema.Manager, value); }
        public string AssistantName { get => Get<string>(ContactSchema.AssistantName); set => Set(ContactSchema.AssistantName, value); }
        public string OfficeLocation { get => Get<string>(ContactSchema.OfficeLocation); set => Set(ContactSchema.OfficeLocation, value); }
        public string BusinessHomePage { get => Get<string>(ContactSchema.BusinessHomePage); set => Set(ContactSchema.BusinessHomePage, value); }
        public string SpouseName { get => Get<string>(ContactSchema.SpouseName); set => Set(ContactSchema.SpouseName, value); }
        public StringList Children => GetOrAdd<StringList>(ContactSchema.Children);
        public DateTime? Birthday { get => Get<DateTime?>(ContactSchema.Birthday); set => Set(ContactSchema.Birthday, value); }
        public DateTime? WeddingAnniversary { get => Get<DateTime?>(ContactSchema.WeddingAnniversary); set => Set(ContactSchema.WeddingAnniversary, value); }
        public CompleteName CompleteName => new CompleteName(this);
        public EmailAddressDictionary EmailAddresses => GetOrAdd<EmailAddressDictionary>(ContactSchema.EmailAddresses);
        public ImAddressDictionary ImAddresses => GetOrAdd<ImAddressDictionary>(ContactSchema.ImAddresses);
        public PhoneNumberDictionary PhoneNumbers => GetOrAdd<PhoneNumberDictionary>(ContactSchema.PhoneNumbers);
        public PhysicalAddressDictionary PhysicalAddresses => GetOrAdd<PhysicalAddressDictionary>(ContactSchema.PhysicalAddresses);

        /// <summary>Replaces the contact's photo with a file attachment marked as the photo.</summary>
        public void SetContactPicture(byte[] content)
        {
            Attachments.RemoveContactPhotos();
            Attachments.AddFileAttachment("ContactPicture.jpg", content).IsContactPhoto = true;
        }
    }

    public abstract class Attachment
    {
        internal Attachment(string name)
        {
            Name = name;
        }

        public string Name { get; internal set; }

        /// <summary>Reads the content from the store, where a bind leaves it; set by the loader.</summary>
        internal Func<byte[]> Loader { get; set; }

        public Task<ServiceResponseCollection<GetAttachmentResponse>> Load()
        {
            return MailboxStore.Run(() =>
            {
                if (this is FileAttachment file && Loader != null)
                {
                    file.Content = Loader();
                    Loader = null;
                }
                return new ServiceResponseCollection<GetAttachmentResponse>(new[] { new GetAttachmentResponse(this) });
            });
        }
    }

    public sealed class FileAttachment : Attachment
    {
        internal FileAttachment(string name) : base(name)
        {
        }

        /// <summary>Null on a bound item until Load.</summary>
        public byte[] Content { get; internal set; }

        public bool IsContactPhoto { get; internal set; }
    }

    public sealed class AttachmentCollection : IEnumerable<Attachment>
    {
        private readonly List<Attachment> attachments = new List<Attachment>();

        public int Count => attachments.Count;

        public Attachment this[int index] => attachments[index];

        public FileAttachment AddFileAttachment(string name, byte[] content)
        {
            var attachment = new FileAttachment(name) { Content = content };
            attachments.Add(attachment);
            return attachment;
        }

        internal void Add(Attachment attachment) => attachments.Add(attachment);

        internal void RemoveContactPhotos() => attachments.RemoveAll(a => a is FileAttachment file && file.IsContactPhoto);

        public IEnumerator<Attachment> GetEnumerator() => attachments.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
