// Stand-in: written from the calls this project makes, not the library's code.
// A MIME mail message. Loading and saving EML is done by MimeKit (MimeBridge); saving as MSG by
// MsgKit (MsgBridge).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Email.Mapi;

namespace Aspose.Email
{
    public enum MailPriority
    {
        Normal = 0,
        Low = 1,
        High = 2
    }

    public class EmlLoadOptions
    {
    }

    public enum MailMessageSaveType
    {
        EmlFormat
    }

    /// <summary>How a message is written: as EML (MIME) or as a Unicode MSG.</summary>
    public class SaveOptions
    {
        internal SaveOptions(bool msg)
        {
            IsMsg = msg;
        }

        internal bool IsMsg { get; }

        public static SaveOptions DefaultEml => new EmlSaveOptions(MailMessageSaveType.EmlFormat);

        public static SaveOptions DefaultMsgUnicode => new SaveOptions(true);
    }

    public class EmlSaveOptions : SaveOptions
    {
        public EmlSaveOptions(MailMessageSaveType saveType) : base(false)
        {
        }
    }

    public class MailMessage : IDisposable
    {
        public MailMessage()
        {
        }

        public string Subject { get; set; }

        public string MessageId { get; set; }

        public MailPriority Priority { get; set; }

        public HeaderCollection Headers { get; } = new HeaderCollection();

        public List<Attachment> Attachments { get; } = new List<Attachment>();

        /// <summary>Parts the HTML body shows inline (by Content-ID).</summary>
        public List<LinkedResource> LinkedResources { get; } = new List<LinkedResource>();

        internal List<AlternateView> AlternateViews { get; } = new List<AlternateView>();

        internal MailAddress From { get; set; }

        internal List<MailAddress> To { get; } = new List<MailAddress>();

        internal List<MailAddress> CC { get; } = new List<MailAddress>();

        internal List<MailAddress> Bcc { get; } = new List<MailAddress>();

        internal DateTime Date { get; set; }

        internal string Body { get; set; }

        internal string HtmlBody { get; set; }

        public void AddAlternateView(AlternateView view)
        {
            if (view != null)
                AlternateViews.Add(view);
        }

        public static MailMessage Load(string fileName)
        {
            using (FileStream stream = File.OpenRead(fileName))
                return Load(stream);
        }

        public static MailMessage Load(string fileName, EmlLoadOptions options)
        {
            return Load(fileName);
        }

        /// <summary>Reads an EML message, or an MSG file (known by its compound-file signature).</summary>
        public static MailMessage Load(Stream stream)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            buffer.Position = 0;
            if (MsgBridge.IsCompoundFile(buffer))
                return MapiMessage.FromStream(buffer).ToMailMessage();
            return MimeBridge.Read(buffer);
        }

        public void Save(string fileName, SaveOptions options)
        {
            using (FileStream stream = File.Create(fileName))
                Save(stream, options);
        }

        public void Save(Stream stream, SaveOptions options)
        {
            if (options != null && options.IsMsg)
                MsgBridge.WriteMsg(this, stream);
            else
                MimeBridge.Write(this, stream);
        }

        public void Dispose()
        {
        }
    }

    public class MailAddress
    {
        internal MailAddress(string address, string displayName)
        {
            Address = address;
            DisplayName = displayName;
        }

        public string Address { get; }

        public string DisplayName { get; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(DisplayName) ? Address : DisplayName + " <" + Address + ">";
        }
    }

    /// <summary>A body part of a message: its content and its media type.</summary>
    public abstract class AttachmentBase
    {
        protected AttachmentBase(Stream content, string mediaType)
        {
            ContentStream = content ?? new MemoryStream();
            ContentType = new System.Net.Mime.ContentType(string.IsNullOrEmpty(mediaType) ? "application/octet-stream" : mediaType);
        }

        public Stream ContentStream { get; }

        public System.Net.Mime.ContentType ContentType { get; }

        internal string ContentId { get; set; }

        internal byte[] GetBytes()
        {
            if (ContentStream is MemoryStream memory)
                return memory.ToArray();
            var copy = new MemoryStream();
            long position = ContentStream.CanSeek ? ContentStream.Position : 0;
            if (ContentStream.CanSeek)
                ContentStream.Position = 0;
            ContentStream.CopyTo(copy);
            if (ContentStream.CanSeek)
                ContentStream.Position = position;
            return copy.ToArray();
        }
    }

    public class Attachment : AttachmentBase
    {
        internal Attachment(string name, byte[] content, string mediaType)
            : base(new MemoryStream(content ?? new byte[0], false), mediaType)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class LinkedResource : AttachmentBase
    {
        internal LinkedResource(string name, byte[] content, string mediaType, string contentId)
            : base(new MemoryStream(content ?? new byte[0], false), mediaType)
        {
            Name = name;
            ContentId = contentId;
        }

        internal string Name { get; }
    }

    /// <summary>Another form of the body, such as a text/calendar meeting request.</summary>
    public class AlternateView : AttachmentBase
    {
        internal AlternateView(string content, string mediaType)
            : base(new MemoryStream(Encoding.UTF8.GetBytes(content ?? ""), false), mediaType)
        {
        }

        internal string GetText() => Encoding.UTF8.GetString(GetBytes());
    }

    /// <summary>Header lines of a message, in order; a name may repeat.</summary>
    public class HeaderCollection : System.Collections.Specialized.NameValueCollection
    {
        public HeaderCollection() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public bool Contains(string name) => GetValues(name) != null;

        /// <summary>The headers as they are written in a message, one "Name: value" line each.</summary>
        public override string ToString()
        {
            var text = new StringBuilder();
            foreach (string name in AllKeys)
            {
                foreach (string value in GetValues(name) ?? new string[0])
                    text.Append(name).Append(": ").Append(value).Append("\r\n");
            }
            return text.ToString();
        }
    }
}
