// Stand-in: written from the calls this project makes, not the library's code.
// Reads and writes MailMessage as MIME (EML) through MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace Aspose.Email
{
    internal static class MimeBridge
    {
        // Headers that the message writes from its own fields or from its MIME structure.
        private static readonly HashSet<string> OwnHeaders = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "From", "To", "Cc", "Bcc", "Subject", "Date", "Message-ID", "MIME-Version", "Content-Type",
            "Content-Transfer-Encoding", "Content-Disposition", "Content-ID", "X-Priority", "Importance"
        };

        public static MailMessage Read(Stream stream)
        {
            MimeMessage mime = MimeMessage.Load(stream);
            var message = new MailMessage
            {
                Subject = mime.Subject,
                MessageId = mime.MessageId,
                Date = mime.Date == DateTimeOffset.MinValue ? DateTime.MinValue : mime.Date.UtcDateTime,
                Body = mime.TextBody,
                HtmlBody = mime.HtmlBody
            };
            MailboxAddress from = mime.From.Mailboxes.FirstOrDefault();
            if (from != null)
                message.From = new MailAddress(from.Address, from.Name);
            AddAddresses(mime.To, message.To);
            AddAddresses(mime.Cc, message.CC);
            AddAddresses(mime.Bcc, message.Bcc);

            if (mime.Priority == MessagePriority.Urgent || mime.Importance == MessageImportance.High || mime.XPriority < XMessagePriority.Normal)
                message.Priority = MailPriority.High;
            else if (mime.Priority == MessagePriority.NonUrgent || mime.Importance == MessageImportance.Low || mime.XPriority > XMessagePriority.Normal)
                message.Priority = MailPriority.Low;

            foreach (Header header in mime.Headers)
                message.Headers.Add(header.Field, header.Value);

            foreach (MimeEntity entity in mime.Attachments)
                message.Attachments.Add(new Attachment(GetFileName(entity), GetContent(entity), entity.ContentType.MimeType));

            var attachments = new HashSet<MimeEntity>(mime.Attachments);
            foreach (MimePart part in mime.BodyParts.OfType<MimePart>())
            {
                if (attachments.Contains(part) || part is TextPart && (part.ContentType.IsMimeType("text", "plain") || part.ContentType.IsMimeType("text", "html")))
                    continue;
                if (part.ContentType.IsMimeType("text", "calendar"))
                    message.AlternateViews.Add(new AlternateView(((TextPart)part).Text, part.ContentType.MimeType));
                else if (!string.IsNullOrEmpty(part.ContentId))
                    message.LinkedResources.Add(new LinkedResource(part.FileName, GetContent(part), part.ContentType.MimeType, part.ContentId));
            }
            return message;
        }

        public static void Write(MailMessage message, Stream stream)
        {
            ToMime(message).WriteTo(stream);
        }

        public static MimeMessage ToMime(MailMessage message)
        {
            var mime = new MimeMessage();
            foreach (string name in message.Headers.AllKeys)
            {
                if (OwnHeaders.Contains(name))
                    continue;
                foreach (string value in message.Headers.GetValues(name) ?? new string[0])
                    mime.Headers.Add(name, value);
            }
            if (message.From != null)
                mime.From.Add(ToMailbox(message.From));
            mime.To.AddRange(message.To.Select(ToMailbox));
            mime.Cc.AddRange(message.CC.Select(ToMailbox));
            mime.Bcc.AddRange(message.Bcc.Select(ToMailbox));
            mime.Subject = message.Subject ?? "";
            if (message.Date != DateTime.MinValue)
                mime.Date = new DateTimeOffset(DateTime.SpecifyKind(message.Date.ToUniversalTime(), DateTimeKind.Utc));
            mime.MessageId = string.IsNullOrEmpty(message.MessageId) ? MimeKit.Utils.MimeUtils.GenerateMessageId() : message.MessageId.Trim('<', '>', ' ');
            if (message.Priority == MailPriority.High)
                mime.Importance = MessageImportance.High;
            else if (message.Priority == MailPriority.Low)
                mime.Importance = MessageImportance.Low;

            var alternatives = new List<MimeEntity>();
            if (message.Body != null || message.HtmlBody == null && message.AlternateViews.Count == 0)
                alternatives.Add(new TextPart("plain") { Text = message.Body ?? "" });
            if (message.HtmlBody != null)
            {
                MimeEntity html = new TextPart("html") { Text = message.HtmlBody };
                if (message.LinkedResources.Count > 0)
                {
                    var related = new MultipartRelated { html };
                    foreach (LinkedResource resource in message.LinkedResources)
                        related.Add(ToPart(resource.ContentType.MediaType, resource.Name, resource.GetBytes(), resource.ContentId, true));
                    html = related;
                }
                alternatives.Add(html);
            }
            foreach (AlternateView view in message.AlternateViews)
            {
                var part = new TextPart(view.ContentType.MediaType.Substring(view.ContentType.MediaType.IndexOf('/') + 1)) { Text = view.GetText() };
                foreach (System.Collections.DictionaryEntry parameter in view.ContentType.Parameters)
                    part.ContentType.Parameters[(string)parameter.Key] = (string)parameter.Value;
                alternatives.Add(part);
            }

            MimeEntity body;
            if (alternatives.Count == 1)
                body = alternatives[0];
            else
            {
                var alternative = new MultipartAlternative();
                foreach (MimeEntity entity in alternatives)
                    alternative.Add(entity);
                body = alternative;
            }

            if (message.Attachments.Count > 0)
            {
                var mixed = new Multipart("mixed") { body };
                foreach (Attachment attachment in message.Attachments)
                    mixed.Add(ToAttachmentPart(attachment));
                body = mixed;
            }
            mime.Body = body;
            return mime;
        }

        private static MimeEntity ToAttachmentPart(Attachment attachment)
        {
            byte[] content = attachment.GetBytes();
            if (attachment.ContentType.MediaType.Equals("message/rfc822", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    var embedded = new MessagePart { Message = MimeMessage.Load(new MemoryStream(content)) };
                    embedded.ContentDisposition = new ContentDisposition(ContentDisposition.Attachment) { FileName = attachment.Name };
                    return embedded;
                }
                catch (FormatException)
                {
                }
            }
            return ToPart(attachment.ContentType.MediaType, attachment.Name, content, attachment.ContentId, false);
        }

        private static MimePart ToPart(string mediaType, string name, byte[] content, string contentId, bool inline)
        {
            var part = new MimePart(ContentType.Parse(string.IsNullOrEmpty(mediaType) ? "application/octet-stream" : mediaType))
            {
                Content = new MimeContent(new MemoryStream(content)),
                ContentDisposition = new ContentDisposition(inline ? ContentDisposition.Inline : ContentDisposition.Attachment),
                ContentTransferEncoding = ContentEncoding.Base64
            };
            if (!string.IsNullOrEmpty(name))
                part.FileName = name;
            if (!string.IsNullOrEmpty(contentId))
                part.ContentId = contentId.Trim('<', '>');
            return part;
        }

        private static MailboxAddress ToMailbox(MailAddress address)
        {
            return new MailboxAddress(address.DisplayName ?? "", address.Address ?? "");
        }

        private static void AddAddresses(InternetAddressList list, List<MailAddress> target)
        {
            foreach (MailboxAddress mailbox in list.Mailboxes)
                target.Add(new MailAddress(mailbox.Address, mailbox.Name));
        }

        private static string GetFileName(MimeEntity entity)
        {
            if (entity is MimePart part && !string.IsNullOrEmpty(part.FileName))
                return part.FileName;
            if (entity is MessagePart messagePart)
            {
                string name = entity.ContentDisposition?.FileName ?? entity.ContentType.Name;
                if (!string.IsNullOrEmpty(name))
                    return name;
                string subject = messagePart.Message?.Subject;
                return (string.IsNullOrEmpty(subject) ? "message" : subject) + ".eml";
            }
            return entity.ContentDisposition?.FileName ?? entity.ContentType.Name ?? "attachment";
        }

        private static byte[] GetContent(MimeEntity entity)
        {
            var buffer = new MemoryStream();
            if (entity is MessagePart messagePart)
                messagePart.Message?.WriteTo(buffer);
            else if (entity is MimePart part && part.Content != null)
                part.Content.DecodeTo(buffer);
            return buffer.ToArray();
        }
    }
}
