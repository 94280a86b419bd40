// Stand-in for MailBee.Mime (commercial, not served): only what the message helper's EML writer
// calls. The message is built and written by MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;

namespace MailBee.Mime
{
    public enum NewAttachmentOptions
    {
        None = 0
    }

    public enum MailTransferEncoding
    {
        Base64 = 0
    }

    public class EmailAddress
    {
        /// <summary>
        /// The address as written in a header, e.g. "Ann &lt;ann@example.com&gt;".
        /// </summary>
        public string AsString { get; set; }
        public string Email { get; set; }
        public string DisplayName { get; set; }

        internal MailboxAddress ToMailbox()
        {
            MailboxAddress objParsed;
            if (!string.IsNullOrEmpty(AsString) && MailboxAddress.TryParse(AsString, out objParsed))
            {
                if (!string.IsNullOrEmpty(Email))
                    objParsed.Address = Email;
                if (!string.IsNullOrEmpty(DisplayName))
                    objParsed.Name = DisplayName;
                return objParsed;
            }
            return new MailboxAddress(DisplayName ?? string.Empty, Email ?? AsString ?? string.Empty);
        }
    }

    public class EmailAddressCollection
    {
        internal readonly InternetAddressList m_lstAddresses = new InternetAddressList();

        /// <summary>
        /// Adds the address, or every address of a list; text that does not parse as an address
        /// is kept as written. Empty text adds nothing.
        /// </summary>
        public void Add(string p_strAddress)
        {
            if (string.IsNullOrWhiteSpace(p_strAddress))
                return;
            InternetAddressList lstParsed;
            if (InternetAddressList.TryParse(p_strAddress, out lstParsed))
                m_lstAddresses.AddRange(lstParsed);
            else
                m_lstAddresses.Add(new MailboxAddress(string.Empty, p_strAddress.Trim()));
        }
    }

    public class AttachmentCollection
    {
        internal readonly List<MimeEntity> m_lstParts = new List<MimeEntity>();

        /// <summary>
        /// Attaches the file's content as it is now (the file may be deleted right after).
        /// </summary>
        public void Add(string p_strFilePath)
        {
            m_lstParts.Add(CreatePart(File.ReadAllBytes(p_strFilePath), Path.GetFileName(p_strFilePath), null, null));
        }

        /// <summary>
        /// Attaches the bytes under the file name. A null content type is found from the name. A
        /// part whose Content-ID the HTML body refers to ("cid:...") goes inline beside the body.
        /// </summary>
        public void Add(byte[] p_arrData, string p_strFileName, string p_strContentID, string p_strContentType, string p_strDescription, NewAttachmentOptions p_eOptions, MailTransferEncoding p_eEncoding)
        {
            if (p_arrData == null)
                throw new ArgumentNullException(nameof(p_arrData));
            m_lstParts.Add(CreatePart(p_arrData, p_strFileName, p_strContentID, p_strContentType));
        }

        private static MimeEntity CreatePart(byte[] p_arrData, string p_strFileName, string p_strContentID, string p_strContentType)
        {
            string strFileName = string.IsNullOrEmpty(p_strFileName) ? "attachment" : p_strFileName;
            ContentType objType = ContentType.Parse(p_strContentType ?? MimeTypes.GetMimeType(strFileName));
            MimeEntity objEntity;
            if (objType.IsMimeType("message", "rfc822"))
            {
                objEntity = new MessagePart { Message = MimeMessage.Load(new MemoryStream(p_arrData)) };
            }
            else
            {
                MimePart objPart = new MimePart(objType)
                {
                    Content = new MimeContent(new MemoryStream(p_arrData)),
                    ContentTransferEncoding = ContentEncoding.Base64
                };
                objEntity = objPart;
            }
            objEntity.ContentDisposition = new ContentDisposition(ContentDisposition.Attachment) { FileName = strFileName };
            if (!string.IsNullOrEmpty(p_strContentID))
                objEntity.ContentId = p_strContentID.Trim('<', '>');
            return objEntity;
        }
    }

    public class MailMessage
    {
        public MailMessage()
        {
            Attachments = new AttachmentCollection();
        }

        public string Charset { get; set; }
        public string BodyHtmlText { get; set; }
        public string BodyPlainText { get; set; }
        public string Subject { get; set; }
        public DateTime Date { get; set; }
        public EmailAddress From { get; set; }
        public EmailAddressCollection To { get; set; }
        public EmailAddressCollection Cc { get; set; }
        public EmailAddressCollection Bcc { get; set; }
        public AttachmentCollection Attachments { get; }

        /// <summary>
        /// Writes the message as an EML file, without its Bcc header (the caller writes that line
        /// itself). Returns false when the file cannot be written.
        /// </summary>
        public bool SaveMessage(string p_strFilePath)
        {
            MimeMessage objMessage = ToMimeMessage();
            FormatOptions objOptions = FormatOptions.Default.Clone();
            objOptions.HiddenHeaders.Add(HeaderId.Bcc);
            try
            {
                objMessage.WriteTo(objOptions, p_strFilePath);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        internal MimeMessage ToMimeMessage()
        {
            MimeMessage objMessage = new MimeMessage();
            if (From != null)
                objMessage.From.Add(From.ToMailbox());
            if (To != null)
                objMessage.To.AddRange(To.m_lstAddresses);
            if (Cc != null)
                objMessage.Cc.AddRange(Cc.m_lstAddresses);
            if (Bcc != null)
                objMessage.Bcc.AddRange(Bcc.m_lstAddresses);
            if (Subject != null)
                objMessage.Subject = Subject;
            if (Date != DateTime.MinValue)
                objMessage.Date = new DateTimeOffset(Date);

            BodyBuilder objBuilder = new BodyBuilder { HtmlBody = BodyHtmlText, TextBody = BodyPlainText };
            foreach (MimeEntity objPart in Attachments.m_lstParts)
            {
                if (objPart.ContentId != null && BodyHtmlText != null && BodyHtmlText.Contains("cid:" + objPart.ContentId))
                {
                    objPart.ContentDisposition.Disposition = ContentDisposition.Inline;
                    objBuilder.LinkedResources.Add(objPart);
                }
                else
                {
                    objBuilder.Attachments.Add(objPart);
                }
            }
            objMessage.Body = objBuilder.ToMessageBody();

            if (!string.IsNullOrEmpty(Charset))
            {
                Encoding objEncoding = Encoding.GetEncoding(Charset);
                foreach (TextPart objText in objMessage.BodyParts.OfType<TextPart>().Where(p => !p.IsAttachment))
                    objText.SetText(objEncoding, objText.Text);
            }
            return objMessage;
        }
    }
}
