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
    }
}
