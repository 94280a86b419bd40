using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using TORTEZA.MailExaminerCommon;
using TORTEZA.MessagingHelper;
using TORTEZA.SysMessagingItems;
using Xunit;

namespace PrinoVex.Tests.MessageModel
{
    // Hashes of items as the index jobs take them (MailContainerPreprocessor and the
    // Elasticsearch providers call MailManipulator with the case's property list).
    public class MessageHashTests
    {
        private static Mail NewMail(string subject = "Budget", string to = "bob@example.com") => new Mail
        {
            Subject = subject,
            To = to,
            SenderEmailAddress = "ann@example.com",
            SentOn = new DateTime(2021, 3, 4, 5, 6, 7),
            Body = "See attached."
        };

        [Fact]
        public void HashIsOverTheNamedPropertiesInOrder()
        {
            var mail = NewMail();
            var expected = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("Budget\u001Fbob@example.com"))).ToLowerInvariant();

            Assert.Equal(expected, new MailManipulator().GetMD5ValueOfGivenObject(mail, new List<string> { "Subject", "To" }));
        }

        [Theory]
        [InlineData("Subject", "Other subject", null, false)]
        [InlineData("To", null, "carl@example.com", false)]
        [InlineData("Body", null, null, true)]
        public void OnlyListedPropertiesChangeTheHash(string property, string subject, string to, bool same)
        {
            var names = new List<string> { "Subject", "To", "SentOn" };
            var first = NewMail();
            var second = NewMail(subject ?? "Budget", to ?? "bob@example.com");
            if (property == "Body")
                second.Body = "Something else";

            var manipulator = new MailManipulator();
            Assert.Equal(same, manipulator.GetSHA1ValueOfGivenObject(first, names) == manipulator.GetSHA1ValueOfGivenObject(second, names));
        }

        // The cases are seeded with empty property lists: the mail's own fields must still count.
        [Fact]
        public void EmptyPropertyListHashesTheMailDefaults()
        {
            var manipulator = new MailManipulator();
            var empty = new List<string>();

            Assert.NotEqual(manipulator.GetSHA1ValueOfGivenObject(NewMail("A"), empty), manipulator.GetSHA1ValueOfGivenObject(NewMail("B"), empty));
            Assert.Equal(manipulator.GetSHA1ValueOfGivenObject(NewMail("A"), empty), manipulator.GetSHA1ValueOfGivenObject(NewMail("A"), empty));
        }

        // The same mail scanned on machines with other cultures must keep its hash.
        [Fact]
        public void HashDoesNotDependOnTheCulture()
        {
            var names = new List<string> { "SentOn", "Importance" };
            var before = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("en-US");
                var us = new MailManipulator().GetSHA1ValueOfGivenObject(NewMail(), names);
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(us, new MailManipulator().GetSHA1ValueOfGivenObject(NewMail(), names));
            }
            finally
            {
                CultureInfo.CurrentCulture = before;
            }
        }

        [Fact]
        public void FileHashesAreOverTheFileBytes()
        {
            var folder = Directory.CreateTempSubdirectory("prinovex-hash").FullName;
            try
            {
                var path = Path.Combine(folder, "mail.eml");
                File.WriteAllText(path, "abc");

                var hashes = new MailManipulator().GetAllHashOfGivenFile(path);

                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", hashes[enum_hash.enum_md5]);
                Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", hashes[enum_hash.enum_sha1]);
                Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", hashes[enum_hash.enum_sha256]);
                // A file that is gone gives no hashes, so the preprocessor keeps the item's own.
                Assert.Empty(new MailManipulator().GetAllHashOfGivenFile(Path.Combine(folder, "missing.eml")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
