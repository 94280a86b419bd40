using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.PeopleService.v1.Data;
using GoogleSignIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using PrinoVex.Web.Common;
using PrinoVex.Web.Google;
using Xunit;
using DriveFile = Google.Apis.Drive.v3.Data.File;

namespace PrinoVex.Tests.Google
{
    /// <summary>
    /// A Google Workspace domain laid in the stand-ins' folder, signed in to through the stand-in
    /// token service with a service account of its own.
    /// </summary>
    public sealed class GoogleDomain : IDisposable
    {
        public readonly string Domain = "g" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".test";
        private readonly string ServiceAccountID;
        private readonly string Certificate;
        private readonly WebApplication SignIn;
        public readonly string TokenUrl;

        public GoogleDomain()
        {
            if (Environment.GetEnvironmentVariable("PRINOVEX_STANDIN_ROOT") == null)
                Environment.SetEnvironmentVariable("PRINOVEX_STANDIN_ROOT", Path.Combine(Path.GetTempPath(), "prinovex-tests-" + Guid.NewGuid()));
            using (var Key = RSA.Create(2048))
            {
                var Request = new CertificateRequest("CN=migration", Key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using (var Cert = Request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1)))
                {
                    ServiceAccountID = "migration@" + Domain;
                    Certificate = Convert.ToBase64String(Cert.Export(X509ContentType.Pkcs12, "notasecret"));
                    Directory.CreateDirectory(Path.Combine(GoogleRoot, "serviceaccounts"));
                    File.WriteAllBytes(Path.Combine(GoogleRoot, "serviceaccounts", ServiceAccountID + ".cer"), Cert.Export(X509ContentType.Cert));
                }
            }
            SignIn = GoogleSignInHost.Build(new[] { "--Port", "0" });
            SignIn.StartAsync().Wait();
            TokenUrl = SignIn.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First() + "/token";
            AddUser("admin", "{\"isAdmin\": true}");
        }

        public static string GoogleRoot => Path.Combine(Environment.GetEnvironmentVariable("PRINOVEX_STANDIN_ROOT"), "google");

        public string UserFolder(string User) => Path.Combine(GoogleRoot, Domain, "users", User);

        public string Email(string User) => User + "@" + Domain;

        public void AddUser(string User, string Json = null)
        {
            Directory.CreateDirectory(UserFolder(User));
            if (Json != null)
                File.WriteAllText(Path.Combine(UserFolder(User), "user.json"), Json);
        }

        public void Lay(string User, string RelativePath, string Content)
        {
            string Path = System.IO.Path.Combine(UserFolder(User), RelativePath);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
            File.WriteAllText(Path, Content);
        }

        /// <summary>The project's sign-in as the facade makes it: the admin, or a user as non-admin.</summary>
        public AuthenticationConfig Config(string User, string Admin = "admin")
        {
            return new AuthenticationConfig(AuthenticationType.ServiceAccount)
                .SetAdminID(Email(Admin))
                .SetUserID(Email(User))
                .SetIsAdminUser(User == Admin)
                .SetDomainName(Domain)
                .SetLoginAuthority(TokenUrl)
                .SetSelectedWorkloads(new[] { "Email", "Document" })
                .SetServiceAccount(new ServiceAccount { ServiceAccountID = ServiceAccountID, CertificateFile = new CertificateFile { Content = Certificate } });
        }

        public IAuthenticator SignInAs(string User)
        {
            var Authenticator = new Authenticator().Initialize(Config(User));
            Assert.True(Authenticator.Authenticate());
            return Authenticator;
        }

        public static TProvider Open<TProvider, T>(IAuthenticator Authenticator) where TProvider : IProvider<T>, new() where T : ProviderItem
        {
            var Provider = new TProvider();
            Provider.SetAuthenticator(Authenticator);
            Provider.SetProviderResourceContext(new ProviderResourceContext());
            Provider.Initialize();
            return Provider;
        }

        public static List<List<T>> Pages<T>(IPageIterator<T> Iterator) where T : ProviderItem
        {
            var Pages = new List<List<T>>();
            do
            {
                Pages.Add(Iterator.GetPageData());
            }
            while (Iterator.HasNextPage());
            return Pages;
        }

        public void Dispose()
        {
            SignIn.StopAsync().Wait();
            Directory.Delete(Path.Combine(GoogleRoot, Domain), true);
        }
    }

    [Collection(StandinRoot.Name)]
    public class GoogleWorkspaceTests : IClassFixture<GoogleDomain>
    {
        private readonly GoogleDomain Google;

        public GoogleWorkspaceTests(GoogleDomain Google)
        {
            this.Google = Google;
        }

        [Fact]
        public void UsersOfTheDomainPageThroughAndAnUnknownUserDoesNotExist()
        {
            foreach (var User in new[] { "erin", "bob", "dave", "carol", "alice" })
                Google.AddUser(User, "{\"name\": {\"givenName\": \"" + User + "\", \"familyName\": \"Test\"}, \"suspended\": false}");
            var Users = GoogleDomain.Open<UserProvider, UserItem>(Google.SignInAs("admin"));

            // The other tests of the class may have added users of their own.
            var Laid = Directory.GetDirectories(Path.GetDirectoryName(Google.UserFolder("admin"))).Select(Folder => Google.Email(Path.GetFileName(Folder))).OrderBy(Email => Email, StringComparer.Ordinal).ToList();

            var Pages = GoogleDomain.Pages(Users.Read(new ProviderQuery { PageSize = 2, SelectFields = new[] { "nextPageToken", "users(id, primaryEmail,orgUnitPath,name)" } }));

            Assert.Equal((Laid.Count + 1) / 2, Pages.Count);
            Assert.All(Pages.Take(Pages.Count - 1), Page => Assert.Equal(2, Page.Count));
            Assert.Equal(Laid, Pages.SelectMany(Page => Page).Select(User => User.UserEmailID));
            Assert.Equal("carol", Pages.SelectMany(Page => Page).Single(User => User.UserEmailID == Google.Email("carol")).FirstName);
            Assert.True(Users.GetUserMetaData(new UserItem(Google.Email("alice"))).IsActive);
            var Missing = Assert.Throws<ProviderException>(() => Users.GetUserMetaData(new UserItem(Google.Email("nobody"))));
            Assert.Equal(ErrorCode.MailBoxDoesNotExist, Missing.Error.ErrorCode);
        }

        [Fact]
        public void SignInRefusesAUserOutsideTheDomainAndANonAdminAsAdmin()
        {
            Assert.False(new Authenticator().Initialize(Google.Config("nobody")).Authenticate());
            Google.AddUser("frank");
            Assert.True(new Authenticator().Initialize(Google.Config("frank")).Authenticate());
            Assert.Throws<AuthenticatorException>(() => new Authenticator().Initialize(Google.Config("frank", "frank")).Authenticate());
        }

        [Fact]
        public void LabelsAndMessagesAreReadAndOneWrittenBack()
        {
            Google.AddUser("gina");
            Google.AddUser("hank");
            Google.Lay("gina", "gmail/INBOX/m1.eml", "Date: Mon, 01 Jan 2024 10:00:00 +0000\r\nSubject: Hello\r\n\r\nbody one\r\n");
            Google.Lay("gina", "gmail/Work/Projects/m2.eml", "Date: Tue, 02 Jan 2024 10:00:00 +0000\r\nSubject: Plans\r\n\r\nbody two\r\n");
            Google.Lay("gina", "gmail/Work/Projects/m2.json", "{\"labelIds\": [\"UNREAD\"]}");
            var Source = GoogleDomain.Open<EmailProvider, EmailItem>(Google.SignInAs("gina"));

            var Labels = GoogleDomain.Pages(Source.ReadFolder(new ProviderQuery { PageSize = 100 })).Single();
            var Projects = Labels.Single(Label => Label.Path == "Work/Projects");
            Assert.Equal(Labels.Single(Label => Label.Path == "Work").ItemID, Projects.ParentItemID);
            Assert.Contains(Labels, Label => Label.ItemID == "INBOX");
            var Listed = GoogleDomain.Pages(Source.Read(new ProviderQuery { PageSize = 10, ParentID = Projects.ItemID })).Single().Single();
            Assert.True(Listed.IsPartialData);
            Assert.False(Listed.IsRead);
            Assert.Empty(GoogleDomain.Pages(Source.Read(new ProviderQuery { PageSize = 10, ParentID = "INBOX", From = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc) })).Single());

            EmailItem Message = Source.Read(new ProviderSelect(Listed.ItemID) { ParentID = Projects.ItemID });
            Assert.Equal("Plans", Message.ItemName);

            var Destination = GoogleDomain.Open<EmailProvider, EmailItem>(Google.SignInAs("hank"));
            var Folder = Destination.WriteFolder(new FolderItem(Google.Email("hank"), new Label { Name = "Work/Projects", Type = "user" }) { FolderType = FolderType.EmailFolder });
            var Written = Destination.Write(new EmailItem(Google.Email("hank"), new Message { Raw = ((Message)Message.Item).Raw, LabelIds = new List<string> { Folder.ItemID, "UNREAD", null } }));

            var Back = Destination.Read(new ProviderSelect(Written.ItemID));
            Assert.Equal(Folder.ItemID, Back.ParentItemID);
            Assert.False(Back.IsRead);
            Assert.Equal("Plans", Back.ItemName);
            Assert.Equal(((Message)Message.Item).Raw, ((Message)Back.Item).Raw);
        }

        [Fact]
        public void ADriveFileIsReadAndWrittenInChunks()
        {
            Google.AddUser("ivan");
            Google.AddUser("judy");
            var Content = new byte[2500];
            new Random(7).NextBytes(Content);
            Directory.CreateDirectory(Path.Combine(Google.UserFolder("ivan"), "drive", "Docs"));
            File.WriteAllBytes(Path.Combine(Google.UserFolder("ivan"), "drive", "Docs", "report.bin"), Content);
            var Source = GoogleDomain.Open<DocumentProvider, DocumentItem>(Google.SignInAs("ivan"));

            var Docs = GoogleDomain.Pages(Source.ReadFolder(new ProviderQuery { PageSize = 10 })).Single().Single();
            Assert.Equal("ROOT", Docs.ParentItemID);
            var Report = GoogleDomain.Pages(Source.Read(new ProviderQuery { PageSize = 10, ParentID = Docs.ItemID })).Single().Single();
            Assert.Equal(2500, Report.SizeEstimate);

            var Destination = GoogleDomain.Open<DocumentProvider, DocumentItem>(Google.SignInAs("judy"));
            var Folder = Destination.WriteFolder(new FolderItem(Google.Email("judy"), new DriveFile { Name = "Docs", Parents = new List<string> { "ROOT" } }));
            var Target = Destination.Write(new DocumentItem(Google.Email("judy"), new DriveFile { Name = "report.bin", Parents = new List<string> { Folder.ItemID } }) { IsPartialData = true });
            var Read = new List<byte>();
            var Offsets = new List<long>();
            for (int Index = 0; !Report.IsEOF; Index++)
            {
                var Chunk = new ChunkData(1000, Report.SizeEstimate) { ChunkIndex = Index };
                Assert.True(((IDocumentProvider<DocumentItem>)Source).ReadChunk(Report, ref Chunk));
                Read.AddRange(Chunk.FileData);
                Offsets.Add(Chunk.EndOffset);
                Assert.True(((IDocumentProvider<DocumentItem>)Destination).WriteChunk(Target, ref Chunk));
            }

            Assert.Equal(new long[] { 999, 1999, 2499 }, Offsets);
            Assert.Equal(Content, Read.ToArray());
            Assert.True(Target.IsEOF);
            Assert.NotNull(Target.ItemID);
            Assert.Equal(Content, File.ReadAllBytes(Path.Combine(Google.UserFolder("judy"), "drive", "Docs", "report.bin")));
        }
    
        [Fact]
        public void EventsAndContactsAreReadByFolderAndWrittenBack()
        {
            Google.AddUser("kim");
            Google.AddUser("leo");
            string Primary = "calendar/" + Google.Email("kim") + "/";
            Google.Lay("kim", Primary + "e1.json", "{\"summary\": \"Standup\", \"start\": {\"dateTime\": \"2024-03-01T09:00:00Z\"}, \"end\": {\"dateTime\": \"2024-03-01T09:15:00Z\"}}");
            Google.Lay("kim", "calendar/team/calendar.json", "{\"summary\": \"Team\"}");
            Google.Lay("kim", "calendar/team/e2.json", "{\"summary\": \"Review\", \"start\": {\"dateTime\": \"2024-03-05T10:00:00Z\"}, \"end\": {\"dateTime\": \"2024-03-05T11:00:00Z\"}}");
            Google.Lay("kim", "calendar/team/e3.json", "{\"summary\": \"Offsite\", \"start\": {\"date\": \"2024-04-10\"}, \"end\": {\"date\": \"2024-04-11\"}}");
            Google.Lay("kim", "contacts/p1.json", "{\"names\": [{\"displayName\": \"Lee Park\"}], \"memberships\": [{\"contactGroupMembership\": {\"contactGroupResourceName\": \"contactGroups/friends\"}}]}");
            Google.Lay("kim", "contacts/p2.json", "{\"names\": [{\"displayName\": \"Max Roe\"}]}");
            var Calendars = GoogleDomain.Open<CalendarProvider, CalendarItem>(Google.SignInAs("kim"));
            var Contacts = GoogleDomain.Open<ContactProvider, ContactItem>(Google.SignInAs("kim"));

            var CalendarFolders = GoogleDomain.Pages(Calendars.ReadFolder(new ProviderQuery { PageSize = 10 })).Single();
            Assert.True(CalendarFolders[0].IsRootFolder);
            var Team = CalendarFolders.Single(Folder => Folder.ItemName == "Team");
            var March = GoogleDomain.Pages(Calendars.Read(new ProviderQuery { PageSize = 10, ParentID = Team.ItemID, From = new DateTime(2024, 3, 1), To = new DateTime(2024, 4, 1) })).Single();
            Assert.Equal("Review", March.Single().ItemName);
            var Friends = GoogleDomain.Pages(Contacts.Read(new ProviderQuery { PageSize = 10, ParentID = "contactGroups/friends" })).Single();
            Assert.Equal("Lee Park", Friends.Single().ItemName);
            Assert.Equal(2, GoogleDomain.Pages(Contacts.Read(new ProviderQuery { PageSize = 10 })).Single().Count);

            var CalendarsOfLeo = GoogleDomain.Open<CalendarProvider, CalendarItem>(Google.SignInAs("leo"));
            var LeoTeam = CalendarsOfLeo.WriteFolder(new FolderItem(Google.Email("leo"), new CalendarListEntry { Summary = "Team" }));
            CalendarsOfLeo.Write(new CalendarItem(Google.Email("leo"), March.Single().Item) { ParentItemID = LeoTeam.ItemID });
            Assert.Equal(LeoTeam.ItemID, CalendarsOfLeo.WriteFolder(new FolderItem(Google.Email("leo"), new CalendarListEntry { Summary = "team" })).ItemID);
            Assert.Equal("Review", GoogleDomain.Pages(CalendarsOfLeo.Read(new ProviderQuery { PageSize = 10, ParentID = LeoTeam.ItemID })).Single().Single().ItemName);

            var ContactsOfLeo = GoogleDomain.Open<ContactProvider, ContactItem>(Google.SignInAs("leo"));
            var LeoFriends = ContactsOfLeo.WriteFolder(new FolderItem(Google.Email("leo"), new ContactGroup { Name = "System Group: Friends" }));
            Assert.Equal("contactGroups/friends", LeoFriends.ItemID);
            ContactsOfLeo.Write(new ContactItem(Google.Email("leo"), new Person
            {
                Names = ((Person)Friends.Single().Item).Names,
                Memberships = new List<Membership> { new Membership { ContactGroupMembership = new ContactGroupMembership { ContactGroupResourceName = LeoFriends.ItemID } } }
            }));
            Assert.Equal("Lee Park", GoogleDomain.Pages(ContactsOfLeo.Read(new ProviderQuery { PageSize = 10, ParentID = LeoFriends.ItemID })).Single().Single().ItemName);
        }
    }
}
