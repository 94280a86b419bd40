// Stand-in: written from the calls this project makes, not the library's code.
// An Outlook (MAPI) message. MSG files are read by MsgReader (MsgBridge); EML is written by turning
// the message into a MailMessage, which MimeKit writes. Conversions both ways keep subject,
// sender, recipients, dates, bodies, headers and attachments.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Aspose.Email.Mapi
{
    [Flags]
    public enum MapiMessageFlags
    {
        MSGFLAG_READ = 0x0001,
        MSGFLAG_UNSENT = 0x0008
    }

    public class MapiConversionOptions
    {
        private MapiConversionOptions()
        {
        }

        public static MapiConversionOptions UnicodeFormat => new MapiConversionOptions();
    }

    public class MapiMessage : MapiMessageItemBase
    {
        internal const string NoteClass = "IPM.Note";

        public MapiMessage()
        {
            MessageClass = NoteClass;
        }

        [JsonProperty]
        internal string MessageClass { get; set; }

        [JsonProperty]
        internal string SenderName { get; set; }

        [JsonProperty]
        internal string SenderEmailAddress { get; set; }

        [JsonProperty]
        internal MapiRecipientCollection Recipients { get; private set; } = new MapiRecipientCollection();

        [JsonIgnore]
        public HeaderCollection Headers { get; } = new HeaderCollection();

        /// <summary>The header lines as name and value pairs, for storing the message.</summary>
        [JsonProperty("Headers")]
        private string[][] HeaderLines
        {
            get { return Headers.AllKeys.SelectMany(name => (Headers.GetValues(name) ?? new string[0]).Select(value => new[] { name, value })).ToArray(); }
            set
            {
                Headers.Clear();
                foreach (string[] line in value ?? new string[0][])
                    Headers.Add(line[0], line[1]);
            }
        }

        [JsonProperty]
        public MapiMessageFlags Flags { get; private set; }

        public DateTime ClientSubmitTime { get; set; }

        public DateTime DeliveryTime { get; set; }

        [JsonIgnore]
        public string InternetMessageId
        {
            get { return internetMessageId ?? ""; }
            set { internetMessageId = value; }
        }

        [JsonProperty("InternetMessageId")]
        private string internetMessageId;

        /// <summary>Follow-up flag of the message (read by FollowUpManager).</summary>
        [JsonProperty]
        internal FollowUpOptions FollowUp { get; set; }

        /// <summary>The calendar item or contact this message carries, if it is one.</summary>
        [JsonProperty]
        internal MapiMessageItemBase Item { get; set; }

        internal override string ItemMessageClass => MessageClass;

        public void SetMessageFlags(MapiMessageFlags flags)
        {
            Flags = flags;
        }

        /// <summary>The item this message holds: a MapiCalendar or MapiContact, or the message itself.</summary>
        public MapiMessageItemBase ToMapiMessageItem()
        {
            return Item ?? this;
        }

        /// <summary>Reads an Outlook MSG file from the stream's current position.</summary>
        public static MapiMessage FromStream(Stream stream)
        {
            return MsgBridge.ReadMsg(stream);
        }

        public static MapiMessage FromMailMessage(MailMessage message)
        {
            return FromMailMessage(message, MapiConversionOptions.UnicodeFormat);
        }

        public static MapiMessage FromMailMessage(MailMessage message, MapiConversionOptions options)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            var mapi = new MapiMessage
            {
                Subject = message.Subject,
                InternetMessageId = message.MessageId,
                ClientSubmitTime = message.Date,
                DeliveryTime = message.Date,
                SenderName = message.From?.DisplayName,
                SenderEmailAddress = message.From?.Address
            };
            mapi.SetBodies(message.Body, message.HtmlBody);
            foreach (MailAddress address in message.To)
                mapi.Recipients.Add(address.Address, address.DisplayName, MapiRecipientType.MAPI_TO);
            foreach (MailAddress address in message.CC)
                mapi.Recipients.Add(address.Address, address.DisplayName, MapiRecipientType.MAPI_CC);
            foreach (MailAddress address in message.Bcc)
                mapi.Recipients.Add(address.Address, address.DisplayName, MapiRecipientType.MAPI_BCC);
            foreach (string name in message.Headers.AllKeys)
            {
                foreach (string value in message.Headers.GetValues(name) ?? new string[0])
                    mapi.Headers.Add(name, value);
            }
            foreach (Attachment attachment in message.Attachments)
                mapi.Attachments.Add(new MapiAttachment(attachment.Name, attachment.GetBytes()) { MimeType = attachment.ContentType.MediaType });
            foreach (LinkedResource resource in message.LinkedResources)
                mapi.Attachments.Add(new MapiAttachment(resource.Name ?? resource.ContentId, resource.GetBytes()) { MimeType = resource.ContentType.MediaType, ContentId = resource.ContentId });

            // A message taken from a mailbox has been delivered and is shown as read.
            mapi.Flags = MapiMessageFlags.MSGFLAG_READ;
            mapi.SetImportance(message.Priority == MailPriority.High ? 2 : message.Priority == MailPriority.Low ? 0 : 1);
            mapi.SetSentRepresenting();
            using (var eml = new MemoryStream())
            {
                message.Save(eml, SaveOptions.DefaultEml);
                mapi.Properties.Set(MapiProperty.FromInt(MapiPropertyTag.PR_MESSAGE_SIZE, (int)Math.Min(int.MaxValue, eml.Length)));
            }
            return mapi;
        }

        /// <summary>The message as a MIME message: the same sender, recipients, dates, bodies and attachments.</summary>
        internal MailMessage ToMailMessage()
        {
            var message = new MailMessage
            {
                Subject = Subject,
                MessageId = internetMessageId,
                Date = ClientSubmitTime != DateTime.MinValue ? ClientSubmitTime : DeliveryTime
            };
            string senderAddress = SenderEmailAddress ?? Properties[MapiPropertyTag.PR_SENT_REPRESENTING_EMAIL_ADDRESS_W]?.GetString();
            string senderName = SenderName ?? Properties[MapiPropertyTag.PR_SENT_REPRESENTING_NAME_W]?.GetString();
            if (!string.IsNullOrEmpty(senderAddress) || !string.IsNullOrEmpty(senderName))
                message.From = new MailAddress(senderAddress ?? "", senderName);
            foreach (MapiRecipient recipient in Recipients)
            {
                var address = new MailAddress(recipient.EmailAddress, recipient.DisplayName);
                if (recipient.RecipientType == MapiRecipientType.MAPI_CC)
                    message.CC.Add(address);
                else if (recipient.RecipientType == MapiRecipientType.MAPI_BCC)
                    message.Bcc.Add(address);
                else
                    message.To.Add(address);
            }
            string html = BodyHtml;
            message.HtmlBody = html;
            message.Body = StoredPlainBody ?? (html == null ? "" : null);
            foreach (string name in Headers.AllKeys)
            {
                foreach (string value in Headers.GetValues(name) ?? new string[0])
                    message.Headers.Add(name, value);
            }
            foreach (MapiAttachment attachment in Attachments)
            {
                string mediaType = attachment.MimeType ?? MimeKit.MimeTypes.GetMimeType(attachment.DisplayName ?? "");
                if (!string.IsNullOrEmpty(attachment.ContentId) && html != null)
                    message.LinkedResources.Add(new LinkedResource(attachment.DisplayName, attachment.BinaryData, mediaType, attachment.ContentId));
                else
                    message.Attachments.Add(new Attachment(attachment.DisplayName, attachment.BinaryData, mediaType));
            }
            object importance = Properties[MapiPropertyTag.PR_IMPORTANCE]?.GetValue();
            if (importance is int level)
                message.Priority = level >= 2 ? MailPriority.High : level <= 0 ? MailPriority.Low : MailPriority.Normal;
            return message;
        }

        public void Save(Stream stream, SaveOptions options)
        {
            ToMailMessage().Save(stream, options);
        }

        internal void SetImportance(int level)
        {
            Properties.Set(MapiProperty.FromInt(MapiPropertyTag.PR_IMPORTANCE, level));
        }

        /// <summary>Records the sender as the one the message was sent for, as Outlook does.</summary>
        internal void SetSentRepresenting()
        {
            if (!string.IsNullOrEmpty(SenderEmailAddress))
                Properties.Set(MapiProperty.FromString(MapiPropertyTag.PR_SENT_REPRESENTING_EMAIL_ADDRESS_W, SenderEmailAddress));
            if (!string.IsNullOrEmpty(SenderName))
                Properties.Set(MapiProperty.FromString(MapiPropertyTag.PR_SENT_REPRESENTING_NAME_W, SenderName));
        }

        /// <summary>Wraps a calendar item or contact into the message that carries it.</summary>
        internal static MapiMessage FromItem(MapiMessageItemBase item)
        {
            if (item is MapiMessage message)
                return message;
            var carrier = new MapiMessage
            {
                MessageClass = item.ItemMessageClass,
                Subject = item.Subject,
                Item = item,
                Categories = item.Categories,
                Sensitivity = item.Sensitivity
            };
            carrier.SetBodies(item.StoredPlainBody, item.StoredHtmlBody, item.BodyRtf, item.BodyType);
            return carrier;
        }
    }

    public class FollowUpOptions
    {
        public string FlagRequest { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime DueDate { get; set; }

        public DateTime ReminderTime { get; set; }

        public bool IsCompleted { get; set; }
    }

    public static class FollowUpManager
    {
        /// <summary>The follow-up flag of a message; unset dates are DateTime.MinValue.</summary>
        public static FollowUpOptions GetOptions(MapiMessage message)
        {
            FollowUpOptions options = message.FollowUp;
            return new FollowUpOptions
            {
                FlagRequest = options?.FlagRequest,
                StartDate = options?.StartDate ?? DateTime.MinValue,
                DueDate = options?.DueDate ?? DateTime.MinValue,
                ReminderTime = options?.ReminderTime ?? DateTime.MinValue,
                IsCompleted = options?.IsCompleted ?? false
            };
        }
    }
}
