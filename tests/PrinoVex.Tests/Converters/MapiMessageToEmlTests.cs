using System;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Email;
using Aspose.Email.Mapi;
using MimeKit;
using Newtonsoft.Json;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.ExecutionHandler;
using PrinoVex.Web.ExecutionHandler.Converter;
using Xunit;
using EmailMessage = Microsoft.Exchange.WebServices.Data.EmailMessage;
using ExchangeService = Microsoft.Exchange.WebServices.Data.ExchangeService;
using IndexMailItem = PrinoVex.Forensic.IndexerItems.MailItem;
using MimeContent = Microsoft.Exchange.WebServices.Data.MimeContent;

namespace PrinoVex.Tests.Converters
{
    /// <summary>
    /// A mail of Microsoft 365 that carries an Outlook message (MSG, a MAPI message) as its
    /// attachment, indexed for Elasticsearch: the converter turns the MAPI message into EML and
    /// indexes it as a nested mail, which keeps what the message said.
    /// </summary>
    public class MapiMessageToEmlTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AttachedMapiMessageIsIndexedAsItsEml(bool WithHtml)
        {
            BodyBuilder Bodies = new BodyBuilder { TextBody = "Figures for March attached." };
            if (WithHtml)
                Bodies.HtmlBody = "<p>Figures for <b>March</b> attached.</p>";
            Bodies.Attachments.Add("figures.csv", Encoding.UTF8.GetBytes("month,total\nMarch,42\n"));
            MimeMessage Inner = new MimeMessage
            {
                Subject = "Quarterly figures",
                Date = new DateTimeOffset(2024, 3, 5, 14, 30, 0, TimeSpan.Zero),
                Body = Bodies.ToMessageBody(),
            };
            Inner.From.Add(new MailboxAddress("Ann Smith", "ann@src.example"));
            Inner.To.Add(new MailboxAddress("Bob Jones", "bob@src.example"));
            Inner.To.Add(new MailboxAddress("", "carol@src.example"));
            Inner.Cc.Add(new MailboxAddress("Dan", "dan@src.example"));
            MapiMessage Mapi = MapiMessage.FromMailMessage(MailMessage.Load(ToStream(Inner)), MapiConversionOptions.UnicodeFormat);
            MemoryStream Msg = new MemoryStream();
            Mapi.Save(Msg, SaveOptions.DefaultMsgUnicode);

            BodyBuilder OuterBodies = new BodyBuilder { TextBody = "See the message attached." };
            OuterBodies.Attachments.Add("figures.msg", Msg.ToArray(), new ContentType("application", "vnd.ms-outlook"));
            MimeMessage Outer = new MimeMessage { Subject = "Fwd: Quarterly figures", Body = OuterBodies.ToMessageBody() };
            Outer.From.Add(new MailboxAddress("", "erin@src.example"));
            Outer.To.Add(new MailboxAddress("", "frank@src.example"));
            EmailMessage Source = new EmailMessage(new ExchangeService()) { MimeContent = new MimeContent("UTF-8", ToStream(Outer).ToArray()) };

            EmailItem Converted = new MicrosoftToElasticSearch().Convert(new EmailItem("erin@src.example", Source) { ItemID = "m1", ParentItemID = "inbox" },
                new ConverterParam("erin@dst.example", WorkLoadType.Email, JsonConvert.DeserializeObject<ModuleSettings>("{}")));

            IndexMailItem Nested = (IndexMailItem)((IndexMailItem)Converted.Item).Attachments.Cast<object>().Single();
            Assert.Equal("Quarterly figures", Nested.Subject);
            Assert.Equal("ann@src.example", Nested.MailFrom);
            Assert.Equal("Ann Smith", Nested.SenderName);
            Assert.Equal(new[] { "bob@src.example", "carol@src.example" }, Split(Nested.To));
            Assert.Equal(new[] { "dan@src.example" }, Split(Nested.CC));
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0, DateTimeKind.Utc), Nested.SentOn.ToUniversalTime());
            if (WithHtml)
                Assert.Contains("<b>March</b>", Nested.HTMLBody);
            else
                Assert.Equal("Figures for March attached.", Nested.Body.Trim());
            Assert.Equal("figures.csv", Nested.NAttachments.Single().FileName);
            Assert.Equal("month,total\nMarch,42\n", Encoding.UTF8.GetString(Nested.NAttachments.Single().AsArray));
        }

        static MemoryStream ToStream(MimeMessage Message)
        {
            MemoryStream Stream = new MemoryStream();
            Message.WriteTo(Stream);
            Stream.Position = 0;
            return Stream;
        }

        static string[] Split(string Addresses) =>
            (Addresses ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()).ToArray();
    }
}
