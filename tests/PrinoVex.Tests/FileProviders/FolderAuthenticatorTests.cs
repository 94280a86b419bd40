using System;
using System.IO;
using PrinoVex.Web.Common;
using Xunit;
using static PrinoVex.Tests.FileProviders.FileSystemProviderTests;

namespace PrinoVex.Tests.FileProviders
{
    // The folder providers' permission check, which validation runs before a job: a source
    // folder must exist, a destination folder must be writable (off Windows: by its owner).
    public class FolderAuthenticatorTests
    {
        private static IAuthenticator New(string Kind) => Kind switch
        {
            "FileSystem" => new PrinoVex.Web.FileSystem.Authenticator(),
            "MBOX" => new PrinoVex.Web.MBOX.Authenticator(),
            _ => new PrinoVex.Web.PST.Authenticator()
        };

        [Theory]
        [InlineData("FileSystem", AuthenticationMode.FileSystemRead, "missing", null)]
        [InlineData("FileSystem", AuthenticationMode.FileSystemRead, "read-only", "Read")]
        [InlineData("FileSystem", AuthenticationMode.FileSystem, "read-only", null)]
        [InlineData("FileSystem", AuthenticationMode.FileSystem, "writable", "Write")]
        [InlineData("MBOX", AuthenticationMode.Modern, "missing", null)]
        [InlineData("MBOX", AuthenticationMode.Modern, "read-only", "Read")]
        [InlineData("MBOX", AuthenticationMode.Basic, "read-only", null)]
        [InlineData("MBOX", AuthenticationMode.Basic, "writable", "Write")]
        [InlineData("PST", AuthenticationMode.PST, "missing", null)]
        [InlineData("PST", AuthenticationMode.PST, "read-only", "Read")]
        [InlineData("PST", AuthenticationMode.FileSystem, "read-only", null)]
        [InlineData("PST", AuthenticationMode.FileSystem, "writable", "Write")]
        public void GrantsWhatTheFolderAllows(string Kind, AuthenticationMode Mode, string Folder, string Granted)
        {
            string Root = Directory.CreateTempSubdirectory("prinovex-auth").FullName;
            string FolderPath = Path.Combine(Root, "data");
            try
            {
                if (Folder != "missing")
                    Directory.CreateDirectory(FolderPath);
                if (Folder == "read-only" && !OperatingSystem.IsWindows())
                    File.SetUnixFileMode(FolderPath, UnixFileMode.UserRead | UnixFileMode.UserExecute);
                var Authenticator = SignIn(New(Kind), FolderPath, Mode);
                Authenticator.Authenticate();

                if (Granted == null)
                {
                    Assert.Throws<AuthenticatorException>(() => Authenticator.FetchPermissions(PermissionMode.Write));
                    return;
                }
                var Permissions = Authenticator.FetchPermissions(PermissionMode.Write);
                Assert.Equal((Granted == "Read", Granted == "Write"), (Permissions.Email.Read.Value, Permissions.Email.Write.Value));
                Assert.Equal((Granted == "Read", Granted == "Write"), (Permissions.Document.Read.Value, Permissions.Document.Write.Value));
            }
            finally
            {
                if (Directory.Exists(FolderPath) && !OperatingSystem.IsWindows())
                    File.SetUnixFileMode(FolderPath, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
                Directory.Delete(Root, true);
            }
        }
    }
}
