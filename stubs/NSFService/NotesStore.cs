// Stand-in for the NSF service: the Notes databases it serves. No Lotus Notes client can be had
// here, so each database is a folder on this machine:
//
//   <PRINOVEX_STANDIN_ROOT>/nsf/<user>/                  a user (the address the job names; matched ignoring case)
//       <db>.nsf                                        the database file, only for jobs over NSF files: they look
//                                                       for <their folder>/<user>/*.nsf (any content: the data is in <db>/)
//       <db>/mail/<folder>/.../<name>.eml               a message (MIME); mail folders nest as directories
//       <db>/mail/<folder>/.../<name>.json              optional: the message's other fields by their names in
//                                                       NotesEmailResponse (Unread, Importance, DeliveredDate, ...)
//       <db>/calendar/<name>.json                       a calendar entry: NotesCalendarResponse's fields by name
//       <db>/contacts/<name>.json                       a contact: NotesContactResponse's fields by name
//       <db>/calendar/<name>/, <db>/contacts/<name>/    optional: that entry's attachments, a file each
//
// PRINOVEX_STANDIN_ROOT defaults to <system temp>/prinovex-standin. The database of an NSF file is
// the folder of its name without ".nsf" in the user's folder, wherever the file lies (a Domino
// path such as "mail\jdoe.nsf" names <user>/jdoe). A document's id (NoteDocumentID) is its path
// from the user's folder, e.g. "main/mail/Inbox/hello.eml". Fields of a message that its JSON does
// not give come from its MIME (through MimeKit); dates not given default to the file's time.
using MimeKit;
using MimeKit.Utils;
using Newtonsoft.Json;
using PrinoVex.Web.LotusNotes.NSFServiceContract;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NSFService
{
    internal static class NotesStore
    {
        internal const string MailFolder = "mail";
        internal const string CalendarFolder = "calendar";
        internal const string ContactsFolder = "contacts";

        internal static string Root
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("PRINOVEX_STANDIN_ROOT");
                if (string.IsNullOrEmpty(root)) root = Path.Combine(Path.GetTempPath(), "prinovex-standin");
                return Path.Combine(root, "nsf");
            }
        }

        #region Users, databases and ids

        /// <summary>The user's folder, matched ignoring case, or null.</summary>
        internal static string UserDirectory(string User)
        {
            if (string.IsNullOrEmpty(User) || !IsName(User) || !Directory.Exists(Root)) return null;
            return Directory.EnumerateDirectories(Root).FirstOrDefault(d => string.Equals(Path.GetFileName(d), User, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The folder of the user's database that the NSF file names.</summary>
        internal static string DatabaseDirectory(string User, string NSFFile)
        {
            var UserFolder = UserDirectory(User) ?? throw new FileNotFoundException($"No Notes user '{User}'.");
            var Name = NSFFile?.Substring(NSFFile.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            if (Name != null && Name.EndsWith(".nsf", StringComparison.OrdinalIgnoreCase)) Name = Name.Substring(0, Name.Length - 4);
            var Database = IsName(Name) ? Path.Combine(UserFolder, Name) : null;
            if (Database == null || !Directory.Exists(Database)) throw new FileNotFoundException($"No Notes database '{NSFFile}' of '{User}'.");
            return Database;
        }

        /// <summary>The file of a document of the database, from its id.</summary>
        internal static string DocumentPath(string Database, string NoteDocumentID)
        {
            var Segments = (NoteDocumentID ?? "").Split('/');
            var UserFolder = Path.GetDirectoryName(Database);
            if (Segments.Length < 3 || !Segments.All(IsName) || !string.Equals(Segments[0], Path.GetFileName(Database), StringComparison.Ordinal))
                throw new FileNotFoundException($"No document '{NoteDocumentID}' in '{Database}'.");
            var DocumentFile = Path.Combine(new[] { UserFolder }.Concat(Segments).ToArray());
            if (!File.Exists(DocumentFile)) throw new FileNotFoundException($"No document '{NoteDocumentID}' in '{Database}'.");
            return DocumentFile;
        }

        /// <summary>The id of a file or folder of the database: its path from the user's folder.</summary>
        internal static string DocumentID(string Database, string FullPath)
        {
            return Path.GetRelativePath(Path.GetDirectoryName(Database), FullPath).Replace(Path.DirectorySeparatorChar, '/');
        }

        private static bool IsName(string Name)
        {
            return !string.IsNullOrEmpty(Name) && Name != "." && Name != ".." && Name.IndexOfAny(new[] { '/', '\\', '\0' }) < 0;
        }

        /// <summary>
        /// The users that have a database, each with its first database as the mailbox file (a
        /// path in the user's folder, ending in ".nsf").
        /// </summary>
        internal static List<DominoUser> Users()
        {
            var Result = new List<DominoUser>();
            if (!Directory.Exists(Root)) return Result;
            foreach (var UserFolder in Directory.EnumerateDirectories(Root).OrderBy(d => d, StringComparer.Ordinal))
            {
                var Database = Directory.EnumerateDirectories(UserFolder).OrderBy(d => d, StringComparer.Ordinal).FirstOrDefault();
                if (Database == null) continue;
                var User = Path.GetFileName(UserFolder);
                Result.Add(new DominoUser
                {
                    UserEmailID = User,
                    FilePath = Database + ".nsf",
                    CNValue = "CN=" + User
                });
            }
            return Result;
        }

        #endregion

        #region Documents

        /// <summary>The mail folders of the database, each before its subfolders.</summary>
        internal static IEnumerable<string> MailFolders(string Database)
        {
            var Mail = Path.Combine(Database, MailFolder);
            if (!Directory.Exists(Mail)) return Enumerable.Empty<string>();
            return Directory.EnumerateDirectories(Mail, "*", SearchOption.AllDirectories).OrderBy(d => d, StringComparer.Ordinal);
        }

        internal static IEnumerable<string> Messages(string Folder)
        {
            return Directory.EnumerateFiles(Folder, "*.eml").OrderBy(f => f, StringComparer.Ordinal);
        }

        /// <summary>The calendar entries or contacts in the database's folder of that name.</summary>
        internal static IEnumerable<string> Entries(string Database, string Kind)
        {
            var Folder = Path.Combine(Database, Kind);
            if (!Directory.Exists(Folder)) return Enumerable.Empty<string>();
            return Directory.EnumerateFiles(Folder, "*.json").OrderBy(f => f, StringComparer.Ordinal);
        }

        internal static NotesEmailResponse ReadEmail(string EmlFile)
        {
            MimeMessage Message;
            using (var Stream = File.OpenRead(EmlFile))
            {
                Message = MimeMessage.Load(Stream);
            }
            var Response = new NotesEmailResponse
            {
                Raw = File.ReadAllText(EmlFile),
                Subject = Message.Subject,
                Body = Message.TextBody ?? Message.HtmlBody,
                From = Message.From.ToString(),
                Principal = (Message.Sender ?? Message.From.Mailboxes.FirstOrDefault())?.ToString(),
                SendTo = Addresses(Message.To),
                CopyTo = Addresses(Message.Cc),
                BlindCopyTo = Addresses(Message.Bcc),
                Importance = Message.Headers[HeaderId.Importance]?.Trim().ToLowerInvariant(),
                PostedDate = Message.Headers.Contains(HeaderId.Date) ? Message.Date.UtcDateTime : DateTime.MinValue,
                DeliveredDate = ReceivedDate(Message),
                SizeEstimate = new FileInfo(EmlFile).Length
            };
            Response.Created = Response.PostedDate;
            var Sidecar = Path.ChangeExtension(EmlFile, ".json");
            if (File.Exists(Sidecar))
            {
                JsonConvert.PopulateObject(File.ReadAllText(Sidecar), Response);
            }
            if (Response.LastModified == DateTime.MinValue) Response.LastModified = File.GetLastWriteTimeUtc(EmlFile);
            if (Response.Created == DateTime.MinValue) Response.Created = Response.LastModified;
            return Response;
        }

        internal static NotesCalendarResponse ReadCalendar(string JsonFile)
        {
            var Response = JsonConvert.DeserializeObject<NotesCalendarResponse>(File.ReadAllText(JsonFile)) ?? new NotesCalendarResponse();
            if (Response.LastModified == DateTime.MinValue) Response.LastModified = File.GetLastWriteTimeUtc(JsonFile);
            if (Response.Created == DateTime.MinValue) Response.Created = Response.LastModified;
            Response.AttachmentList = Attachments(JsonFile);
            return Response;
        }

        internal static NotesContactResponse ReadContact(string JsonFile)
        {
            var Response = JsonConvert.DeserializeObject<NotesContactResponse>(File.ReadAllText(JsonFile)) ?? new NotesContactResponse();
            if (Response.LastModified == DateTime.MinValue) Response.LastModified = File.GetLastWriteTimeUtc(JsonFile);
            if (Response.Created == DateTime.MinValue) Response.Created = Response.LastModified;
            Response.AttachmentList = Attachments(JsonFile);
            return Response;
        }

        /// <summary>A contact's name as Notes shows it: its full name, else first and last name.</summary>
        internal static string ContactName(NotesContactResponse Contact, string JsonFile)
        {
            var Name = !string.IsNullOrWhiteSpace(Contact.FullName) ? Contact.FullName
                : string.Join(" ", new[] { Contact.FirstName, Contact.LastName }.Where(n => !string.IsNullOrWhiteSpace(n)));
            return string.IsNullOrWhiteSpace(Name) ? Path.GetFileNameWithoutExtension(JsonFile) : Name;
        }

        /// <summary>The files in the folder named as the entry, whole, one piece each.</summary>
        private static List<Attachment> Attachments(string JsonFile)
        {
            var Folder = Path.Combine(Path.GetDirectoryName(JsonFile), Path.GetFileNameWithoutExtension(JsonFile));
            if (!Directory.Exists(Folder)) return null;
            return Directory.EnumerateFiles(Folder).OrderBy(f => f, StringComparer.Ordinal).Select(f => new Attachment
            {
                IsAttachment = true,
                Name = Path.GetFileName(f),
                FileData = File.ReadAllBytes(f),
                IsEOF = true
            }).ToList();
        }

        private static string[] Addresses(InternetAddressList List)
        {
            return List.Count == 0 ? null : List.Select(a => a.ToString()).ToArray();
        }

        /// <summary>The date of the newest Received header (the last hop), or MinValue.</summary>
        private static DateTime ReceivedDate(MimeMessage Message)
        {
            var Received = Message.Headers.FirstOrDefault(h => h.Id == HeaderId.Received)?.Value;
            var Cut = Received?.LastIndexOf(';') ?? -1;
            if (Cut >= 0 && DateUtils.TryParse(Received.Substring(Cut + 1).Trim(), out DateTimeOffset Date))
            {
                return Date.UtcDateTime;
            }
            return DateTime.MinValue;
        }

        #endregion
    }
}
