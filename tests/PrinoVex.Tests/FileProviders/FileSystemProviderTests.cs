using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrinoVex.Web.Common;
using Xunit;
using FS = PrinoVex.Web.FileSystem;

namespace PrinoVex.Tests.FileProviders
{
    // A user's folder tree as a file-system source: [root]/[user]/[workload]/[folders]/[files].
    public class FileSystemProviderTests : IDisposable
    {
        private const string User = "ann@example.org";
        private readonly string Root = Directory.CreateTempSubdirectory("prinovex-fs").FullName;

        // The providers keep their databases under the data folder, one a workspace: each test
        // signs in to a workspace of its own.
        static FileSystemProviderTests()
        {
            if (Environment.GetEnvironmentVariable("PRINOVEX_APPDATA") == null)
                Environment.SetEnvironmentVariable("PRINOVEX_APPDATA", Path.Combine(Path.GetTempPath(), "prinovex-tests-" + Guid.NewGuid()));
        }

        public void Dispose() => Directory.Delete(Root, true);

        private string Put(string RelativePath, string Text)
        {
            string FilePath = Path.Combine(Root, User, RelativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, Text);
            return FilePath;
        }

        internal static IAuthenticator SignIn(IAuthenticator Authenticator, string FolderPath, AuthenticationMode Mode, string UserID = User)
        {
            var Config = new AuthenticationConfig(AuthenticationType.BasicAuth).SetAuthenticationMode(Mode).SetUserID(UserID)
                .SetFileSystem(new FileSystemConfig { FolderPath = FolderPath });
            Config.WorkSpaceName = "ws-" + Guid.NewGuid();
            return Authenticator.Initialize(Config);
        }

        // The loop the handler runs over a provider's iterator.
        internal static List<T> ReadAll<T>(IPageIterator<T> Iterator) where T : ProviderItem
        {
            var Items = new List<T>();
            do
                Items.AddRange(Iterator.GetPageData() ?? new List<T>());
            while (Iterator.HasNextPage());
            return Items;
        }

        internal static P Open<P, T>(IAuthenticator Authenticator) where P : IProvider<T>, new() where T : ProviderItem
        {
            var Provider = new P();
            Provider.SetAuthenticator(Authenticator);
            Provider.SetProviderResourceContext(new ProviderResourceContext { ExportMode = ExportMode.Mime });
            Provider.Initialize();
            return Provider;
        }

        private static List<T> ReadFolderItems<T>(IProvider<T> Provider, string FolderID, string Pattern) where T : ProviderItem
        {
            var Query = new ProviderQuery { ParentID = FolderID, PageSize = 2, Filter = new Filter { Value = Pattern } };
            return ReadAll(Provider.Read(Query)).Select(x => Provider.Read(new ProviderSelect(x.ItemID))).ToList();
        }

        [Fact]
        public void ListsTheFolderTreeAndReadsEachFileAsAnItem()
        {
            for (int i = 1; i <= 3; i++)
                Put($"Email/Inbox/m{i}.eml", $"From: bob@example.org\r\nTo: \"{User}\"\r\nSubject: note {i}\r\nDate: Tue, 2 Jan 2024 10:0{i}:00 +0100\r\nMessage-ID: <{i}@example.org>\r\n\r\nbody {i}\r\n");
            Put("Email/Inbox/Projects/p.eml", "From: bob@example.org\r\nSubject: plan\r\nDate: Wed, 3 Jan 2024 09:00:00 +0000\r\n\r\nplan\r\n");
            Put("Email/Inbox/skip.txt", "not mail");
            Put("Calendar/Work/meet.ics", "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VEVENT\r\nUID:1\r\nDTSTART:20240102T100000Z\r\nDTEND:20240102T110000Z\r\nSUMMARY:Review\r\nLOCATION:Room 4\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n");
            Put("Contact/Friends/bob.vcf", "VERSION:3.0\r\nFN:Bob Stone\r\nN:Stone;Bob;;;\r\nEMAIL;TYPE=WORK:bob@example.org\r\nEND:VCARD\r\n");
            var Authenticator = SignIn(new FS.Authenticator(), Root, AuthenticationMode.FileSystemRead);
            Assert.True(Authenticator.Authenticate());
            Assert.True(Authenticator.FetchPermissions(PermissionMode.Read).Email.Read.Value);

            var Mail = Open<FS.EmailProvider, EmailItem>(Authenticator);
            var Folders = ReadAll(Mail.ReadFolder(new ProviderQuery { PageSize = 50 }));
            Assert.Equal(new[] { "Email", "Email/Inbox", "Email/Inbox/Projects" }, Folders.Select(x => x.ItemID));
            Assert.Equal(new[] { "ROOT", "Email", "Email/Inbox" }, Folders.Select(x => x.ParentItemID));
            Assert.Equal(new[] { "Email", "Inbox", "Projects" }, Folders.Select(x => x.ItemName));
            Assert.All(Folders, x => Assert.Equal(FolderType.Email, x.FolderType));

            var Messages = ReadFolderItems(Mail, "Email/Inbox", "*.eml").OrderBy(x => x.ItemName).ToList();
            Assert.Equal(new[] { "m1.eml", "m2.eml", "m3.eml" }, Messages.Select(x => x.ItemName));
            Assert.All(Messages, x => Assert.Equal("Email/Inbox", x.ParentItemID));
            Assert.Equal(new DateTime(2024, 1, 2, 9, 2, 0, DateTimeKind.Utc), Messages[1].ItemDateTime.ToUniversalTime());
            Assert.Contains("body 2", Messages[1].Raw);
            Assert.Equal(User, ((Chilkat.Email)Messages[1].Item).GetHeaderField("To"));
            Assert.Equal("plan", ((Chilkat.Email)ReadFolderItems(Mail, "Email/Inbox/Projects", "*.eml").Single().Item).Subject);

            var Calendar = Open<FS.CalendarProvider, CalendarItem>(Authenticator);
            Assert.Equal(new[] { "Calendar", "Calendar/Work" }, ReadAll(Calendar.ReadFolder(new ProviderQuery())).Select(x => x.ItemID));
            var Event = ReadFolderItems(Calendar, "Calendar/Work", "*.ics").Single();
            Assert.Equal(("meet.ics", "Calendar/Work", "Room 4"), (Event.ItemName, Event.ParentItemID, ((Aspose.Email.Calendar.Appointment)Event.Item).Location));

            var Contacts = Open<FS.ContactProvider, ContactItem>(Authenticator);
            var Card = ReadFolderItems(Contacts, "Contact/Friends", "*.vcf").Single();
            Assert.Equal("bob@example.org", ((Aspose.Email.PersonalInfo.VCard.VCardContact)Card.Item).Emails.Single().EmailAddress);
        }
    
        // A card saved without its END line and without a final line break is closed on a
        // line of its own, so its last property keeps its value.
        [Fact]
        public void ReadsACardThatLacksItsEndLineAndFinalLineBreak()
        {
            Put("Contact/Friends/bob.vcf", "VERSION:3.0\r\nFN:Bob Stone\r\nEMAIL;TYPE=WORK:bob@example.org");
            var Contacts = Open<FS.ContactProvider, ContactItem>(SignIn(new FS.Authenticator(), Root, AuthenticationMode.FileSystemRead));
            var Card = ReadFolderItems(Contacts, "Contact/Friends", "*.vcf").Single();
            Assert.Equal("bob@example.org", ((Aspose.Email.PersonalInfo.VCard.VCardContact)Card.Item).Emails.Single().EmailAddress);
        }

        // A folder ID from the query is taken relative to the user's root: one that leads out of
        // it, or the workload folder itself, lists nothing.
        [Theory]
        [InlineData("../bob@example.org/Email/Inbox")]
        [InlineData("Email/../../bob@example.org/Email/Inbox")]
        [InlineData("Email")]
        public void ListsNoFilesOutsideTheUsersFolders(string FolderID)
        {
            Put("../bob@example.org/Email/Inbox/secret.eml", "Subject: secret\r\n\r\n");
            Put("Email/top.eml", "Subject: top\r\n\r\n");
            var Mail = Open<FS.EmailProvider, EmailItem>(SignIn(new FS.Authenticator(), Root, AuthenticationMode.FileSystemRead));
            Assert.Empty(ReadAll(Mail.Read(new ProviderQuery { ParentID = FolderID, PageSize = 10, Filter = new Filter { Value = "*" } })));
        }

        // As a destination: folders are made under the one their ParentItemID names (the
        // workload folder for ROOT), items go into the folder named, and a name already taken
        // gets a counter instead of overwriting.
        [Fact]
        public void WritesFoldersAndItemsIntoTheUsersTree()
        {
            var Authenticator = SignIn(new FS.Authenticator(), Root, AuthenticationMode.FileSystem);
            Assert.True(Authenticator.FetchPermissions(PermissionMode.Write).Email.Write.Value);
            var Mail = Open<FS.EmailProvider, EmailItem>(Authenticator);
            var Inbox = Mail.WriteFolder(new FolderItem(User, null) { ItemID = "src-inbox", ItemName = "Inbox", ParentItemID = "ROOT" });
            var Projects = Mail.WriteFolder(new FolderItem(User, null) { ItemID = "src-projects", ItemName = "Projects", ParentItemID = Inbox.ItemID });
            Assert.Equal(Projects.ItemID, Mail.WriteFolder(new FolderItem(User, null) { ItemName = "Projects", ParentItemID = Inbox.ItemID }).ItemID);
            foreach (string Body in new[] { "first", "second" })
                Mail.Write(new EmailItem(User, "Subject: plan\r\nDate: Wed, 3 Jan 2024 09:00:00 +0000\r\n\r\n" + Body) { ItemID = Body, ItemName = "plan.eml", ParentItemID = Projects.ItemID });

            string Folder = Path.Combine(Root, User, "Email", "Inbox", "Projects");
            Assert.Equal(new[] { "plan (2).eml", "plan.eml" }, Directory.GetFiles(Folder).Select(Path.GetFileName).OrderBy(x => x));
            var Read = ReadFolderItems(Mail, "Email/Inbox/Projects", "*.eml").OrderBy(x => x.ItemName).ToList();
            Assert.Equal(new[] { "second", "first" }, Read.Select(x => x.Raw.Split("\r\n\r\n")[1].Trim()));

            // A calendar event from a converter is written as iCalendar text that reads back.
            var Calendar = Open<FS.CalendarProvider, CalendarItem>(Authenticator);
            var Work = Calendar.WriteFolder(new FolderItem(User, null) { ItemName = "Work", ParentItemID = "ROOT" });
            var Event = new FS.Documents.ICalendar.CalendarEvent { UID = "e1", Summary = "Review; plan", StartDate = "20240102T100000Z", EndDate = "20240102T110000Z", Location = "Room 4, east" };
            Calendar.Write(new CalendarItem(User, Event) { ItemName = "Review", ParentItemID = Work.ItemID });
            var Appointment = (Aspose.Email.Calendar.Appointment)Calendar.Read(new ProviderSelect(Path.Combine(Root, User, "Calendar", "Work", "Review"))).Item;
            Assert.Equal("Room 4, east", Appointment.Location);
        }

        // Documents are recorded by a scan, listed folder by folder from that record, and moved
        // in chunks: read from the source file, appended to the file written.
        [Fact]
        public void ScansDocumentsAndCopiesThemInChunks()
        {
            var Content = Enumerable.Range(0, 2500).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Put("Document/Reports/2024/q1.bin", ""), Content);
            Put("Document/Reports/notes.txt", "notes");
            var Source = Open<FS.DocumentProvider, DocumentItem>(SignIn(new FS.Authenticator(), Root, AuthenticationMode.FileSystemRead));
            Assert.Null(Source.Analyze());
            Assert.Null(Source.Analyze());

            Assert.Equal(new[] { "Document/Reports", "Document/Reports/2024" }, ReadAll(Source.ReadFolder(new ProviderQuery { PageSize = 1 })).Select(x => x.ItemID));
            var Query = new ProviderQuery { ParentID = "Document/Reports/2024", PageSize = 10, From = DateTime.MinValue, To = DateTime.MaxValue };
            var Document = Source.Read(new ProviderSelect(ReadAll(Source.Read(Query)).Single().ItemID));
            Assert.Equal(2500, Document.SizeEstimate);

            var Destination = Open<FS.DocumentProvider, DocumentItem>(SignIn(new FS.Authenticator(), Path.Combine(Root, "copy"), AuthenticationMode.FileSystem));
            var Written = Destination.Write(new DocumentItem(User, null) { ItemID = Document.ItemID, ItemName = "q1.bin", ParentItemID = "ROOT" });
            var Chunk = new ChunkData(1000, Document.SizeEstimate);
            do
            {
                ((IDocumentProvider<DocumentItem>)Source).ReadChunk(Document, ref Chunk);
                Assert.True(((IDocumentProvider<DocumentItem>)Destination).WriteChunk(Written, ref Chunk));
            }
            while (!Chunk.IsEOF);
            Assert.Equal(Content, File.ReadAllBytes(Path.Combine(Root, "copy", User, "Document", "q1.bin")));
        }
    }
}
