// Stand-in for Chilkat.Email (Chilkat is not served here). Written from its callers in the
// message helper and the mail providers and converters: the members they call, with the MIME work
// handed on to MimeKit. Header fields are kept on the parsed message; building calls (bodies,
// attachments, related items) rebuild the body from its parts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using MimeKit.Utils;

namespace Chilkat
{
    public class Email : IDisposable
    {
        private MimeMessage m_Message;
        private string m_Charset;

        static Email()
        {
            // Legacy charsets (iso-8859-x, windows-125x) that mails and their callers name.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public Email()
        {
            m_Message = new MimeMessage();
        }

        internal Email(MimeMessage message)
        {
            m_Message = message;
        }

        #region Loading and saving

        public bool SetFromMimeBytes(byte[] mimeBytes)
        {
            try
            {
                using (var stream = new MemoryStream(mimeBytes))
                    m_Message = MimeMessage.Load(stream);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool SetFromMimeText(string mimeText)
        {
            return mimeText != null && SetFromMimeBytes(Encoding.UTF8.GetBytes(mimeText));
        }

        public bool LoadEml(string path)
        {
            try
            {
                return SetFromMimeBytes(File.ReadAllBytes(path));
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool SaveEml(string path)
        {
            try
            {
                File.WriteAllBytes(path, GetMimeBinary());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public byte[] GetMimeBinary()
        {
            using (var stream = new MemoryStream())
            {
                var options = FormatOptions.Default.Clone();
                options.NewLineFormat = NewLineFormat.Dos;
                m_Message.WriteTo(options, stream);
                return stream.ToArray();
            }
        }

        public string GetMime()
        {
            return Encoding.UTF8.GetString(GetMimeBinary());
        }

        /// <summary>Size of the whole MIME text in bytes.</summary>
        public int Size
        {
            get { return GetMimeBinary().Length; }
        }

        /// <summary>The top header block of the MIME text, as it is written.</summary>
        public string Header
        {
            get
            {
                string mime = GetMime();
                int end = mime.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                return end < 0 ? mime : mime.Substring(0, end);
            }
        }

        public void Dispose()
        {
            m_Message.Dispose();
        }

        #endregion

        #region Header fields

        /// <summary>Value of the first header field of that name, or null when there is none.</summary>
        public string GetHeaderField(string fieldName)
        {
            var header = FindHeader(fieldName);
            return header?.Value;
        }

        /// <summary>Sets a header field, replacing any field of the same name.</summary>
        public void AddHeaderField(string fieldName, string fieldValue)
        {
            m_Message.Headers.Replace(fieldName, fieldValue ?? string.Empty);
        }

        private Header FindHeader(string fieldName)
        {
            // The content headers belong to the body entity in MimeKit; the mail's header block
            // holds both.
            return m_Message.Headers.FirstOrDefault(h => h.Field.Equals(fieldName, StringComparison.OrdinalIgnoreCase))
                ?? m_Message.Body?.Headers.FirstOrDefault(h => h.Field.Equals(fieldName, StringComparison.OrdinalIgnoreCase));
        }

        public string Subject
        {
            get { return m_Message.Subject ?? string.Empty; }
            set { m_Message.Subject = value ?? string.Empty; }
        }

        public string Mailer
        {
            get { return GetHeaderField("X-Mailer") ?? string.Empty; }
        }

        public string ReplyTo
        {
            get { return m_Message.ReplyTo.Mailboxes.FirstOrDefault()?.Address ?? string.Empty; }
        }

        /// <summary>The From field as "Name &lt;address&gt;".</summary>
        public string From
        {
            get { return m_Message.From.Count == 0 ? string.Empty : m_Message.From.ToString(); }
            set
            {
                m_Message.From.Clear();
                if (!string.IsNullOrEmpty(value) && InternetAddressList.TryParse(value, out var list))
                    m_Message.From.AddRange(list);
            }
        }

        public string FromName
        {
            get { return FromMailbox(false)?.Name ?? string.Empty; }
            set { FromMailbox(true).Name = value; }
        }

        public string FromAddress
        {
            get { return FromMailbox(false)?.Address ?? string.Empty; }
            set { FromMailbox(true).Address = value ?? string.Empty; }
        }

        private MailboxAddress FromMailbox(bool create)
        {
            var mailbox = m_Message.From.Mailboxes.FirstOrDefault();
            if (mailbox == null && create)
            {
                mailbox = new MailboxAddress(string.Empty, string.Empty);
                m_Message.From.Add(mailbox);
            }
            return mailbox;
        }

        /// <summary>The Date field in UTC; a value of unspecified kind is taken as UTC.</summary>
        public DateTime EmailDate
        {
            get { return HasDate ? m_Message.Date.UtcDateTime : DateTime.MinValue; }
            set { m_Message.Date = new DateTimeOffset(value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc)); }
        }

        /// <summary>The Date field in local time; a value of unspecified kind is taken as local.</summary>
        public DateTime LocalDate
        {
            get { return HasDate ? m_Message.Date.LocalDateTime : DateTime.MinValue; }
            set { m_Message.Date = new DateTimeOffset(value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : DateTime.SpecifyKind(value, DateTimeKind.Local)); }
        }

        public string EmailDateStr
        {
            get { return GetHeaderField("Date") ?? string.Empty; }
        }

        private bool HasDate
        {
            get { return m_Message.Headers.Contains(HeaderId.Date) && m_Message.Date != DateTimeOffset.MinValue; }
        }

        #endregion

        #region Recipients

        public bool AddTo(string friendlyName, string emailAddress)
        {
            return AddRecipient(m_Message.To, friendlyName, emailAddress);
        }

        public bool AddCC(string friendlyName, string emailAddress)
        {
            return AddRecipient(m_Message.Cc, friendlyName, emailAddress);
        }

        public bool AddBcc(string friendlyName, string emailAddress)
        {
            return AddRecipient(m_Message.Bcc, friendlyName, emailAddress);
        }

        /// <summary>Adds the addresses of a comma-separated list.</summary>
        public bool AddMultipleTo(string commaSeparatedAddresses)
        {
            return AddRecipients(m_Message.To, commaSeparatedAddresses);
        }

        public bool AddMultipleCC(string commaSeparatedAddresses)
        {
            return AddRecipients(m_Message.Cc, commaSeparatedAddresses);
        }

        public bool AddMultipleBcc(string commaSeparatedAddresses)
        {
            return AddRecipients(m_Message.Bcc, commaSeparatedAddresses);
        }

        public int NumTo { get { return m_Message.To.Mailboxes.Count(); } }
        public int NumCC { get { return m_Message.Cc.Mailboxes.Count(); } }
        public int NumBcc { get { return m_Message.Bcc.Mailboxes.Count(); } }

        public string GetToAddr(int index) { return m_Message.To.Mailboxes.ElementAtOrDefault(index)?.Address; }
        public string GetCcAddr(int index) { return m_Message.Cc.Mailboxes.ElementAtOrDefault(index)?.Address; }
        public string GetBccAddr(int index) { return m_Message.Bcc.Mailboxes.ElementAtOrDefault(index)?.Address; }

        private static bool AddRecipient(InternetAddressList list, string friendlyName, string emailAddress)
        {
            if (string.IsNullOrEmpty(emailAddress))
                return false;
            list.Add(new MailboxAddress(friendlyName ?? string.Empty, emailAddress));
            return true;
        }

        /// <summary>Adds a list of addresses; a list that does not parse whole is taken piece by piece, split on ',' or ';'.</summary>
        private static bool AddRecipients(InternetAddressList list, string addresses)
        {
            if (string.IsNullOrWhiteSpace(addresses))
                return false;
            if (InternetAddressList.TryParse(addresses, out var parsed))
            {
                list.AddRange(parsed);
                return true;
            }
            int count = list.Count;
            foreach (var piece in addresses.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (MailboxAddress.TryParse(piece.Trim(), out var mailbox))
                    list.Add(mailbox);
            }
            return list.Count > count;
        }

        #endregion

        #region Bodies

        /// <summary>The HTML body when there is one, else the plain-text body; empty when neither.</summary>
        public string Body
        {
            get
            {
                var parts = BodyParts.From(m_Message);
                return parts.Html ?? parts.Text ?? string.Empty;
            }
            set
            {
                var parts = BodyParts.From(m_Message);
                if (parts.Html != null)
                    parts.Html = value ?? string.Empty;
                else
                    parts.Text = value ?? string.Empty;
                Rebuild(parts);
            }
        }

        public bool HasHtmlBody()
        {
            return BodyParts.From(m_Message).Html != null;
        }

        public string GetHtmlBody()
        {
            return BodyParts.From(m_Message).Html;
        }

        public string GetPlainTextBody()
        {
            return BodyParts.From(m_Message).Text;
        }

        /// <summary>Makes the mail a single HTML body, dropping a plain-text alternative.</summary>
        public void SetHtmlBody(string html)
        {
            var parts = BodyParts.From(m_Message);
            parts.Html = html ?? string.Empty;
            parts.Text = null;
            Rebuild(parts);
        }

        /// <summary>Makes the mail a single body of the given text type ("" means text/plain).</summary>
        public void SetTextBody(string bodyText, string contentType)
        {
            if (string.Equals(contentType, "text/html", StringComparison.OrdinalIgnoreCase))
            {
                SetHtmlBody(bodyText);
                return;
            }
            var parts = BodyParts.From(m_Message);
            parts.Text = bodyText ?? string.Empty;
            parts.Html = null;
            Rebuild(parts);
        }

        /// <summary>Adds (or replaces) the HTML alternative beside the plain-text body.</summary>
        public bool AddHtmlAlternativeBody(string html)
        {
            var parts = BodyParts.From(m_Message);
            parts.Html = html ?? string.Empty;
            Rebuild(parts);
            return true;
        }

        /// <summary>Charset of the text bodies; setting it re-encodes them.</summary>
        public string Charset
        {
            set
            {
                m_Charset = value;
                var parts = BodyParts.From(m_Message);
                if (parts.Text != null || parts.Html != null)
                    Rebuild(parts);
            }
        }

        #endregion

        #region Attachments, related items and attached messages

        public bool AddDataAttachment(string fileName, byte[] content)
        {
            var parts = BodyParts.From(m_Message);
            parts.Attachments.Add(NewPart(fileName, content, ContentDisposition.Attachment));
            Rebuild(parts);
            return true;
        }

        /// <summary>Adds an inline part beside the HTML body and returns its Content-ID.</summary>
        public string AddRelatedData(string fileName, byte[] content)
        {
            var part = NewPart(fileName, content, ContentDisposition.Inline);
            part.ContentId = MimeUtils.GenerateMessageId();
            var parts = BodyParts.From(m_Message);
            parts.Related.Add(part);
            Rebuild(parts);
            return part.ContentId;
        }

        public int NumAttachments { get { return BodyParts.From(m_Message).Attachments.OfType<MimePart>().Count(); } }
        public int NumRelatedItems { get { return BodyParts.From(m_Message).Related.Count; } }
        public int NumAttachedMessages { get { return BodyParts.From(m_Message).Attachments.OfType<MessagePart>().Count(); } }

        public string GetAttachmentFilename(int index) { return Attachment(index)?.FileName; }
        public string GetAttachmentContentID(int index) { return Attachment(index)?.ContentId; }
        public byte[] GetAttachmentData(int index) { return Decode(Attachment(index)); }
        public int GetAttachmentSize(int index) { return Decode(Attachment(index))?.Length ?? 0; }

        public string GetRelatedFilename(int index) { return Related(index)?.FileName; }
        public string GetRelatedContentID(int index) { return Related(index)?.ContentId; }
        public byte[] GetRelatedData(int index) { return Decode(Related(index)); }

        public Email GetAttachedMessage(int index)
        {
            var message = AttachedMessage(index)?.Message;
            if (message == null)
                return null;
            var copy = new Email();
            using (var stream = new MemoryStream())
            {
                message.WriteTo(stream);
                copy.SetFromMimeBytes(stream.ToArray());
            }
            return copy;
        }

        public string GetAttachedMessageFilename(int index)
        {
            var part = AttachedMessage(index);
            return part?.ContentDisposition?.FileName ?? part?.ContentType.Name;
        }

        private MimePart Attachment(int index)
        {
            return BodyParts.From(m_Message).Attachments.OfType<MimePart>().ElementAtOrDefault(index);
        }

        private MimePart Related(int index)
        {
            return BodyParts.From(m_Message).Related.ElementAtOrDefault(index);
        }

        private MessagePart AttachedMessage(int index)
        {
            return BodyParts.From(m_Message).Attachments.OfType<MessagePart>().ElementAtOrDefault(index);
        }

        private static MimePart NewPart(string fileName, byte[] content, string disposition)
        {
            return new MimePart(MimeTypes.GetMimeType(fileName ?? string.Empty))
            {
                Content = new MimeContent(new MemoryStream(content ?? new byte[0])),
                ContentDisposition = new ContentDisposition(disposition),
                ContentTransferEncoding = ContentEncoding.Base64,
                FileName = fileName
            };
        }

        private static byte[] Decode(MimePart part)
        {
            if (part?.Content == null)
                return null;
            using (var stream = new MemoryStream())
            {
                part.Content.DecodeTo(stream);
                return stream.ToArray();
            }
        }

        #endregion

        #region Body structure

        private void Rebuild(BodyParts parts)
        {
            Encoding encoding = Encoding.UTF8;
            try
            {
                if (m_Charset != null)
                    encoding = Encoding.GetEncoding(m_Charset);
            }
            catch (Exception e) when (e is ArgumentException || e is NotSupportedException)
            {
                // A charset that .NET does not know leaves the bodies in UTF-8.
            }
            TextPart text = null, html = null;
            if (parts.Text != null)
            {
                text = new TextPart("plain");
                text.SetText(encoding, parts.Text);
            }
            if (parts.Html != null)
            {
                html = new TextPart("html");
                html.SetText(encoding, parts.Html);
            }

            MimeEntity htmlBlock = html;
            if (parts.Related.Count > 0)
            {
                var related = new MultipartRelated();
                if (html != null)
                    related.Add(html);
                foreach (var part in parts.Related)
                    related.Add(part);
                htmlBlock = related;
            }

            MimeEntity main;
            if (text != null && htmlBlock != null)
                main = new MultipartAlternative { text, htmlBlock };
            else
                main = (MimeEntity)text ?? htmlBlock;

            if (parts.Attachments.Count > 0)
            {
                var mixed = new Multipart("mixed");
                if (main != null)
                    mixed.Add(main);
                foreach (var attachment in parts.Attachments)
                    mixed.Add(attachment);
                main = mixed;
            }
            m_Message.Body = main ?? new TextPart("plain") { Text = string.Empty };
        }

        /// <summary>
        /// The parts of a mail's body: the plain-text and HTML bodies, the related items that go
        /// with the HTML (inline parts of a multipart/related other than its root) and the
        /// attachments, with attached messages (message/rfc822 parts) among them.
        /// </summary>
        private class BodyParts
        {
            public string Text;
            public string Html;
            public readonly List<MimePart> Related = new List<MimePart>();
            public readonly List<MimeEntity> Attachments = new List<MimeEntity>();

            public static BodyParts From(MimeMessage message)
            {
                var parts = new BodyParts();
                TextPart text = null, html = null;
                Walk(message.Body, false, parts, ref text, ref html);
                parts.Text = text?.Text;
                parts.Html = html?.Text;
                return parts;
            }

            private static void Walk(MimeEntity entity, bool related, BodyParts parts, ref TextPart text, ref TextPart html)
            {
                switch (entity)
                {
                    case MultipartRelated multipartRelated:
                        // The root is the body the items go with; related items added before any
                        // HTML body stand alone in the multipart/related.
                        var root = multipartRelated.Root is TextPart || multipartRelated.Root is Multipart ? multipartRelated.Root : null;
                        foreach (var child in multipartRelated)
                        {
                            if (child == root || child is Multipart)
                                Walk(child, false, parts, ref text, ref html);
                            else
                                Walk(child, true, parts, ref text, ref html);
                        }
                        break;
                    case Multipart multipart:
                        foreach (var child in multipart)
                            Walk(child, related, parts, ref text, ref html);
                        break;
                    case MessagePart messagePart:
                        parts.Attachments.Add(messagePart);
                        break;
                    case MimePart part:
                        if (related && !part.IsAttachment)
                            parts.Related.Add(part);
                        else if (!part.IsAttachment && part is TextPart textPart && textPart.IsPlain && text == null)
                            text = textPart;
                        else if (!part.IsAttachment && part is TextPart htmlPart && htmlPart.IsHtml && html == null)
                            html = htmlPart;
                        else if (part.IsAttachment || part.FileName != null || !(part is TextPart))
                            parts.Attachments.Add(part);
                        break;
                }
            }
        }

        #endregion
    }
}
