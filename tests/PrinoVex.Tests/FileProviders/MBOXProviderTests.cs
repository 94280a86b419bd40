using System;
using System.IO;
using System.Linq;
using PrinoVex.Web.Common;
using Xunit;
using static PrinoVex.Tests.FileProviders.FileSystemProviderTests;
using MBOX = PrinoVex.Web.MBOX;

namespace PrinoVex.Tests.FileProviders
{
    // An MBOX source: [root]/[user]/[folder]/[file].mbox, scanned into the user's database when
    // the provider starts, then read message by message from the byte ranges found.
    public class MBOXProviderTests : IDisposable
    {
        private const string User = "ann@example.org";
        private readonly string Root = Directory.CreateTempSubdirectory("prinovex-mbox").FullName;

        public void Dispose() => Directory.Delete(Root, true);

        private static string Message(int i) =>
            $"From bob@example.org Tue Jan  2 10:0{i}:00 2024\nFrom: bob@example.org\nTo: {User}\nSubject: note {i}\n" +
            $"Date: Tue, 2 Jan 2024 10:0{i}:00 +0000\nMessage-ID: <{i}@example.org>\nMIME-Version: 1.0\n\nbody {i}\nFrom here on, a quoted line.\n\n";

        [Fact]
        public void ScansAnMboxFileIntoItsMessages()
        {
            Directory.CreateDirectory(Path.Combine(Root, User, "Mail"));
            File.WriteAllText(Path.Combine(Root, User, "Mail", "Inbox.mbox"), string.Concat(Enumerable.Range(1, 3).Select(Message)));
            var Authenticator = SignIn(new MBOX.Authenticator(), Root, AuthenticationMode.ForFolders);
            var Provider = Open<MBOX.EmailProvider, EmailItem>(Authenticator);

            var Folders = ReadAll(Provider.ReadFolder(new ProviderQuery { PageSize = 10 }));
            Assert.Equal("Mail", Folders.Single().ItemID);
            var Items = ReadAll(Provider.Read(new ProviderQuery { ParentID = "Mail", PageSize = 2 }));
            var Messages = Items.Select(x => Provider.Read(new ProviderSelect(x.ItemID) { ParentID = x.ParentItemID })).ToList();
            Assert.Equal(new[] { "note 1", "note 2", "note 3" }, Messages.Select(x => x.ItemName));
            Assert.All(Messages, x => Assert.Equal("Mail", x.ParentItemID));
            Assert.Contains("body 2\nFrom here on, a quoted line.", Messages[1].Raw.Replace("\r\n", "\n"));
            Assert.Equal(new DateTime(2024, 1, 2, 10, 3, 0, DateTimeKind.Utc), Messages[2].ItemDateTime.ToUniversalTime());
        }

        // An archive left in the user folder itself, beside the folders, does not stop the scan.
        [Fact]
        public void ScansTheFoldersBesideAnArchiveInTheUserFolder()
        {
            Directory.CreateDirectory(Path.Combine(Root, User, "Mail"));
            File.WriteAllText(Path.Combine(Root, User, "Mail", "Inbox.mbox"), Message(1) + Message(2));
            File.WriteAllText(Path.Combine(Root, User, "Loose.mbox"), Message(3));
            var Provider = Open<MBOX.EmailProvider, EmailItem>(SignIn(new MBOX.Authenticator(), Root, AuthenticationMode.ForFolders));

            Assert.Equal(2, ReadAll(Provider.Read(new ProviderQuery { ParentID = "Mail", PageSize = 10 })).Count);
        }

        // A page size of 0 reads unpaged: every message comes on the one page, with none after it.
        [Fact]
        public void ReadsEveryMessageOnOnePageWhenUnpaged()
        {
            Directory.CreateDirectory(Path.Combine(Root, User, "Mail"));
            File.WriteAllText(Path.Combine(Root, User, "Mail", "Inbox.mbox"), Message(1) + Message(2));
            var Provider = Open<MBOX.EmailProvider, EmailItem>(SignIn(new MBOX.Authenticator(), Root, AuthenticationMode.ForFolders));

            var Iterator = Provider.Read(new ProviderQuery { ParentID = "Mail", PageSize = 0 });
            Assert.Equal(2, Iterator.GetPageData().Count);
            Assert.False(Iterator.HasNextPage());
        }
    
        // Mail clients append to an archive; when it has changed since its scan, the next start
        // scans it again and adds the messages that came, none twice.
        [Fact]
        public void RescansAnArchiveThatGrewForItsNewMessagesOnly()
        {
            string Archive = Path.Combine(Root, User, "Mail", "Inbox.mbox");
            Directory.CreateDirectory(Path.GetDirectoryName(Archive));
            File.WriteAllText(Archive, Message(1) + Message(2));
            var Authenticator = SignIn(new MBOX.Authenticator(), Root, AuthenticationMode.ForFolders);
            Assert.Equal(2, ReadAll(Open<MBOX.EmailProvider, EmailItem>(Authenticator).Read(new ProviderQuery { ParentID = "Mail", PageSize = 10 })).Count);

            File.AppendAllText(Archive, Message(3));
            File.SetLastWriteTime(Archive, DateTime.Now.AddMinutes(1));
            var Provider = Open<MBOX.EmailProvider, EmailItem>(Authenticator);
            var Items = ReadAll(Provider.Read(new ProviderQuery { ParentID = "Mail", PageSize = 10 }));
            Assert.Equal(new[] { "note 1", "note 2", "note 3" }, Items.Select(x => Provider.Read(new ProviderSelect(x.ItemID)).ItemName).OrderBy(x => x));
        }
    }
}
