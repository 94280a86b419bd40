// Stand-in: written from the calls this project makes, not the library's code.
// Outlook MSG files: read through MsgReader, written through MsgKit.
using System;
using System.IO;
using System.Linq;
using Aspose.Email.Mapi;
using HeaderList = MimeKit.HeaderList;
using Header = MimeKit.Header;
using MessageImportance = MsgKit.Enums.MessageImportance;
using OutlookStorage = MsgReader.Outlook.Storage;

namespace Aspose.Email
{
    internal static class MsgBridge
    {
        private static readonly byte[] CompoundFileSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

        /// <summary>True when the stream, from its current position, starts like an MSG (compound) file.</summary>
        public static bool IsCompoundFile(Stream stream)
        {
            long position = stream.Position;
            var head = new byte[CompoundFileSignature.Length];
            int read = stream.Read(head, 0, head.Length);
            stream.Position = position;
            return read == head.Length && head.SequenceEqual(CompoundFileSignature);
        }

        public static MapiMessage ReadMsg(Stream stream)
        {
            using (var msg = new OutlookStorage.Message(stream, FileAccess.Read, true))
                return ToMapi(msg);
        }

        private static MapiMessage ToMapi(OutlookStorage.Message msg)
        {
            var mapi = new MapiMessage
            {
                Subject = msg.Subject,
                SenderName = msg.Sender?.DisplayName,
                SenderEmailAddress = msg.Sender?.Email,
                ClientSubmitTime = msg.SentOn?.UtcDateTime ?? DateTime.MinValue,
                DeliveryTime = msg.ReceivedOn?.UtcDateTime ?? DateTime.MinValue,
                Categories = msg.Categories?.ToArray()
            };
            if (msg.GetMapiProperty("001A") is string messageClass && messageClass.Length > 0)
                mapi.MessageClass = messageClass;
            if (msg.GetMapiProperty("0E07") is int flags)
                mapi.SetMessageFlags((MapiMessageFlags)flags & (MapiMessageFlags.MSGFLAG_READ | MapiMessageFlags.MSGFLAG_UNSENT));

            string html = string.IsNullOrEmpty(msg.BodyHtml) ? null : msg.BodyHtml;
            string rtf = string.IsNullOrEmpty(msg.BodyRtf) ? null : msg.BodyRtf;
            string text = string.IsNullOrEmpty(msg.BodyText) ? null : msg.BodyText;
            mapi.SetBodies(text, html, rtf, html != null ? BodyContentType.Html : rtf != null ? BodyContentType.Rtf : BodyContentType.PlainText);

            foreach (OutlookStorage.Recipient recipient in msg.Recipients)
            {
                MapiRecipientType type = recipient.Type == MsgReader.Outlook.RecipientType.Cc ? MapiRecipientType.MAPI_CC
                    : recipient.Type == MsgReader.Outlook.RecipientType.Bcc ? MapiRecipientType.MAPI_BCC : MapiRecipientType.MAPI_TO;
                mapi.Recipients.Add(recipient.Email, recipient.DisplayName, type);
            }

            if (!string.IsNullOrEmpty(msg.TransportMessageHeaders))
            {
                HeaderList headers = HeaderList.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(msg.TransportMessageHeaders.TrimEnd() + "\r\n\r\n")));
                foreach (Header header in headers)
                    mapi.Headers.Add(header.Field, header.Value);
            }
            mapi.InternetMessageId = mapi.Headers["Message-ID"]?.Trim().Trim('<', '>');

            foreach (object attachment in msg.Attachments)
            {
                if (attachment is OutlookStorage.Attachment file)
                {
                    mapi.Attachments.Add(new MapiAttachment(file.FileName, file.Data)
                    {
                        ContentId = file.IsInline ? file.ContentId : null,
                        MimeType = file.MimeType
                    });
                }
                else if (attachment is OutlookStorage.Message embedded)
                {
                    var content = new MemoryStream();
                    embedded.Save(content);
                    mapi.Attachments.Add(new MapiAttachment((embedded.Subject ?? "message") + ".msg", content.ToArray()) { MimeType = "application/vnd.ms-outlook" });
                }
            }

            int importance = msg.Importance == MsgReader.Outlook.MessageImportance.High ? 2 : msg.Importance == MsgReader.Outlook.MessageImportance.Low ? 0 : 1;
            mapi.SetImportance(importance);
            mapi.SetSentRepresenting();
            if (msg.Size.HasValue)
                mapi.Properties.Set(MapiProperty.FromInt(MapiPropertyTag.PR_MESSAGE_SIZE, (int)Math.Min(int.MaxValue, msg.Size.Value)));
            if (msg.CreationTime.HasValue)
                mapi.Properties.Set(MapiProperty.FromDateTime(MapiPropertyTag.PR_CREATION_TIME, msg.CreationTime.Value.UtcDateTime));
            if (msg.LastModificationTime.HasValue)
                mapi.Properties.Set(MapiProperty.FromDateTime(MapiPropertyTag.PR_LAST_MODIFICATION_TIME, msg.LastModificationTime.Value.UtcDateTime));
            if (msg.Flag != null && !string.IsNullOrEmpty(msg.Flag.Request))
            {
                mapi.FollowUp = new FollowUpOptions
                {
                    FlagRequest = msg.Flag.Request,
                    IsCompleted = msg.Flag.Status == MsgReader.Outlook.FlagStatus.Complete
                };
            }
            if (msg.Appointment != null)
                mapi.Item = ToCalendar(msg, mapi);
            return mapi;
        }

        private static MapiCalendar ToCalendar(OutlookStorage.Message msg, MapiMessage carrier)
        {
            var attendees = new MapiRecipientCollection();
            foreach (MapiRecipient recipient in carrier.Recipients)
                attendees.Add(recipient.EmailAddress, recipient.DisplayName, recipient.RecipientType == MapiRecipientType.MAPI_CC ? MapiRecipientType.MAPI_CC : MapiRecipientType.MAPI_TO);
            DateTime start = msg.Appointment.Start?.UtcDateTime ?? DateTime.MinValue;
            DateTime end = msg.Appointment.End?.UtcDateTime ?? start;
            var calendar = new MapiCalendar(msg.Appointment.Location, msg.Subject, null, start, end, carrier.SenderEmailAddress, attendees);
            calendar.SetBodies(carrier.StoredPlainBody, carrier.StoredHtmlBody, carrier.BodyRtf, carrier.BodyType);
            // An all-day appointment runs from midnight to midnight.
            calendar.IsAllDay = start.TimeOfDay == TimeSpan.Zero && end > start && (end - start).TotalHours % 24 == 0;
            calendar.Categories = carrier.Categories;
            foreach (MapiAttachment attachment in carrier.Attachments)
                calendar.Attachments.Add(attachment);
            foreach (long tag in new[] { MapiPropertyTag.PR_CREATION_TIME, MapiPropertyTag.PR_LAST_MODIFICATION_TIME, MapiPropertyTag.PR_SENT_REPRESENTING_NAME_W })
            {
                if (carrier.Properties[tag] != null)
                    calendar.Properties.Set(carrier.Properties[tag]);
            }
            return calendar;
        }

        /// <summary>Writes the message as a Unicode MSG; a message carrying a meeting request becomes an appointment.</summary>
        public static void WriteMsg(MailMessage message, Stream stream)
        {
            AlternateView calendarView = message.AlternateViews.FirstOrDefault(v => v.ContentType.MediaType.Equals("text/calendar", StringComparison.OrdinalIgnoreCase));
            if (calendarView != null)
            {
                WriteAppointment(message, calendarView, stream);
                return;
            }
            MailAddress from = message.From ?? new MailAddress("", "");
            using (var email = new MsgKit.Email(new MsgKit.Sender(from.Address ?? "", from.DisplayName ?? ""), message.Subject ?? ""))
            {
                AddRecipients(email.Recipients, message);
                if (message.Body != null)
                    email.BodyText = message.Body;
                if (message.HtmlBody != null)
                    email.BodyHtml = message.HtmlBody;
                if (message.Date != DateTime.MinValue)
                    email.SentOn = message.Date.ToUniversalTime();
                if (!string.IsNullOrEmpty(message.MessageId))
                    email.InternetMessageId = message.MessageId;
                email.Importance = message.Priority == MailPriority.High ? MessageImportance.IMPORTANCE_HIGH
                    : message.Priority == MailPriority.Low ? MessageImportance.IMPORTANCE_LOW : MessageImportance.IMPORTANCE_NORMAL;
                string headers = message.Headers.ToString();
                if (headers.Length > 0)
                    email.TransportMessageHeadersText = headers;
                foreach (Attachment attachment in message.Attachments)
                    email.Attachments.Add(new MemoryStream(attachment.GetBytes()), attachment.Name ?? "attachment");
                foreach (LinkedResource resource in message.LinkedResources)
                    email.Attachments.Add(new MemoryStream(resource.GetBytes()), resource.Name ?? resource.ContentId ?? "inline", -1, true, resource.ContentId);
                email.Save(stream);
            }
        }

        private static void WriteAppointment(MailMessage message, AlternateView view, Stream stream)
        {
            Ical.Net.CalendarComponents.CalendarEvent vevent = Calendar.IcsReader.FirstEvent(view.GetText());
            string organizer = Calendar.IcsReader.Address(vevent?.Organizer?.Value);
            using (var appointment = new MsgKit.Appointment(new MsgKit.Sender(organizer ?? message.From?.Address ?? "", vevent?.Organizer?.CommonName ?? message.From?.DisplayName ?? ""), vevent?.Summary ?? message.Subject ?? "", false))
            {
                if (vevent != null)
                {
                    appointment.Location = vevent.Location;
                    appointment.MeetingStart = Calendar.IcsReader.ToUtc(vevent.DtStart);
                    appointment.MeetingEnd = Calendar.IcsReader.ToUtc(vevent.DtEnd ?? vevent.DtStart);
                    appointment.AllDay = vevent.IsAllDay;
                    if (!string.IsNullOrEmpty(vevent.Description))
                        appointment.BodyText = vevent.Description;
                    foreach (Ical.Net.DataTypes.Attendee attendee in vevent.Attendees)
                    {
                        string address = Calendar.IcsReader.Address(attendee.Value);
                        if (string.Equals(attendee.Role, "OPT-PARTICIPANT", StringComparison.OrdinalIgnoreCase))
                            appointment.Recipients.AddCc(address, attendee.CommonName ?? address);
                        else
                            appointment.Recipients.AddTo(address, attendee.CommonName ?? address);
                    }
                }
                appointment.Save(stream);
            }
        }

        private static void AddRecipients(MsgKit.Recipients recipients, MailMessage message)
        {
            foreach (MailAddress address in message.To)
                recipients.AddTo(address.Address ?? "", address.DisplayName ?? address.Address ?? "");
            foreach (MailAddress address in message.CC)
                recipients.AddCc(address.Address ?? "", address.DisplayName ?? address.Address ?? "");
            foreach (MailAddress address in message.Bcc)
                recipients.AddBcc(address.Address ?? "", address.DisplayName ?? address.Address ?? "");
        }
    }
}
