// Stand-in: written from the calls this project makes, not the library's code.
// No package served here reads or writes Outlook's PST format, so this storage keeps folders and
// messages in a simple file of its own at the path the code names: UTF-8 JSON lines, appended as
// the store changes, so the file grows with its content. The first line names the format and holds
// the store's record key; then one line per change: a folder made ("folder"), a folder's container
// class changed ("class"), or a message added ("message", followed by one line that holds the whole
// message as JSON). Such a file is read back by this class only; Outlook cannot open it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Email.Mapi;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Aspose.Email.Storage.Pst
{
    public enum FileFormatVersion
    {
        Unicode
    }

    /// <summary>The standard folders of a store.</summary>
    public enum StandardIpmFolder
    {
        Inbox = 1,
        Outbox = 2,
        SentItems = 3,
        Appointments = 4,
        Contacts = 5,
        Journal = 6,
        Notes = 7,
        Drafts = 9,
        JunkEmail = 10,
        Root = 12
    }

    public enum MapiSensitivity
    {
        None = 0,
        Personal = 1,
        Private = 2,
        Confidential = 3
    }

    /// <summary>The store's own properties (its record key).</summary>
    public class MessageStore
    {
        internal MessageStore()
        {
        }

        public MapiPropertyCollection Properties { get; } = new MapiPropertyCollection();
    }

    public class PersonalStorage : IDisposable
    {
        private const string FormatName = "prinovex-standin-pst";
        private const string RootName = "Root";

        private readonly string path;
        private readonly Dictionary<string, FolderInfo> folders = new Dictionary<string, FolderInfo>();
        private readonly Dictionary<string, MessageEntry> messages = new Dictionary<string, MessageEntry>();
        private readonly Dictionary<StandardIpmFolder, string> predefined = new Dictionary<StandardIpmFolder, string>();

        private PersonalStorage(string path)
        {
            this.path = path;
        }

        public FolderInfo RootFolder { get; private set; }

        public MessageStore Store { get; } = new MessageStore();

        /// <summary>Makes a new, empty store at the path (replacing any file there), with its root and Inbox.</summary>
        public static PersonalStorage Create(string fileName, FileFormatVersion version)
        {
            var storage = new PersonalStorage(fileName);
            byte[] recordKey = Guid.NewGuid().ToByteArray();
            storage.Store.Properties.Set(new MapiProperty(MapiPropertyTag.PR_RECORD_KEY, recordKey));
            var header = new JObject { ["format"] = FormatName, ["version"] = 1, ["recordKey"] = Convert.ToBase64String(recordKey) };
            File.WriteAllText(fileName, header.ToString(Formatting.None) + "\n", new UTF8Encoding(false));
            storage.RootFolder = storage.NewFolder(null, RootName, null, StandardIpmFolder.Root);
            storage.NewFolder(storage.RootFolder.EntryIdString, "Inbox", "IPF.Note", StandardIpmFolder.Inbox);
            return storage;
        }

        public static PersonalStorage FromFile(string fileName)
        {
            return FromFile(fileName, true);
        }

        /// <summary>Opens a store this class wrote. It can always be read and added to.</summary>
        public static PersonalStorage FromFile(string fileName, bool writable)
        {
            var storage = new PersonalStorage(fileName);
            storage.Load();
            return storage;
        }

        public FolderInfo GetFolderById(string entryId)
        {
            if (entryId != null && folders.TryGetValue(entryId, out FolderInfo folder))
                return folder;
            throw new ArgumentException("No folder with entry id " + entryId + " in " + path);
        }

        public FolderInfo GetParentFolder(string entryId)
        {
            FolderInfo folder = GetFolderById(entryId);
            return folder.ParentId == null ? null : GetFolderById(folder.ParentId);
        }

        public FolderInfo GetPredefinedFolder(StandardIpmFolder folder)
        {
            return predefined.TryGetValue(folder, out string id) ? folders[id] : null;
        }

        /// <summary>Makes the standard folder under the root with the given name (or returns it if there is one).</summary>
        public FolderInfo CreatePredefinedFolder(string name, StandardIpmFolder folder)
        {
            FolderInfo existing = GetPredefinedFolder(folder);
            if (existing != null)
                return existing;
            return NewFolder(RootFolder.EntryIdString, name, ContainerClassOf(folder), folder);
        }

        public MapiMessage ExtractMessage(string entryId)
        {
            if (entryId == null || !messages.TryGetValue(entryId, out MessageEntry entry))
                throw new ArgumentException("No message with entry id " + entryId + " in " + path);
            string json;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                var buffer = new byte[entry.Length];
                stream.Position = entry.Offset;
                int read = 0;
                while (read < buffer.Length)
                {
                    int n = stream.Read(buffer, read, buffer.Length - read);
                    if (n == 0)
                        throw new InvalidDataException("The store file " + path + " is cut short.");
                    read += n;
                }
                json = Encoding.UTF8.GetString(buffer);
            }
            return JsonConvert.DeserializeObject<MapiMessage>(json, StoreJson.Settings);
        }

        public void Dispose()
        {
        }

        internal static string ContainerClassOf(StandardIpmFolder folder)
        {
            switch (folder)
            {
                case StandardIpmFolder.Appointments:
                    return "IPF.Appointment";
                case StandardIpmFolder.Contacts:
                    return "IPF.Contact";
                case StandardIpmFolder.Journal:
                    return "IPF.Journal";
                case StandardIpmFolder.Notes:
                    return "IPF.StickyNote";
                default:
                    return "IPF.Note";
            }
        }

        internal IEnumerable<FolderInfo> ChildrenOf(string folderId)
        {
            return folders.Values.Where(f => f.ParentId == folderId).OrderBy(f => f.Order);
        }

        internal IEnumerable<MessageInfo> MessagesOf(string folderId)
        {
            return messages.Values.Where(m => m.FolderId == folderId).OrderBy(m => m.Order).Select(m => m.Info);
        }

        internal int CountMessages(string folderId)
        {
            return messages.Values.Count(m => m.FolderId == folderId);
        }

        internal FolderInfo NewFolder(string parentId, string name, string containerClass, StandardIpmFolder? kind)
        {
            var record = new JObject
            {
                ["op"] = "folder",
                ["id"] = Guid.NewGuid().ToString("N").ToUpperInvariant(),
                ["parent"] = parentId,
                ["name"] = name,
                ["class"] = containerClass
            };
            if (kind.HasValue)
                record["kind"] = kind.Value.ToString();
            Append(record.ToString(Formatting.None));
            return ApplyFolder(record);
        }

        internal void SetContainerClass(FolderInfo folder, string containerClass)
        {
            Append(new JObject { ["op"] = "class", ["id"] = folder.EntryIdString, ["class"] = containerClass }.ToString(Formatting.None));
            folder.ContainerClass = containerClass;
        }

        internal string AddMessage(FolderInfo folder, MapiMessageItemBase item)
        {
            MapiMessage message = MapiMessage.FromItem(item);
            DateTime now = DateTime.UtcNow;
            foreach (MapiPropertyCollection properties in new[] { message.Properties, item.Properties })
            {
                properties.SetIfMissing(MapiProperty.FromDateTime(MapiPropertyTag.PR_CREATION_TIME, now));
                properties.SetIfMissing(MapiProperty.FromDateTime(MapiPropertyTag.PR_LAST_MODIFICATION_TIME, now));
            }
            if (message.Properties[MapiPropertyTag.PR_IMPORTANCE] == null)
                message.SetImportance(1);
            if (message.Properties[MapiPropertyTag.PR_MESSAGE_SIZE] == null)
            {
                int size = Encoding.UTF8.GetByteCount(JsonConvert.SerializeObject(message, StoreJson.Settings));
                message.Properties.Set(MapiProperty.FromInt(MapiPropertyTag.PR_MESSAGE_SIZE, size));
            }
            string body = JsonConvert.SerializeObject(message, StoreJson.Settings);
            var record = new JObject
            {
                ["op"] = "message",
                ["id"] = Guid.NewGuid().ToString("N").ToUpperInvariant(),
                ["folder"] = folder.EntryIdString,
                ["class"] = message.MessageClass,
                ["subject"] = message.Subject,
                ["size"] = message.Properties[MapiPropertyTag.PR_MESSAGE_SIZE].GetLong(),
                ["length"] = Encoding.UTF8.GetByteCount(body)
            };
            long offset = Append(record.ToString(Formatting.None) + "\n" + body) + Encoding.UTF8.GetByteCount(record.ToString(Formatting.None) + "\n");
            ApplyMessage(record, offset);
            return (string)record["id"];
        }

        /// <summary>Appends lines to the file and gives the offset they start at.</summary>
        private long Append(string lines)
        {
            using (var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
            {
                long offset = stream.Position;
                byte[] bytes = Encoding.UTF8.GetBytes(lines + "\n");
                stream.Write(bytes, 0, bytes.Length);
                return offset;
            }
        }

        private FolderInfo ApplyFolder(JObject record)
        {
            var folder = new FolderInfo(this, (string)record["id"], (string)record["parent"], (string)record["name"], (string)record["class"], folders.Count);
            folders[folder.EntryIdString] = folder;
            string kind = (string)record["kind"];
            if (kind != null && Enum.TryParse(kind, out StandardIpmFolder standard) && !predefined.ContainsKey(standard))
                predefined[standard] = folder.EntryIdString;
            if (folder.ParentId == null && RootFolder == null)
                RootFolder = folder;
            return folder;
        }

        private void ApplyMessage(JObject record, long offset)
        {
            var info = new MessageInfo((string)record["id"], (string)record["class"], (string)record["subject"]);
            info.Properties.Set(MapiProperty.FromInt(MapiPropertyTag.PR_MESSAGE_SIZE, (int)(long)record["size"]));
            messages[info.EntryIdString] = new MessageEntry
            {
                FolderId = (string)record["folder"],
                Offset = offset,
                Length = (int)record["length"],
                Order = messages.Count,
                Info = info
            };
        }

        private void Load()
        {
            using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var stream = new BufferedStream(file))
            {
                JObject head = null;
                try
                {
                    string header = ReadLine(stream);
                    head = header == null ? null : JObject.Parse(header);
                }
                catch (JsonReaderException)
                {
                }
                if (head == null || (string)head["format"] != FormatName)
                    throw new InvalidDataException(path + " is not a store written by this stand-in (it reads only its own format, not Outlook PST files).");
                Store.Properties.Set(new MapiProperty(MapiPropertyTag.PR_RECORD_KEY, Convert.FromBase64String((string)head["recordKey"])));

                string line;
                while ((line = ReadLine(stream)) != null)
                {
                    if (line.Length == 0)
                        continue;
                    JObject record = JObject.Parse(line);
                    switch ((string)record["op"])
                    {
                        case "folder":
                            ApplyFolder(record);
                            break;
                        case "class":
                            if (folders.TryGetValue((string)record["id"], out FolderInfo folder))
                                folder.ContainerClass = (string)record["class"];
                            break;
                        case "message":
                            // The message itself is the next line; only its place is kept.
                            long bodyOffset = stream.Position;
                            stream.Seek((long)record["length"] + 1, SeekOrigin.Current);
                            ApplyMessage(record, bodyOffset);
                            break;
                    }
                }
            }
            if (RootFolder == null)
                throw new InvalidDataException(path + " holds no root folder.");
        }

        /// <summary>One line of UTF-8 text without its newline; null at the end of the file.</summary>
        private static string ReadLine(Stream stream)
        {
            var bytes = new MemoryStream();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                bytes.WriteByte((byte)b);
            if (b < 0 && bytes.Length == 0)
                return null;
            return Encoding.UTF8.GetString(bytes.GetBuffer(), 0, (int)bytes.Length);
        }

        private class MessageEntry
        {
            public string FolderId;
            public long Offset;
            public int Length;
            public int Order;
            public MessageInfo Info;
        }
    }

    public class FolderInfo
    {
        private readonly PersonalStorage storage;

        internal FolderInfo(PersonalStorage storage, string entryId, string parentId, string displayName, string containerClass, int order)
        {
            this.storage = storage;
            EntryIdString = entryId;
            ParentId = parentId;
            DisplayName = displayName;
            ContainerClass = containerClass;
            Order = order;
        }

        public string EntryIdString { get; }

        public string DisplayName { get; }

        public string ContainerClass { get; internal set; }

        internal string ParentId { get; }

        internal int Order { get; }

        public int ContentCount => storage.CountMessages(EntryIdString);

        public bool HasSubFolders => storage.ChildrenOf(EntryIdString).Any();

        public List<FolderInfo> GetSubFolders() => storage.ChildrenOf(EntryIdString).ToList();

        public FolderInfo GetSubFolder(string name) => GetSubFolder(name, false);

        public FolderInfo GetSubFolder(string name, bool ignoreCase)
        {
            StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return storage.ChildrenOf(EntryIdString).FirstOrDefault(f => string.Equals(f.DisplayName, name, comparison));
        }

        public FolderInfo AddSubFolder(string name) => AddSubFolder(name, ContainerClass);

        /// <summary>Adds a folder below this one; a null container class takes this folder's.</summary>
        public FolderInfo AddSubFolder(string name, string containerClass)
        {
            return storage.NewFolder(EntryIdString, name, containerClass ?? ContainerClass, null);
        }

        public void ChangeContainerClass(string containerClass)
        {
            if (ContainerClass != containerClass)
                storage.SetContainerClass(this, containerClass);
        }

        /// <summary>Display names from the root down to this folder, separated by backslashes.</summary>
        public string RetrieveFullPath()
        {
            var names = new List<string>();
            for (FolderInfo folder = this; folder != null; folder = folder.ParentId == null ? null : storage.GetFolderById(folder.ParentId))
                names.Insert(0, folder.DisplayName);
            return string.Join("\\", names);
        }

        /// <summary>Adds a message and gives its entry id.</summary>
        public string AddMessage(MapiMessage message) => storage.AddMessage(this, message);

        /// <summary>Adds a message, calendar item or contact and gives its entry id.</summary>
        public string AddMapiMessageItem(MapiMessageItemBase item) => storage.AddMessage(this, item);

        /// <summary>Up to count messages from the start-th on.</summary>
        public List<MessageInfo> GetContents(int start, int count)
        {
            return storage.MessagesOf(EntryIdString).Skip(start).Take(count).ToList();
        }

        public IEnumerable<MessageInfo> EnumerateMessages() => storage.MessagesOf(EntryIdString);

        public IEnumerable<MapiMessage> EnumerateMapiMessages()
        {
            foreach (MessageInfo info in storage.MessagesOf(EntryIdString).ToList())
                yield return storage.ExtractMessage(info.EntryIdString);
        }
    }

    public class MessageInfo
    {
        internal MessageInfo(string entryId, string messageClass, string subject)
        {
            EntryIdString = entryId;
            MessageClass = messageClass;
            Subject = subject;
        }

        public string EntryIdString { get; }

        public string MessageClass { get; }

        public string Subject { get; }

        public MapiPropertyCollection Properties { get; } = new MapiPropertyCollection();
    }
}
