using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;
using Itenso.Rtf.Converter.Image;
using TORTEZA.MessagingHelper;
using TORTEZA.SysMessagingItems;
using Xunit;

namespace PrinoVex.Tests.MessageModel
{
    public class MailManipulatorTests
    {
        private const string Header =
            "Received: from mx1.example.com\r\n\tby mx2.example.com; Mon, 1 Jan 2024 00:00:00 +0000\r\n" +
            "Received: from client.example.com\r\n" +
            "Message-Id: <abc@example.com>\r\n" +
            "Content-Type: text/plain; charset=utf-8\r\n" +
            "X-Mailer: Test\r\n" +
            "\r\n" +
            "Body-Line: not a header\r\n";

        // The transport header is copied into each written message from these properties.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void HeaderPropertiesKeepEveryValueUnfolded(bool addContentType)
        {
            new MailManipulator().getInternetHeaderProps(Header, out Dictionary<string, ArrayList> headers, addContentType);

            Assert.Equal(new object[] { "from mx1.example.com\tby mx2.example.com; Mon, 1 Jan 2024 00:00:00 +0000", "from client.example.com" }, headers["Received"].ToArray());
            // The writers look for "Message-ID" whatever the case in the header.
            Assert.Equal("<abc@example.com>", headers["Message-ID"][0]);
            Assert.Equal(addContentType, headers.ContainsKey("Content-Type"));
            Assert.False(headers.ContainsKey("Body-Line"));
            Assert.Equal(addContentType ? 4 : 3, headers.Count);
        }

        // An RTF-only body (Outlook) is turned into HTML before it is written, as the writers chain it.
        [Fact]
        public void RtfBodyBecomesHtmlWithItsText()
        {
            var manipulator = new MailManipulator();
            var settings = new ProgramSettings();
            var adapter = new RtfVisualImageAdapter(settings.ImageFileNamePattern, settings.ImageFormat);
            const string rtf = @"{\rtf1\ansi\ansicpg1252\deff0{\fonttbl{\f0 Arial;}}\f0 Meet at the caf\'e9\par at \b noon\b0.\par}";

            string html = manipulator.ConvertHtml(manipulator.InterpretRtf(manipulator.ParseRtf(rtf), adapter), adapter);

            Assert.Contains("Meet at the café", html);
            Assert.Contains("<strong>noon</strong>", html);
            Assert.Equal(2, html.Split("<p").Length - 1);
            // Text that is not RTF fails, so the writers fall back to the plain body.
            Assert.ThrowsAny<Exception>(() => manipulator.ParseRtf("plain text"));
        }

        // An attachment whose Extension is not set (only its file name has one) is still written.
        [Fact]
        public void AnAttachmentWithoutItsExtensionIsWritten()
        {
            Mail NewMail() => new Mail { Subject = "s", SenderEmailAddress = "ann@example.org", To = "bob@example.org", Body = "b", Attachments = new ArrayList { new Attachment { FileName = "notes.txt", AsArray = System.Text.Encoding.ASCII.GetBytes("hello") } } };
            string Eml = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".eml");
            var Mail = NewMail();
            Assert.True(new MailManipulator().convertEmailItemToEml(ref Mail, Eml, System.IO.Path.GetTempPath()));
            string Written = System.IO.File.ReadAllText(Eml);
            System.IO.File.Delete(Eml);

            Assert.Contains("notes.txt", Written);
            Assert.Contains("notes.txt", new MailManipulator().GenerateMIME(NewMail(), null, System.IO.Path.GetTempPath()));
        }

        // Lotus Notes names the pattern "RecurrencePattern_Weekly"; the sentence is chosen by the
        // pattern's name, so that name must read as the weekly pattern.
        [Fact]
        public void RecurrenceSentenceForTheLotusNotesPatternName()
        {
            RecType pattern = RecType.RecurrencePattern_Weekly;
            var appointment = new AppointmentItem
            {
                Start = new DateTime(2024, 1, 1, 9, 0, 0),
                End = new DateTime(2024, 1, 1, 10, 0, 0),
                RecurrenceObject = new Recurrence
                {
                    RecurrencePattern = pattern,
                    RecurrenceStartDate = new DateTime(2024, 1, 1),
                    WeeklyRecurrence = new Weekly { Interval = 2, NoEndDate = true, WeekDays = "1;3;5" }
                }
            };

            new MailManipulator().SetRecurrenceString(ref appointment);

            Assert.StartsWith("Occurs every 2 weeks on Monday,Wednesday and Friday effective ", appointment.RecurrenceString);
        }
    }
}
