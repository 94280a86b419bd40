using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PrinoVex.Web.Common;
using PrinoVex.Web.SysMicrosoft;
using Xunit;
using EmailMessage = Microsoft.Exchange.WebServices.Data.EmailMessage;

namespace PrinoVex.Tests.SysMicrosoft
{
    /// <summary>
    /// The Microsoft 365 providers as the facade and the execution service use them, on tenants
    /// laid in the Graph stand-in's folder.
    /// </summary>
    [Collection(StandinRoot.Name)]
    public class MicrosoftProviderTests : IDisposable
    {
        readonly StandinRoot Root = new StandinRoot();
        readonly string Tenant = "t" + Guid.NewGuid().ToString("N").Substring(0, 12) + ".example.org";
        readonly string TenantFolder;

        public MicrosoftProviderTests()
        {
            TenantFolder = Path.Combine(Root.Path, "graph", Tenant);
            Directory.CreateDirectory(TenantFolder);
        }

        public void Dispose() => Root.Dispose();

        void Lay(string RelativePath, string Content)
        {
            string File = Path.Combine(TenantFolder, RelativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(File));
            System.IO.File.WriteAllText(File, Content);
        }

        // As 020's ResourceAuthenticator builds it: the resource's id as user, the admin's domain.
        IAuthenticator SignIn(string UserID)
        {
            var Config = new AuthenticationConfig(AuthenticationType.ServiceAccount).SetAdminID("admin@" + Tenant).SetUserID(UserID).SetDomainName(Tenant);
            return new Authenticator().Initialize(Config);
        }

        static List<T> ReadAll<T>(IPageIterator<T> Iterator, out int Pages) where T : ProviderItem
        {
            var Items = new List<T>();
            Pages = 0;
            do
            {
                Items.AddRange(Iterator.GetPageData());
                Pages++;
            } while (Iterator.HasNextPage());
            return Items;
        }

        [Fact]
        public void UserProviderPagesThroughTheTenantsUsers()
        {
            Lay("users/ann@x.org/user.json", "{\"displayName\": \"Ann Lee\", \"givenName\": \"Ann\", \"surname\": \"Lee\", \"mail\": \"ann@x.org\"}");
            foreach (var Name in new[] { "bob@x.org", "cem@x.org", "dan@x.org", "eve@x.org" })
                Directory.CreateDirectory(Path.Combine(TenantFolder, "users", Name));

            var Provider = new UserProvider();
            Provider.SetAuthenticator(SignIn("admin@" + Tenant));
            Provider.Initialize();
            var Users = ReadAll(Provider.Read(new ProviderQuery { PageSize = 2 }), out int Pages);

            Assert.Equal(3, Pages);
            Assert.Equal(new[] { "ann@x.org", "bob@x.org", "cem@x.org", "dan@x.org", "eve@x.org" }, Users.Select(u => u.UserEmailID));
            Assert.Equal(("Ann", "Lee"), (Users[0].FirstName, Users[0].LastName));
            Assert.Equal("Ann Lee", Provider.Read(new ProviderSelect("ANN@x.org")).ItemName);
            Assert.True(Provider.GetUserMetaData(new UserItem("eve@x.org")).IsUserExists);
            Assert.False(Provider.GetUserMetaData(new UserItem("zed@x.org")).IsUserExists);
        }

        [Fact]
        public void SignInToATenantNotLaidIsRefused()
        {
            var Config = new AuthenticationConfig(AuthenticationType.ServiceAccount).SetAdminID("admin@nowhere.example.org").SetUserID("admin@nowhere.example.org");
            var ex = Assert.Throws<AuthenticatorException>(() => new Authenticator().Initialize(Config).Authenticate());
            Assert.Equal(ErrorCode.AuthenticationFailed, ex.Error.ErrorCode);
        }

        [Fact]
        public void EmailProviderReadsFoldersAndMessagesAndWritesOneBack()
        {
            const string Mime = "From: a@x.org\r\nTo: ann@x.org\r\nSubject: Plans\r\nDate: Tue, 05 Mar 2024 09:30:00 +0000\r\nMessage-ID: <p1@x.org>\r\n\r\nSee you.\r\n";
            Lay("users/ann@x.org/mail/Inbox/m1.eml", Mime);
            Lay("users/ann@x.org/mail/Inbox/m1.json", "{\"isRead\": true, \"categories\": [\"Work\"]}");
            Lay("users/ann@x.org/mail/Inbox/Projects/m2.eml", Mime.Replace("Plans", "Budget"));
            Directory.CreateDirectory(Path.Combine(TenantFolder, "users", "bob@x.org"));

            var Source = new EmailProvider();
            Source.SetAuthenticator(SignIn("ann@x.org"));
            Source.Initialize();
            var Folders = ReadAll(Source.ReadFolder(new ProviderQuery { PageSize = 500 }), out _);
            Assert.Equal(new[] { ("Inbox", "ROOT", "\\Inbox"), ("Inbox/Projects", "Inbox", "\\Inbox\\Projects") },
                Folders.Select(f => (f.ItemID, f.ParentItemID, f.Path)));

            var Listed = Assert.Single(ReadAll(Source.Read(new ProviderQuery { ParentID = "Inbox", PageSize = 500 }), out _));
            Assert.True(Listed.IsPartialData);
            var Read = Source.Read(new ProviderSelect(Listed.ItemID) { ParentID = "Inbox" });
            var Message = Assert.IsType<EmailMessage>(Read.Item);
            Assert.Equal(Mime, Encoding.UTF8.GetString(Message.MimeContent.Content));
            Assert.True(Read.IsRead);
            Assert.Equal(new DateTime(2024, 3, 5, 9, 30, 0, DateTimeKind.Utc), Read.ItemDateTime);

            var Destination = new EmailProvider();
            Destination.SetAuthenticator(SignIn("bob@x.org"));
            Destination.Initialize();
            var Inbox = Destination.WriteFolder(new FolderItem("bob@x.org", null) { ItemName = "Inbox", ParentItemID = "ROOT", Path = "\\Inbox" });
            // A rerun writes into the folder made before.
            Assert.Equal(Inbox.ItemID, Destination.WriteFolder(new FolderItem("bob@x.org", null) { ItemName = "Inbox", ParentItemID = "ROOT" }).ItemID);
            var Written = Destination.Write(new EmailItem("bob@x.org", Message) { ParentItemID = Inbox.ItemID, IsRead = true, ItemDateTime = Read.ItemDateTime });

            var Back = Destination.Read(new ProviderSelect(Written.ItemID));
            Assert.Equal(Mime, Encoding.UTF8.GetString(((EmailMessage)Back.Item).MimeContent.Content));
            Assert.Equal(("Plans", true, Inbox.ItemID), (Back.ItemName, Back.IsRead, Back.ParentItemID));
            Assert.Equal(new[] { "Work" }, ((EmailMessage)Back.Item).Categories);
        }

        [Fact]
        public void DocumentProviderWritesAFileInChunksAndReadsItBack()
        {
            Directory.CreateDirectory(Path.Combine(TenantFolder, "users", "ann@x.org"));
            byte[] Content = Enumerable.Range(0, 2500).Select(i => (byte)i).ToArray();
            var Provider = new DocumentProvider();
            Provider.SetAuthenticator(SignIn("ann@x.org"));
            Provider.Initialize();

            var Folder = Provider.WriteFolder(new FolderItem("ann@x.org", null) { ItemName = "Reports", ParentItemID = "ROOT" });
            var Document = Provider.Write(new DocumentItem("ann@x.org", null) { ItemName = "q1.bin", ParentItemID = Folder.ItemID, SizeEstimate = Content.Length });
            for (int Start = 0; Start < Content.Length; Start += 1000)
            {
                var Chunk = new ChunkData(1000, Content.Length) { StartOffset = Start, FileData = Content.Skip(Start).Take(1000).ToArray(), IsEOF = Start + 1000 >= Content.Length };
                Assert.True(Provider.WriteChunk(Document, ref Chunk));
            }
            Assert.True(Document.IsEOF);

            var Listed = Assert.Single(ReadAll(Provider.Read(new ProviderQuery { ParentID = Folder.ItemID, PageSize = 10 }), out _));
            Assert.Equal((2500L, Folder.ItemID), (Listed.SizeEstimate, Listed.ParentItemID));
            var Read = new List<byte>();
            var Last = new ChunkData(1000, Listed.SizeEstimate);
            for (int Index = 0; !Last.IsEOF; Index++)
            {
                Last = new ChunkData(1000, Listed.SizeEstimate) { ChunkIndex = Index };
                Assert.True(Provider.ReadChunk(Listed, ref Last));
                Read.AddRange(Last.FileData);
            }
            Assert.Equal(Content, Read);
        }

        [Fact]
        public void TeamChannelProviderListsTheTeamsChannels()
        {
            Lay("groups/sales/team.json", "{\"displayName\": \"Sales\"}");
            Lay("groups/sales/channels/c1/channel.json", "{\"displayName\": \"General\"}");
            Lay("groups/sales/channels/c2/channel.json", "{\"displayName\": \"Leads\", \"membershipType\": \"private\"}");

            // As the execution service reads them when it validates a team.
            var Provider = new TeamChannelProvider();
            var Auth = SignIn("admin@" + Tenant);
            Auth.Authenticate();
            Provider.SetAuthenticator(Auth);
            Provider.Initialize();
            var Channels = Provider.Read(new ProviderQuery { ParentID = "sales", PageSize = 500 }).GetPageData();

            Assert.Equal(new[] { ("c1", "General", false), ("c2", "Leads", true) }, Channels.Select(c => (c.ItemID, c.ItemName, c.IsPrivateChannel)));
            Assert.All(Channels, c => Assert.Equal("groups/sales", c.DriveID));
            Assert.Equal("Leads", Channels[1].ChannelFolderID);
            Assert.True(Directory.Exists(Path.Combine(TenantFolder, "groups", "sales", "drive", "Leads")));
        }

        [Theory]
        [InlineData("documentLibrary", "Documents")]
        [InlineData("genericList", "Tasks")]
        [InlineData(null, "Documents,Tasks")]
        public void SiteListProviderListsTheSitesListsOfTheFilteredTemplate(string Template, string Expected)
        {
            Lay("sites/hr/site.json", "{\"displayName\": \"Human Resources\"}");
            Lay("sites/hr/lists/Documents/list.json", "{\"displayName\": \"Documents\", \"list\": {\"template\": \"documentLibrary\"}}");
            Lay("sites/hr/lists/Tasks/list.json", "{\"displayName\": \"Tasks\", \"list\": {\"template\": \"genericList\"}}");

            var Provider = new SiteListItemProvider();
            var Auth = SignIn("admin@" + Tenant);
            Auth.Authenticate();
            Provider.SetAuthenticator(Auth);
            Provider.Initialize();
            var Lists = Provider.Read(new ProviderQuery { ParentID = "hr", PageSize = 500, Filter = Template == null ? null : new Filter { Value = Template } }).GetPageData();

            Assert.Equal(Expected, string.Join(",", Lists.Select(l => l.ItemName)));
            Assert.All(Lists, l => Assert.Equal(l.ItemName == "Documents" ? "sites/hr/lists/Documents" : null, l.DriveID));
        }
    }
}
