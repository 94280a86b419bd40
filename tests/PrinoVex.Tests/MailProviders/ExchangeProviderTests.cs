using System;
using System.IO;
using System.Linq;
using PrinoVex.Web.Common;
using PrinoVex.Web.MicrosoftExchange;
using Xunit;

namespace PrinoVex.Tests.MailProviders
{
    [Collection(StandinRoot.Name)]
    public class ExchangeProviderTests : IDisposable, IClassFixture<ExchangeProviderTests.UsersDirectory>
    {
        private const string User = "ann@example.com";
        private readonly StandinRoot Root = new StandinRoot();
        private readonly DirectoryServer Server;

        public ExchangeProviderTests(UsersDirectory Server)
        {
            this.Server = Server;
        }

        private static string Mail(string subject) =>
            "From: bob@example.com\r\nTo: ann@example.com\r\nSubject: " + subject +
            "\r\nDate: Mon, 1 Jan 2024 10:00:00 +0000\r\nMessage-ID: <" + Guid.NewGuid() + "@x>\r\n\r\nbody of " + subject + "\r\n";

        private static string MailAt(string subject, string sent, string received) =>
            "Received: from mx.example.com; " + received + "\r\n" + Mail(subject).Replace("Mon, 1 Jan 2024 10:00:00 +0000", sent);

        private EmailProvider Mailbox(string user)
        {
            var provider = new EmailProvider();
            provider.SetAuthenticator(SignIn(user));
            provider.Initialize();
            return provider;
        }

        private static Authenticator SignIn(string user, string admin = "admin@example.com")
        {
            var config = new AuthenticationConfig(AuthenticationType.ServiceAccountBased)
                .SetUserID(user).SetAdminID(admin).SetPassword("secret");
            config.ExchangeServer = new ExchangeServerConfig { ServerIP = "127.0.0.1", ExchangeServerVersion = ExchangeServerVersion.EXCHANGE2016 };
            var authenticator = new Authenticator();
            authenticator.Initialize(config);
            return authenticator;
        }

        // An export of an Exchange mailbox: sign in as the admin acting for the user, list the mail
        // folders (deleted ones left out), page the messages of one, read one whole and write it
        // into another folder of the mailbox.
        [Fact]
        public void ListsFoldersAndMessagesAndWritesOneBack()
        {
            Root.Lay("ews/" + User + "/Inbox/first.eml", Mail("first"));
            Root.Lay("ews/" + User + "/Inbox/second.eml", Mail("second"));
            Root.Lay("ews/" + User + "/Inbox/Projects/third.eml", Mail("third"));
            Root.Lay("ews/" + User + "/Deleted Items/Old/gone.eml", Mail("gone"));

            var authenticator = SignIn(User);
            Assert.True(authenticator.Authenticate());
            var provider = new EmailProvider();
            provider.SetAuthenticator(authenticator);
            provider.Initialize();

            var folders = provider.ReadFolder(new ProviderQuery { PageSize = 10 }).GetPageData();
            Assert.Equal(new[] { "\\Inbox", "\\Inbox\\Projects" }, folders.Select(f => f.Path).OrderBy(p => p));
            var inbox = folders.Single(f => f.ItemName == "Inbox");
            var projects = folders.Single(f => f.ItemName == "Projects");
            Assert.Equal(inbox.ItemID, projects.ParentItemID);

            var pages = provider.Read(new ProviderQuery { PageSize = 1, ParentID = inbox.ItemID });
            var messages = pages.GetPageData();
            Assert.True(pages.HasNextPage());
            messages.AddRange(pages.GetPageData());
            Assert.Equal(new[] { "first", "second" }, messages.Select(m => m.ItemName).OrderBy(s => s));

            var whole = provider.Read(new ProviderSelect(messages.First(m => m.ItemName == "first").ItemID));
            Assert.Equal(inbox.ItemID, whole.ParentItemID);
            whole.ParentItemID = projects.ItemID;
            var written = provider.Write(whole);

            Assert.NotNull(written.ItemID);
            var projectsFolder = Path.Combine(Root.Path, "ews", User, "Inbox", "Projects");
            Assert.Equal(2, Directory.GetFiles(projectsFolder, "*.eml").Length);
            Assert.Contains(Directory.GetFiles(projectsFolder, "*.eml"), f => File.ReadAllText(f).Contains("body of first"));
        }

        // The messages of a folder are paged by the date that the query's filter names (created,
        // the default, is when received), both bounds inclusive; with one bound only, all pass.
        [Theory]
        [InlineData("DateTimeSent", "2024-01-01", true, "early")]
        [InlineData("DateTimeReceived", "2024-01-01", true, "")]
        [InlineData("DateTimeReceived", "2024-02-01", true, "early")]
        [InlineData("Other", "2024-02-01", true, "early")]
        [InlineData("DateTimeSent", "2024-01-01", false, "early,late")]
        public void PagesTheMessagesWithinTheDates(string filter, string day, bool bounded, string expected)
        {
            Root.Lay("ews/" + User + "/Inbox/early.eml", MailAt("early", "Mon, 1 Jan 2024 10:00:00 +0000", "Thu, 1 Feb 2024 10:00:00 +0000"));
            Root.Lay("ews/" + User + "/Inbox/late.eml", MailAt("late", "Fri, 1 Mar 2024 10:00:00 +0000", "Fri, 1 Mar 2024 10:00:00 +0000"));
            var at = DateTime.SpecifyKind(DateTime.Parse(day), DateTimeKind.Utc);
            var query = new ProviderQuery { PageSize = 10, ParentID = "/Inbox", From = at.AddHours(-1), To = bounded ? at.AddDays(1) : null, Filter = new Filter { Value = filter } };

            var messages = Mailbox(User).Read(query).GetPageData();

            Assert.Equal(expected, string.Join(",", messages.Select(m => m.ItemName).OrderBy(n => n)));
        }

        // A message read for one user is not written into another user's mailbox: the write
        // refuses with the code that stops the resource, and the mailbox stays as it was.
        [Fact]
        public void RefusesToWriteAnotherUsersMessage()
        {
            Root.Lay("ews/bob@example.com/Inbox/his.eml", Mail("his"));
            Root.Lay("ews/" + User + "/Inbox/mine.eml", Mail("mine"));
            var bobs = Mailbox("bob@example.com");
            var his = bobs.Read(new ProviderSelect(bobs.Read(new ProviderQuery { PageSize = 10, ParentID = "/Inbox" }).GetPageData().Single().ItemID));
            his.ParentItemID = "/Inbox";

            var refused = Assert.Throws<ProviderException>(() => Mailbox(User).Write(his));

            var cause = Assert.IsType<ProviderException>(refused.InnerException);
            Assert.Equal(ErrorCode.DestinationUserAccountObjectMismatch, cause.Error.ErrorCode);
            Assert.Single(Directory.GetFiles(Path.Combine(Root.Path, "ews", User, "Inbox")));
        }

        private const string Users =
            "dn: cn=Ann Lee,dc=example,dc=com\nobjectClass: user\ncn: Ann Lee\ngivenName: Ann\nsn: Lee\n" +
            "objectCategory: cn=Person,dc=example,dc=com\nproxyAddresses: smtp:ann.lee@example.com\nproxyAddresses: SMTP:ann@example.com\n\n" +
            "dn: cn=Bob Roe,dc=example,dc=com\nobjectClass: user\ncn: Bob Roe\nsn: Roe\n" +
            "objectCategory: cn=Person,dc=example,dc=com\nproxyAddresses: SMTP:bob@example.com\n\n" +
            "dn: cn=Room,dc=example,dc=com\nobjectClass: user\ncn: Room\nsn: Room\nproxyAddresses: SMTP:room@example.com\n\n" +
            "dn: cn=Carl Poe,dc=example,dc=com\nobjectClass: person\ncn: Carl Poe\nsn: Poe\n";

        public class UsersDirectory : DirectoryServer
        {
            public UsersDirectory() : base(Users)
            {
            }
        }

        private UserProvider UsersOf()
        {
            var authenticator = SignIn(User, "cn=admin,dc=example,dc=com");
            authenticator.AuthenticationConfig.ExchangeServer.ActiveDirectoryIP = Server.Address;
            var provider = new UserProvider();
            provider.SetAuthenticator(authenticator);
            provider.Initialize();
            return provider;
        }

        // Users come from the Exchange server's directory: each user object with a category,
        // under its primary (upper-case SMTP:) address, with its names; other objects are not
        // users. Paging by one still gives them all in one call.
        [Fact]
        public void ListsTheDirectoryUsersByTheirPrimaryAddress()
        {
            var users = UsersOf().Read(new ProviderQuery { PageSize = 1 });
            var page = users.GetPageData();
            Assert.False(users.HasNextPage());
            Assert.Equal(new[] { "ann@example.com Ann Lee", "bob@example.com  Roe" },
                page.Select(u => u.UserEmailID + " " + u.FirstName + " " + u.LastName).OrderBy(u => u));
        }

        // A user is found by any of its addresses and named by its primary one; the address is
        // matched as text, so a wildcard in it finds nobody.
        [Theory]
        [InlineData("ann@example.com", "ann@example.com")]
        [InlineData("ANN.LEE@example.com", "ann@example.com")]
        [InlineData("*", null)]
        [InlineData("carl@example.com", null)]
        public void ReadsOneUserByAddress(string address, string expected)
        {
            var provider = UsersOf();
            if (expected == null)
            {
                var refused = Assert.Throws<ProviderException>(() => provider.Read(new ProviderSelect(address)));
                Assert.IsType<ArgumentOutOfRangeException>(refused.InnerException?.InnerException);
            }
            else
                Assert.Equal(expected, provider.Read(new ProviderSelect(address)).UserEmailID);
        }

        public void Dispose() => Root.Dispose();
    }
}
