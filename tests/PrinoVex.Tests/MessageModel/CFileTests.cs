using System.IO;
using System.Linq;
using System.Text;
using TORTEZA.MemoryMappedFiles;
using Xunit;

namespace PrinoVex.Tests.MessageModel
{
    // The MBOX scanner walks an archive in windows through CFile and stores each message as a
    // start_end byte range, so a read must give exactly the bytes at the offset asked.
    public class CFileTests
    {
        private const string Mbox =
            "From ann@example.com Mon Jan  1 00:00:00 2024\nMessage-ID: <1@x>\n\nfirst\n\n" +
            "From bob@example.com Tue Jan  2 00:00:00 2024\nMessage-ID: <2@x>\n\nsecond\n";

        [Theory]
        [InlineData(0, 5, "From ")]
        [InlineData(72, 9, "From bob@")]
        [InlineData(137, 1048576, "second\n")]
        [InlineData(144, 10, "")]
        [InlineData(5000, 10, "")]
        public void ReadsTheBytesAtTheOffsetClippedAtTheEnd(int offset, int length, string expected)
        {
            var folder = Directory.CreateTempSubdirectory("prinovex-mbox").FullName;
            try
            {
                var path = Path.Combine(folder, "Inbox.mbox");
                File.WriteAllText(path, Mbox);
                Assert.Equal(72, Mbox.IndexOf("From bob"));

                using (var file = new CFile(path))
                {
                    Assert.True(file.OpenFile());
                    bool read = file.ReadData(out byte[] data, (ulong)offset, length);
                    Assert.Equal(expected.Length > 0, read);
                    Assert.Equal(expected, Encoding.ASCII.GetString(data));

                    // The scanner's look-ahead passes the length as uint.
                    file.ReadData(out byte[] same, (ulong)offset, (uint)length);
                    Assert.True(data.SequenceEqual(same));
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void MissingArchiveDoesNotOpen()
        {
            using (var file = new CFile(Path.Combine(Path.GetTempPath(), "prinovex-no-such.mbox")))
            {
                Assert.False(file.OpenFile());
                Assert.False(file.ReadData(out byte[] data, 0, 10));
                Assert.Empty(data);
            }
        }
    }
}
