// Stand-in for Exchange Web Services: the store behind it. No Exchange server can be had here,
// so each mailbox is a folder on this machine:
//
//   <PRINOVEX_STANDIN_ROOT>/ews/<smtp address>/        the mailbox; its message root ("/")
//       <folder>/                                     a mail folder; subfolders nest as directories
//       <folder>/.folder.json                         optional: {"DisplayName": ..., "FolderClass": ...}
//       <folder>/<name>.eml                           a message (MIME); <name> is the item's name
//       <folder>/<name>.json                          the item's other properties, by EWS property name
//                                                     (a message's flags, or a whole appointment or contact)
//
// PRINOVEX_STANDIN_ROOT defaults to <system temp>/prinovex-standin. A mailbox exists when its
// directory does (the name is matched without regard to case). Folder ids are paths from the
// mailbox ("/Inbox/Projects"), item ids the folder's id and the item's name ("/Inbox/<name>").
// Well-known folders are "/" (message root), "/Calendar", "/Contacts", "/Deleted Items",
// "/Archive Recoverable Items" and its "Deletions"; binding one creates it when missing. A folder
// without a class takes its parent's; "Calendar" is IPF.Appointment, "Contacts" IPF.Contact, and
// the rest IPF.Note. Properties of a message that the JSON does not give are read from its MIME
// through MimeKit (a message counts as created when received); the item class defaults to IPM.Note.
using MimeKit;
using MimeKit.Text;
using MimeKit.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Microsoft.Exchange.WebServices.Data
{
    internal static class MailboxStore
    {
        private const string FolderFile = ".folder.json";
        private const int FolderPathTag = 0x66B5;

        private static readonly Dictionary<WellKnownFolderName, string> WellKnownIds = new Dictionary<WellKnownFolderName, string>
        {
            [WellKnownFolderName.MsgFolderRoot] = "/",
            [WellKnownFolderName.Calendar] = "/Calendar",
            [WellKnownFolderName.Contacts] = "/Contacts",
            [WellKnownFolderName.DeletedItems] = "/Deleted Items",
            [WellKnownFolderName.ArchiveRecoverableItemsRoot] = "/Archive Recoverable Items",
            [WellKnownFolderName.ArchiveRecoverableItemsDeletions] = "/Archive Recoverable Items/Deletions",
        };

        private static readonly Dictionary<string, string> WellKnownClasses = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["/Calendar"] = "IPF.Appointment",
            ["/Contacts"] = "IPF.Contact",
        };

        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNameCaseInsensitive = true,
            AllowOutOfOrderMetadataProperties = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters = { new JsonStringEnumConverter(), new TimeZoneConverter(), new DictionaryConverter() },
        };

        internal static string Root
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("PRINOVEX_STANDIN_ROOT");
                if (string.IsNullOrEmpty(root)) root = Path.Combine(Path.GetTempPath(), "prinovex-standin");
                return Path.Combine(root, "ews");
            }
        }

        /// <summary>Runs the work now and hands back its result, or its failure, as a finished task.</summary>
        internal static Task<T> Run<T>(Func<T> work)
        {
            try
            {
                return Task.FromResult(work());
            }
            catch (Exception ex)
            {
                return Task.FromException<T>(ex);
            }
        }

        internal static Task Run(Action work) => Run(() => { work(); return true; });

        internal static DateTime ToUtc(DateTime time) => time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);

        #region Mailboxes, ids and directories

        private static string MailboxDirectory(ExchangeService service)
        {
            var address = service.MailboxAddress;
            if (address.IndexOfAny(new[] { '/', '\\', '\0' }) < 0 && address != "." && address != ".." && Directory.Exists(Root))
            {
                var found = Directory.EnumerateDirectories(Root).FirstOrDefault(d => string.Equals(Path.GetFileName(d), address, StringComparison.OrdinalIgnoreCase));
                if (found != null) return found;
            }
            throw new ServiceResponseException($"The SMTP address has no mailbox associated with it ({address}).", ServiceError.ErrorNonExistentMailbox);
        }

        private static string[] Segments(string id)
        {
            if (string.IsNullOrEmpty(id) || id[0] != '/')
                throw new ServiceResponseException($"Id is malformed: '{id}'.", ServiceError.ErrorInvalidIdMalformed);
            var segments = id.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (segments.Any(s => s.StartsWith(".", StringComparison.Ordinal) || s.Contains('\\')))
                throw new ServiceResponseException($"Id is malformed: '{id}'.", ServiceError.ErrorInvalidIdMalformed);
            return segments;
        }

        private static string Directory_(string mailbox, string folderId) => Path.Combine(new[] { mailbox }.Concat(Segments(folderId)).ToArray());

        private static string ParentOf(string id)
        {
            if (id == "/") return null;
            var cut = id.TrimEnd('/').LastIndexOf('/');
            return cut <= 0 ? "/" : id.Substring(0, cut);
        }

        private static string Child(string parentId, string name) => parentId == "/" ? "/" + name : parentId.TrimEnd('/') + "/" + name;

        /// <summary>The folder's id and directory; a well-known folder is made when missing.</summary>
        private static string FolderDirectory(string mailbox, FolderId folderId, out string id)
        {
            if (folderId?.WellKnownName != null)
            {
                id = WellKnownIds[folderId.WellKnownName.Value];
                var wellKnown = Directory_(mailbox, id);
                Directory.CreateDirectory(wellKnown);
                return wellKnown;
            }
            id = folderId?.UniqueId;
            var directory = Directory_(mailbox, id);
            if (!Directory.Exists(directory))
                throw new ServiceResponseException("The specified folder could not be found in the store.", ServiceError.ErrorFolderNotFound);
            id = "/" + string.Join("/", Segments(id));
            return directory;
        }

        #endregion

        #region Folders

        private sealed class FolderMeta
        {
            public string DisplayName { get; set; }
            public string FolderClass { get; set; }
        }

        private static FolderMeta ReadMeta(string directory)
        {
            var file = Path.Combine(directory, FolderFile);
            return File.Exists(file) ? JsonSerializer.Deserialize<FolderMeta>(File.ReadAllText(file), Json) ?? new FolderMeta() : new FolderMeta();
        }

        private static string DisplayNameOf(string mailbox, string id)
        {
            return ReadMeta(Directory_(mailbox, id)).DisplayName ?? (id == "/" ? "Top of Information Store" : Segments(id).Last());
        }

        private static string ClassOf(string mailbox, string id)
        {
            var meta = ReadMeta(Directory_(mailbox, id));
            if (meta.FolderClass != null) return meta.FolderClass;
            if (WellKnownClasses.TryGetValue(id, out var wellKnown)) return wellKnown;
            var parent = ParentOf(id);
            return parent == null || parent == "/" ? "IPF.Note" : ClassOf(mailbox, parent);
        }

        /// <summary>All that the store holds for an object, before a property set picks from it.</summary>
        private sealed class Record
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            public readonly ExtendedPropertyCollection Extended = new ExtendedPropertyCollection();
            public readonly List<FileAttachment> Attachments = new List<FileAttachment>();
            public string MimeFile;

            public object ValueOf(PropertyDefinitionBase definition)
            {
                if (definition is ExtendedPropertyDefinition extended) return Extended.Find(extended.Tag.Value)?.Value;
                return Values.TryGetValue(definition.Key, out var value) ? value : null;
            }
        }

        private static Record ReadFolderRecord(string mailbox, string id)
        {
            var record = new Record();
            var parent = ParentOf(id);
            record.Values[FolderSchema.Id.Name] = new FolderId(id);
            record.Values[FolderSchema.ParentFolderId.Name] = parent == null ? null : new FolderId(parent);
            record.Values[FolderSchema.DisplayName.Name] = DisplayNameOf(mailbox, id);
            record.Values[FolderSchema.FolderClass.Name] = ClassOf(mailbox, id);
            // The folder's path from the message root, as "\Inbox\Projects".
            var path = new StringBuilder();
            var segments = Segments(id);
            for (int i = 1; i <= segments.Length; i++)
                path.Append('\\').Append(DisplayNameOf(mailbox, "/" + string.Join("/", segments.Take(i))));
            record.Extended.Set(new ExtendedPropertyDefinition(FolderPathTag, MapiPropertyType.String), path.ToString());
            return record;
        }

        private static Folder ToFolder(ExchangeService service, Record record, PropertySet propertySet)
        {
            propertySet ??= new PropertySet(BasePropertySet.FirstClassProperties);
            var folderClass = (string)record.Values[FolderSchema.FolderClass.Name];
            var folder = folderClass.StartsWith("IPF.Appointment", StringComparison.OrdinalIgnoreCase) ? new CalendarFolder(service) : new Folder(service);
            folder.Values.Clear();
            foreach (var pair in record.Values.Where(p => propertySet.Includes(p.Key)))
                folder.Values[pair.Key] = pair.Value;
            foreach (var property in record.Extended.Where(p => propertySet.IncludesExtended(p.PropertyDefinition.Tag.Value)))
                folder.Extended.Set(property.PropertyDefinition, property.Value);
            return folder;
        }

        internal static Folder BindFolder(ExchangeService service, FolderId folderId, PropertySet propertySet)
        {
            var mailbox = MailboxDirectory(service);
            FolderDirectory(mailbox, folderId, out var id);
            return ToFolder(service, ReadFolderRecord(mailbox, id), propertySet);
        }

        private static IEnumerable<string> SubfolderIds(string mailbox, string id, bool deep)
        {
            foreach (var directory in Directory.EnumerateDirectories(Directory_(mailbox, id)).OrderBy(d => d, StringComparer.Ordinal))
            {
                var name = Path.GetFileName(directory);
                if (name.StartsWith(".", StringComparison.Ordinal)) continue;
                var childId = Child(id, name);
                yield return childId;
                if (deep)
                    foreach (var grandChild in SubfolderIds(mailbox, childId, true)) yield return grandChild;
            }
        }

        internal static FindFoldersResults FindFolders(ExchangeService service, FolderId parentFolderId, SearchFilter searchFilter, FolderView view)
        {
            var mailbox = MailboxDirectory(service);
            FolderDirectory(mailbox, parentFolderId, out var id);
            var found = SubfolderIds(mailbox, id, view.Traversal == FolderTraversal.Deep)
                .Select(childId => ReadFolderRecord(mailbox, childId))
                .Where(r => searchFilter == null || searchFilter.Matches(r.ValueOf))
                .ToList();
            var page = view.Page(found, out var more);
            return new FindFoldersResults(page.Select(r => ToFolder(service, r, view.PropertySet)), more);
        }

        internal static void SaveFolder(Folder folder, FolderId parentFolderId)
        {
            var name = folder.DisplayName;
            if (string.IsNullOrWhiteSpace(name))
                throw new InvalidOperationException("A folder needs a DisplayName to be saved.");
            var mailbox = MailboxDirectory(folder.Service);
            var parentDirectory = FolderDirectory(mailbox, parentFolderId, out var parentId);
            // The directory takes the display name, less what a path cannot hold.
            var directoryName = new string(name.Select(c => c == '/' || c == '\\' || c == '\0' ? '_' : c).ToArray());
            if (directoryName.StartsWith(".", StringComparison.Ordinal)) directoryName = "_" + directoryName.Substring(1);
            if (SubfolderIds(mailbox, parentId, false).Any(s => string.Equals(DisplayNameOf(mailbox, s), name, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileName(s), directoryName, StringComparison.OrdinalIgnoreCase)))
                throw new ServiceResponseException("A folder with the specified name already exists.", ServiceError.ErrorFolderExists);
            var directory = Path.Combine(parentDirectory, directoryName);
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, FolderFile), JsonSerializer.Serialize(new FolderMeta { DisplayName = name, FolderClass = folder.FolderClass }, Json));
            folder.Values[FolderSchema.Id.Name] = new FolderId(Child(parentId, directoryName));
            folder.Values[FolderSchema.ParentFolderId.Name] = new FolderId(parentId);
            folder.IsDirty = false;
        }

        #endregion

        #region Items

        private static IEnumerable<string> ItemNames(string directory)
        {
            return Directory.EnumerateFiles(directory)
                .Select(Path.GetFileName)
                .Where(f => !f.StartsWith(".", StringComparison.Ordinal) && (f.EndsWith(".eml", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".json", StringComparison.OrdinalIgnoreCase)))
                .Select(Path.GetFileNameWithoutExtension)
                .Distinct()
                .OrderBy(n => n, StringComparer.Ordinal);
        }

        private static Record ReadItemRecord(string directory, string folderId, string name)
        {
            var record = new Record();
            var jsonFile = Path.Combine(directory, name + ".json");
            var mimeFile = Path.Combine(directory, name + ".eml");
            var files = new[] { jsonFile, mimeFile }.Where(File.Exists).ToList();
            if (files.Count == 0)
                throw new ServiceResponseException("The specified object was not found in the store.", ServiceError.ErrorItemNotFound);

            if (File.Exists(jsonFile)) ReadItemJson(jsonFile, record);
            if (File.Exists(mimeFile))
            {
                record.MimeFile = mimeFile;
                ReadMime(mimeFile, record);
            }

            var written = files.Select(File.GetLastWriteTimeUtc).Min();
            record.Values[ItemSchema.Id.Name] = new ItemId(Child(folderId, name));
            record.Values[ItemSchema.ParentFolderId.Name] = new FolderId(folderId);
            record.Values[ItemSchema.Size.Name] = (int)new FileInfo(record.MimeFile ?? jsonFile).Length;
            // A message laid in the folder counts as created when it was received.
            record.Values.TryAdd(ItemSchema.DateTimeCreated.Name, record.Values.TryGetValue(ItemSchema.DateTimeReceived.Name, out var received) ? received : written);
            record.Values.TryAdd(ItemSchema.LastModifiedTime.Name, written);
            record.Values.TryAdd(ItemSchema.ItemClass.Name, "IPM.Note");
            record.Values[ItemSchema.HasAttachments.Name] = record.Attachments.Count > 0;
            if (record.Values.TryGetValue(AppointmentSchema.Recurrence.Name, out var recurrence))
                record.Values[AppointmentSchema.IsRecurring.Name] = recurrence != null;
            record.Values[AppointmentSchema.IsMeeting.Name] = new[] { AppointmentSchema.RequiredAttendees, AppointmentSchema.OptionalAttendees }
                .Any(d => record.Values.TryGetValue(d.Name, out var attendees) && attendees is AttendeeCollection { Count: > 0 });
            return record;
        }

        private sealed class StoredAttachment
        {
            public string Name { get; set; }
            public bool IsContactPhoto { get; set; }
            public byte[] Content { get; set; }
        }

        private sealed class StoredExtendedProperty
        {
            public int Tag { get; set; }
            public MapiPropertyType Type { get; set; }
            public JsonElement Value { get; set; }
        }

        private static void ReadItemJson(string file, Record record)
        {
            var node = JsonNode.Parse(File.ReadAllText(file)) as JsonObject
                ?? throw new ServiceResponseException($"The item file {file} does not hold a JSON object.", ServiceError.ErrorItemNotFound);
            foreach (var pair in node)
            {
                if (pair.Value == null) continue;
                if (pair.Key.Equals("Attachments", StringComparison.OrdinalIgnoreCase))
                {
                    var stored = pair.Value.Deserialize<List<StoredAttachment>>(Json);
                    for (int i = 0; i < stored.Count; i++)
                    {
                        int index = i;
                        record.Attachments.Add(new FileAttachment(stored[i].Name)
                        {
                            IsContactPhoto = stored[i].IsContactPhoto,
                            Loader = () => (JsonNode.Parse(File.ReadAllText(file))["Attachments"] ?? pair.Value).Deserialize<List<StoredAttachment>>(Json)[index].Content,
                        });
                    }
                    continue;
                }
                if (pair.Key.Equals("ExtendedProperties", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var stored in pair.Value.Deserialize<List<StoredExtendedProperty>>(Json))
                    {
                        var definition = new ExtendedPropertyDefinition(stored.Tag, stored.Type);
                        record.Extended.Set(definition, definition.Normalize(stored.Value.ValueKind == JsonValueKind.String ? stored.Value.GetString() : stored.Value.ToString()));
                    }
                    continue;
                }
                var property = PropertyDefinition.Find(pair.Key);
                if (property == null || !property.Stored) continue;
                var value = pair.Value.Deserialize(property.Type, Json);
                record.Values[property.Name] = value is DateTime time ? ToUtc(time) : value;
            }
        }

        /// <summary>Reads what the message's MIME says of the properties the JSON left out.</summary>
        private static void ReadMime(string file, Record record)
        {
            var message = MimeMessage.Load(file);
            var values = record.Values;
            values.TryAdd(ItemSchema.Subject.Name, message.Subject);
            if (message.Date != DateTimeOffset.MinValue) values.TryAdd(ItemSchema.DateTimeSent.Name, message.Date.UtcDateTime);
            var received = message.Headers.FirstOrDefault(h => h.Id == HeaderId.Received)?.Value;
            if (received != null && received.Contains(';') && DateUtils.TryParse(received.Substring(received.LastIndexOf(';') + 1).Trim(), out DateTimeOffset receivedAt))
                values.TryAdd(ItemSchema.DateTimeReceived.Name, receivedAt.UtcDateTime);
            else if (values.TryGetValue(ItemSchema.DateTimeSent.Name, out var sent))
                values.TryAdd(ItemSchema.DateTimeReceived.Name, sent);
            if (!string.IsNullOrEmpty(message.MessageId)) values.TryAdd(EmailMessageSchema.InternetMessageId.Name, "<" + message.MessageId + ">");
            var thread = message.References.FirstOrDefault() ?? message.InReplyTo ?? message.MessageId;
            if (!string.IsNullOrEmpty(thread)) values.TryAdd(ItemSchema.ConversationId.Name, new ConversationId(thread));
            if (message.HtmlBody != null) values.TryAdd(ItemSchema.Body.Name, new MessageBody { BodyType = BodyType.HTML, Text = message.HtmlBody });
            else if (message.TextBody != null) values.TryAdd(ItemSchema.Body.Name, new MessageBody { BodyType = BodyType.Text, Text = message.TextBody });
            if (message.Headers.Contains(HeaderId.Importance) || message.Headers.Contains(HeaderId.XPriority) || message.Headers.Contains(HeaderId.Priority))
                values.TryAdd(ItemSchema.Importance.Name, message.Importance == MessageImportance.High ? Importance.High : message.Importance == MessageImportance.Low ? Importance.Low : Importance.Normal);
            var sensitivity = message.Headers[HeaderId.Sensitivity]?.Trim().ToLowerInvariant();
            if (sensitivity != null)
                values.TryAdd(ItemSchema.Sensitivity.Name, sensitivity == "personal" ? Sensitivity.Personal : sensitivity == "private" ? Sensitivity.Private : sensitivity == "company-confidential" ? Sensitivity.Confidential : Sensitivity.Normal);
            var keywords = message.Headers[HeaderId.Keywords];
            if (!string.IsNullOrWhiteSpace(keywords))
                values.TryAdd(ItemSchema.Categories.Name, new StringList(keywords.Split(',').Select(k => k.Trim()).Where(k => k.Length > 0)));
            values.TryAdd(ItemSchema.InternetMessageHeaders.Name, message.Headers.ToString());

            var attachments = message.Attachments.ToList();
            for (int i = 0; i < attachments.Count; i++)
            {
                int index = i;
                var name = (attachments[i] as MimePart)?.FileName ?? (attachments[i] is MessagePart ? "message.eml" : "attachment");
                record.Attachments.Add(new FileAttachment(name) { Loader = () => ContentOf(MimeMessage.Load(file).Attachments.ElementAt(index)) });
            }
        }

        private static byte[] ContentOf(MimeEntity entity)
        {
            using var stream = new MemoryStream();
            if (entity is MimePart part) part.Content?.DecodeTo(stream);
            else if (entity is MessagePart message) message.Message?.WriteTo(stream);
            return stream.ToArray();
        }

        private static Item NewItem(ExchangeService service, string itemClass)
        {
            if (itemClass.StartsWith("IPM.Appointment", StringComparison.OrdinalIgnoreCase)) return new Appointment(service);
            if (itemClass.StartsWith("IPM.Contact", StringComparison.OrdinalIgnoreCase)) return new Contact(service);
            if (itemClass.StartsWith("IPM.Post", StringComparison.OrdinalIgnoreCase)) return new PostItem(service);
            return new EmailMessage(service);
        }

        private static Item ToItem(ExchangeService service, Record record, PropertySet propertySet)
        {
            propertySet ??= new PropertySet(BasePropertySet.FirstClassProperties);
            // The item class is always loaded: a save keeps the kind of item.
            var itemClass = (string)record.Values[ItemSchema.ItemClass.Name];
            var item = NewItem(service, itemClass);
            item.Values.Clear();
            item.Values[ItemSchema.ItemClass.Name] = itemClass;
            foreach (var pair in record.Values.Where(p => propertySet.Includes(p.Key)))
                item.Values[pair.Key] = pair.Value;
            foreach (var property in record.Extended.Where(p => propertySet.IncludesExtended(p.PropertyDefinition.Tag.Value)))
                item.Extended.Set(property.PropertyDefinition, property.Value);
            if (record.MimeFile != null && propertySet.Includes(ItemSchema.MimeContent.Name))
                item.Values[ItemSchema.MimeContent.Name] = new MimeContent("UTF-8", File.ReadAllBytes(record.MimeFile));
            if (propertySet.Includes(ItemSchema.Attachments.Name))
            {
                var attachments = new AttachmentCollection();
                record.Attachments.ForEach(attachments.Add);
                item.Values[ItemSchema.Attachments.Name] = attachments;
            }
            if (propertySet.RequestedBodyType == BodyType.Text && item.Values.TryGetValue(ItemSchema.Body.Name, out var body) && body is MessageBody { BodyType: BodyType.HTML } html)
                item.Values[ItemSchema.Body.Name] = new MessageBody { BodyType = BodyType.Text, Text = HtmlAsText(html.Text) };
            item.IsDirty = false;
            return item;
        }

        /// <summary>The text of an HTML body, a line for each break, paragraph, row or list entry.</summary>
        private static string HtmlAsText(string html)
        {
            var text = new StringBuilder();
            var tokenizer = new HtmlTokenizer(new StringReader(html ?? string.Empty)) { DecodeCharacterReferences = true };
            bool skip = false;
            while (tokenizer.ReadNextToken(out var token))
            {
                if (token is HtmlTagToken tag)
                {
                    if (tag.Id == HtmlTagId.Script || tag.Id == HtmlTagId.Style) skip = !tag.IsEndTag;
                    else if (tag.Id == HtmlTagId.Br || (tag.IsEndTag && (tag.Id == HtmlTagId.P || tag.Id == HtmlTagId.Div || tag.Id == HtmlTagId.TR || tag.Id == HtmlTagId.LI)))
                        text.AppendLine();
                }
                else if (token is HtmlDataToken data && !skip && token.Kind == HtmlTokenKind.Data)
                {
                    text.Append(data.Data);
                }
            }
            return text.ToString().Trim();
        }

        internal static Item BindItem(ExchangeService service, ItemId itemId, PropertySet propertySet)
        {
            var mailbox = MailboxDirectory(service);
            var id = itemId?.UniqueId;
            var folderId = ParentOf("/" + string.Join("/", Segments(id)));
            if (folderId == null)
                throw new ServiceResponseException($"Id is malformed: '{id}'.", ServiceError.ErrorInvalidIdMalformed);
            var directory = Directory_(mailbox, folderId);
            if (!Directory.Exists(directory))
                throw new ServiceResponseException("The specified object was not found in the store.", ServiceError.ErrorItemNotFound);
            return ToItem(service, ReadItemRecord(directory, folderId, Segments(id).Last()), propertySet);
        }

        internal static FindItemsResults<Item> FindItems(ExchangeService service, FolderId folderId, SearchFilter searchFilter, ItemView view)
        {
            var mailbox = MailboxDirectory(service);
            var directory = FolderDirectory(mailbox, folderId, out var id);
            var found = ItemNames(directory)
                .Select(name => ReadItemRecord(directory, id, name))
                .Where(r => searchFilter == null || searchFilter.Matches(r.ValueOf))
                .ToList();
            // Sorted by the view's keys (absent values first), then by creation time and id.
            var keys = view.OrderBy.Keys.Concat(new PropertyDefinitionBase[] { ItemSchema.DateTimeCreated, ItemSchema.Id }).ToList();
            found.Sort((a, b) =>
            {
                foreach (var key in keys)
                {
                    object x = a.ValueOf(key), y = b.ValueOf(key);
                    if (x is ServiceId xId) x = xId.UniqueId;
                    if (y is ServiceId yId) y = yId.UniqueId;
                    int order = x == null ? (y == null ? 0 : -1) : y == null ? 1 : SearchFilter.Compare(x, y) ?? 0;
                    if (order != 0) return order;
                }
                return 0;
            });
            var page = view.Page(found, out var more);
            return new FindItemsResults<Item>(page.Select(r => ToItem(service, r, view.PropertySet)), more);
        }

        internal static void SaveItem(Item item, FolderId parentFolderId)
        {
            var mailbox = MailboxDirectory(item.Service);
            var directory = FolderDirectory(mailbox, parentFolderId, out var folderId);
            var name = Guid.NewGuid().ToString("N");
            var now = DateTime.UtcNow;

            if (item is Appointment appointment)
            {
                // Times given without a zone are read in the appointment's zones, else the service's.
                foreach (var (time, zone) in new[] { (AppointmentSchema.Start, AppointmentSchema.StartTimeZone), (AppointmentSchema.End, AppointmentSchema.EndTimeZone) })
                {
                    if (appointment.Values.TryGetValue(time.Name, out var value) && value is DateTime given)
                        appointment.Values[time.Name] = given.Kind == DateTimeKind.Unspecified
                            ? TimeZoneInfo.ConvertTimeToUtc(given, appointment.Get<TimeZoneInfo>(zone) ?? item.Service.TimeZone)
                            : ToUtc(given);
                }
                if (appointment.Organizer == null)
                    appointment.Values[AppointmentSchema.Organizer.Name] = new EmailAddress(item.Service.MailboxAddress);
            }

            byte[] mime = null;
            if (item is EmailMessage || item is PostItem)
            {
                mime = item.MimeContent?.Content ?? ComposeMime(item);
                try
                {
                    using var stream = new MemoryStream(mime);
                    if (MimeMessage.Load(stream).Headers.Count == 0) throw new FormatException("No headers.");
                }
                catch (FormatException)
                {
                    throw new ServiceResponseException("Invalid MIME content.", ServiceError.ErrorInvalidMimeContent);
                }
            }

            item.Values.TryAdd(ItemSchema.DateTimeCreated.Name, now);
            item.Values[ItemSchema.LastModifiedTime.Name] = now;
            var json = new JsonObject();
            foreach (var pair in item.Values)
            {
                var property = PropertyDefinition.Find(pair.Key);
                if (property == null || !property.Stored || pair.Value == null) continue;
                // A message's body and message id are in its MIME.
                if (mime != null && (property == ItemSchema.Body || property == EmailMessageSchema.InternetMessageId)) continue;
                json[property.Name] = JsonSerializer.SerializeToNode(pair.Value, property.Type, Json);
            }
            if (item.Values.TryGetValue(ItemSchema.Attachments.Name, out var held) && held is AttachmentCollection { Count: > 0 } attachments && mime == null)
            {
                json["Attachments"] = JsonSerializer.SerializeToNode(attachments.OfType<FileAttachment>()
                    .Select(a => new StoredAttachment { Name = a.Name, IsContactPhoto = a.IsContactPhoto, Content = a.Content ?? a.Loader?.Invoke() }).ToList(), Json);
            }
            if (item.Extended.Count > 0)
            {
                json["ExtendedProperties"] = new JsonArray(item.Extended.Select(p => (JsonNode)new JsonObject
                {
                    ["Tag"] = p.PropertyDefinition.Tag.Value,
                    ["Type"] = p.PropertyDefinition.MapiType.ToString(),
                    ["Value"] = JsonSerializer.SerializeToNode(p.Value, Json),
                }).ToArray());
            }

            if (mime != null) File.WriteAllBytes(Path.Combine(directory, name + ".eml"), mime);
            var jsonFile = Path.Combine(directory, name + ".json");
            File.WriteAllText(jsonFile, json.ToJsonString(Json));

            item.Values[ItemSchema.Id.Name] = new ItemId(Child(folderId, name));
            item.Values[ItemSchema.ParentFolderId.Name] = new FolderId(folderId);
            item.Values[ItemSchema.Size.Name] = mime?.Length ?? (int)new FileInfo(jsonFile).Length;
            item.IsDirty = false;
        }

        /// <summary>A message saved without MIME gets one made of its subject, body and sent time.</summary>
        private static byte[] ComposeMime(Item item)
        {
            var message = new MimeMessage { Subject = item.Subject ?? string.Empty };
            message.Date = item.TryGetProperty(ItemSchema.DateTimeSent, out DateTime sent) ? sent : DateTime.UtcNow;
            var body = item.Body;
            message.Body = new TextPart(body?.BodyType == BodyType.HTML ? "html" : "plain") { Text = body?.Text ?? string.Empty };
            using var stream = new MemoryStream();
            message.WriteTo(stream);
            return stream.ToArray();
        }

        internal static void DeleteItem(Item item)
        {
            var mailbox = MailboxDirectory(item.Service);
            var id = item.Id?.UniqueId;
            var folderId = ParentOf("/" + string.Join("/", Segments(id)));
            var directory = Directory_(mailbox, folderId);
            var name = Segments(id).Last();
            var files = new[] { ".eml", ".json" }.Select(e => Path.Combine(directory, name + e)).Where(File.Exists).ToList();
            if (files.Count == 0)
                throw new ServiceResponseException("The specified object was not found in the store.", ServiceError.ErrorItemNotFound);
            files.ForEach(File.Delete);
        }

        #endregion

        /// <summary>A contact's keyed entries are kept as a JSON object by key name.</summary>
        private sealed class DictionaryConverter : JsonConverterFactory
        {
            private static Type DictionaryBase(Type type)
            {
                for (; type != null; type = type.BaseType)
                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(DictionaryProperty<,>)) return type;
                return null;
            }

            public override bool CanConvert(Type typeToConvert) => DictionaryBase(typeToConvert) != null;

            public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
            {
                var arguments = DictionaryBase(typeToConvert).GetGenericArguments();
                return (JsonConverter)Activator.CreateInstance(typeof(Converter<,,>).MakeGenericType(typeToConvert, arguments[0], arguments[1]));
            }

            private sealed class Converter<TDictionary, TKey, TValue> : JsonConverter<TDictionary> where TDictionary : DictionaryProperty<TKey, TValue>, new()
            {
                public override TDictionary Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
                {
                    return new TDictionary { Entries = JsonSerializer.Deserialize<Dictionary<TKey, TValue>>(ref reader, options) ?? new Dictionary<TKey, TValue>() };
                }

                public override void Write(Utf8JsonWriter writer, TDictionary value, JsonSerializerOptions options) => JsonSerializer.Serialize(writer, value.Entries, options);
            }
        }

        /// <summary>Time zones are kept by their id.</summary>
        private sealed class TimeZoneConverter : JsonConverter<TimeZoneInfo>
        {
            public override TimeZoneInfo Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                var id = reader.GetString();
                return string.IsNullOrEmpty(id) ? null : TimeZoneInfo.FindSystemTimeZoneById(id);
            }

            public override void Write(Utf8JsonWriter writer, TimeZoneInfo value, JsonSerializerOptions options) => writer.WriteStringValue(value.Id);
        }
    }
}
