using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PrinoVex.Web.Common;
using PrinoVex.Web.LotusNotes;
using PrinoVex.Web.LotusNotes.NSFServiceContract;
using Xunit;

namespace PrinoVex.Tests.LotusNotes
{
    [Collection(StandinRoot.Name)]
    public class LotusNotesProviderTests : IDisposable
    {
        private readonly StandinRoot Root = new StandinRoot();
        // The scan's workload database is the user's under the fixed workspace Migration_Default,
        // so each test takes a user of its own.
        private readonly string User = "u" + Guid.NewGuid().ToString("N") + "@example.com";

        public LotusNotesProviderTests()
        {
            if (Environment.GetEnvironmentVariable("PRINOVEX_APPDATA") == null)
                Environment.SetEnvironmentVariable("PRINOVEX_APPDATA", Path.Combine(Path.GetTempPath(), "prinovex-web-" + Guid.NewGuid().ToString("N")));
        }

        private static Process[] Services() =>
            Process.GetProcesses().Where(p => p.ProcessName.StartsWith("NSFService")
                && (p.MainModule?.FileName ?? "").StartsWith(AppContext.BaseDirectory)).ToArray();

        // An export of an NSF file: the users come from the folder's user mapping, each with its
        // NSF files; the providers start the NSF service, which scans the file's messages, calendar
        // and contacts into the user's workload database; each provider lists its folder and items
        // from there and reads one item whole through the service. Closed, they leave no service
        // running.
        [Fact]
        public void ScansAnNSFFileAndReadsAMessageAnEntryAndAContact()
        {
            Root.Lay("nsf/NSFUserMapping.csv", "Email,InternalID\n" + User + ",CN=Ann\n");
            Root.Lay("nsf/" + User + "/main.nsf", "");
            Root.Lay("nsf/" + User + "/main/mail/Inbox/hello.eml",
                "From: bob@example.com\r\nTo: " + User + "\r\nSubject: hello\r\nDate: Mon, 1 Jan 2024 10:00:00 +0000\r\n\r\nbody of hello\r\n");
            Root.Lay("nsf/" + User + "/main/calendar/review.json",
                "{\"Subject\":\"review\",\"Location\":\"Room 1\",\"STARTDATETIME\":\"2024-01-02T09:00:00Z\",\"EndDateTime\":\"2024-01-02T10:00:00Z\"}");
            Root.Lay("nsf/" + User + "/main/calendar/review/agenda.txt", "agenda");
            Root.Lay("nsf/" + User + "/main/contacts/ann.json", "{\"FirstName\":\"Ann\",\"LastName\":\"Lee\",\"MailAddress\":\"ann@example.com\"}");

            var config = new AuthenticationConfig(AuthenticationType.BasicAuth).SetUserID(User).SetAdminID(User).SetPassword("secret")
                .SetFileSystem(new FileSystemConfig { FolderPath = Path.Combine(Root.Path, "nsf") });
            config.ExchangeServer = new ExchangeServerConfig();
            config.IsLiveMailbox = false;
            var authenticator = new Authenticator();
            authenticator.Initialize(config);
            var mail = new EmailProvider();
            var calendar = new CalendarProvider();
            var contacts = new ContactProvider();
            var users = new UserProvider();
            try
            {
                mail.SetAuthenticator(authenticator).Initialize();
                Assert.True(authenticator.IsAuthenticated);
                Assert.True(authenticator.FetchPermissions(PermissionMode.Read).Email.Read.Value);
                users.SetAuthenticator(authenticator).Initialize();
                var user = users.Read(new ProviderQuery()).GetPageData().Single();
                Assert.Equal((User, "CN=Ann"), (user.UserEmailID, user.UserInternalID));
                Assert.Equal(1, users.GetUserMetaData(user).FileCount);
                calendar.SetAuthenticator(authenticator).Initialize();
                contacts.SetAuthenticator(authenticator).Initialize();
                Assert.Null(mail.Analyze());
                Assert.Null(calendar.Analyze());
                Assert.Null(contacts.Analyze());

                var inbox = mail.ReadFolder(new ProviderQuery { PageSize = 10 }).GetPageData().Single();
                Assert.Equal(("Inbox", FolderType.Email), (inbox.ItemName, inbox.FolderType));
                var message = mail.Read(new ProviderQuery { PageSize = 10, ParentID = inbox.ItemID }).GetPageData().Single();
                Assert.Equal("hello", message.ItemName);
                var email = (NotesEmailResponse)mail.Read(new ProviderSelect(message.ItemID)).Item;
                Assert.Contains("body of hello", email.Body);

                var calendarFolder = calendar.ReadFolder(new ProviderQuery { PageSize = 10 }).GetPageData().Single(f => f.ItemName == "Calendar");
                var entry = calendar.Read(new ProviderQuery { PageSize = 10, ParentID = calendarFolder.ItemID }).GetPageData().Single();
                var review = calendar.Read(new ProviderSelect(entry.ItemID));
                Assert.Equal("Room 1", ((NotesCalendarResponse)review.Item).Location);
                Assert.Equal("agenda.txt", review.Attachments.Single().ItemName);

                var contactsFolder = contacts.ReadFolder(new ProviderQuery { PageSize = 10 }).GetPageData().Single(f => f.ItemName == "Contacts");
                var contact = contacts.Read(new ProviderQuery { PageSize = 10, ParentID = contactsFolder.ItemID }).GetPageData().Single();
                Assert.Equal("Ann Lee", contact.ItemName);
                Assert.Equal("ann@example.com", ((NotesContactResponse)contacts.Read(new ProviderSelect(contact.ItemID)).Item).MailAddress);
            }
            finally
            {
                users.Close();
                mail.Close();
                calendar.Close();
                contacts.Close();
            }
            Assert.Empty(Services());
        }

        public void Dispose()
        {
            foreach (var service in Services())
                service.Kill(true);
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            var userFolder = Helper.GetAppDataDomainUserPath("Migration_Default", User);
            if (Directory.Exists(userFolder))
                Directory.Delete(userFolder, true);
            Root.Dispose();
        }
    }
}
