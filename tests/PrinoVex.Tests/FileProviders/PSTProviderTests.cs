using System;
using System.IO;
using PrinoVex.Web.Common;
using Xunit;
using static PrinoVex.Tests.FileProviders.FileSystemProviderTests;
using PST = PrinoVex.Web.PST;

namespace PrinoVex.Tests.FileProviders
{
    // The data-file providers start with the mail library's licence check; no licence can be had,
    // so each refuses there, before it reads or writes anything.
    public class PSTProviderTests : IDisposable
    {
        private const string User = "ann@example.org";
        private readonly string Root = Directory.CreateTempSubdirectory("prinovex-pst").FullName;

        public void Dispose() => Directory.Delete(Root, true);

        [Fact]
        public void RefusesAtItsLicenceCheck()
        {
            Directory.CreateDirectory(Path.Combine(Root, User));
            File.WriteAllBytes(Path.Combine(Root, User, "archive.pst"), new byte[16]);
            var Authenticator = SignIn(new PST.Authenticator(), Root, AuthenticationMode.PST);
            Assert.True(Authenticator.Authenticate());

            var Refused = Assert.Throws<ProviderException>(() => Open<PST.EmailProvider, EmailItem>(Authenticator));
            Assert.Equal("Error in Licensing", Refused.Message);
            Assert.IsType<InvalidOperationException>(Refused.Error.ErrorException);
            Assert.Single(Directory.GetFileSystemEntries(Path.Combine(Root, User)));
        }
    }
}
