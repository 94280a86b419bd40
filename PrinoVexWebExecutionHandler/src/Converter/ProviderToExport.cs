/*
 * Turns items fetched from mail, calendar and contact providers into destination items ready to be
 * written out, choosing the path from the destination export mode in the email module settings.
 * Email takes one of two paths: PST mode loads the MIME into an Aspose MailMessage and converts it
 * to a Unicode MapiMessage, while EML and HTML modes parse the MIME with Chilkat and either keep
 * the raw bytes or render an HTML page with separate attachment items. Google Calendar events and
 * Google People records are converted only in HTML mode, as two-column tables built one row at a
 * time by MaptohtmlTable. Each conversion path looks up its destination folder through an
 * inherited helper before it fills the item's metadata, and reports failure as a ConvertException.
 * ParseRRule and its small helpers turn recurrence rules into English sentences for the calendar
 * page.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.Resource;
using PersonDate = Google.Apis.PeopleService.v1.Data.Date;
using CalDate = Google.Apis.Calendar.v3.Data.EventDateTime;
using GmailData = Google.Apis.Gmail.v1.Data;
using OutlookData = Microsoft.Exchange.WebServices.Data;
using MS365 = Microsoft.Graph;
using Aspose.Email.Mapi;
using TimeZoneConverter;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// Export converter that builds on ProviderToFileSystem and overrides its Convert methods for
    /// email, calendar and contact items. Folder lookups and TrimFileName come from the base class.
    /// The instance holds no per-item state, because each conversion works only on its arguments
    /// and locals.
    /// </summary>
    public class ProviderToExport : ProviderToFileSystem
    {
        /// <summary>
        /// Known mailbox folder names, listed in upper case, title case and with the "Sent Items"
        /// form. The constructor fills the list, and no method in this class changes it.
        /// </summary>
        List<String> FolderCollection;

        public ProviderToExport()
        {
            FolderCollection = new List<string>() { "DRAFT", "Draft", "Drafts", "INBOX", "Inbox", "SENT", "Sent", "Sent Items" };
        }

        #region Email
        /// <summary>
        /// Convert the Email item based on the converter param
        /// </summary>
        /// <param name="SourceEmailItem"></param>
        /// <param name="ConverterParam"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override EmailItem Convert(EmailItem SourceEmailItem, ConverterParam ConverterParam)
        {
            // With a destination mode other than PST, EML or HTML, no case matches, so null is
            // returned and no conversion runs.
            EmailItem DestinationEmailItem = null;
            switch (ConverterParam.ModuleSettings.Email.DestinationExportMode)
            {
                case ExportMode.PST:
                    DestinationEmailItem = EmailConversionAspose(SourceEmailItem, ConverterParam);
                    break;
                case ExportMode.EML:
                case ExportMode.HTML:
                    DestinationEmailItem = EmailConversionChilkat(SourceEmailItem, ConverterParam);
                    break;
            }
            return DestinationEmailItem;
        }
        /// <summary>
        /// Convert the Email item using Chilkat Library.
        /// </summary>
        /// <param name="SourceEmailItem"></param>
        /// <param name="ConverterParam"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public EmailItem EmailConversionChilkat(EmailItem SourceEmailItem, ConverterParam ConverterParam)
        {
            string FileName = null;
            Chilkat.Email CEmail = null;
            string mime_data = null;
            EmailItem DestinationEmailItem = null;
            DocumentItem AttachmentItem = null;
            string MailRaw = null;
            byte[] MimeBytes = null;
            try
            {
                // For Gmail the Raw field is the base64url-encoded message. Both text variables
                // get the same decoded MIME on purpose: mime_data is overwritten with HTML further
                // down in HTML mode, while MailRaw keeps the source text for the Raw property.
                if (ConverterParam.ModuleSettings.Email.SourceExportMode == ExportMode.Gmail)
                {
                    GmailData.Message gm = (GmailData.Message)SourceEmailItem.Item;
                    mime_data = Helper.GetMimeFromEmailRaw(gm.Raw);
                    MailRaw = Helper.GetMimeFromEmailRaw(gm.Raw);
                    MimeBytes = Helper.GetMimeBytesFromEmailRaw(gm.Raw);
                    // A message without a parent label is placed under "CATEGORY_PERSONAL". This
                    // runs before GetEmailParentFolder reads the source item below, so the folder
                    // lookup always has a label to resolve.
                    if (string.IsNullOrEmpty(SourceEmailItem.ParentItemID))
                        SourceEmailItem.ParentItemID = "CATEGORY_PERSONAL";
                }
                else if (ConverterParam.ModuleSettings.Email.SourceExportMode == ExportMode.EWS)
                {
                    // For EWS the MIME arrives as bytes. It is decoded as UTF-8 to give Chilkat
                    // text, and the untouched bytes are kept in MimeBytes for EML output. With any
                    // other source mode all three MIME variables stay null.
                    OutlookData.EmailMessage oem = (OutlookData.EmailMessage)SourceEmailItem.Item;
                    mime_data = Encoding.UTF8.GetString(oem.MimeContent.Content, 0, oem.MimeContent.Content.Length);
                    MailRaw = Encoding.UTF8.GetString(oem.MimeContent.Content, 0, oem.MimeContent.Content.Length);
                    MimeBytes = oem.MimeContent.Content;
                }
                CEmail = new Chilkat.Email();
                CEmail.SetFromMimeText(mime_data);
                // The subject becomes the file name. An empty subject falls back to "(No
                // Subject)". Characters matched by the InvalidFileNameChars pattern become "_",
                // and the result is cut to MaxFileNameLength and trimmed.
                string SubjectName = !string.IsNullOrEmpty(CEmail.Subject) ? CEmail.Subject : "(No Subject)";
                FileName = TrimFileName(Constants.InvalidFileNameChars.Replace(SubjectName, "_"), ConverterParam.ModuleSettings.Email.MaxFileNameLength)?.Trim();
                // FileName is passed by ref, so the folder lookup can change the name before it is
                // stored on the destination item. The returned folder's DestinationID becomes the
                // item's ParentItemID.
                Folder ParentFolder = GetEmailParentFolder(SourceEmailItem, ConverterParam, ref FileName);
                if (ConverterParam.ModuleSettings.Email.DestinationExportMode == ExportMode.HTML)
                {
                    try
                    {
                        // The MIME is parsed a second time with Aspose. That parse supplies the
                        // counts of linked resources and attachments, and the attachment streams.
                        // Chilkat still supplies the inline part data.
                        Aspose.Email.MailMessage Message = new Aspose.Email.MailMessage();
                        Message = Aspose.Email.MailMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(mime_data)));

                        // From here on mime_data holds the generated HTML page, not the MIME text.
                        // That page is the content of the new EmailItem.
                        mime_data = GenerateHtmlForEmail(mime_data, DestinationEmailItem, SourceEmailItem);
                        DestinationEmailItem = new EmailItem(ConverterParam.DestinationEmailID, mime_data);
                        // Inline attachments
                        if (Message.LinkedResources.Count > 0)
                        {
                            // The loop count comes from Aspose, but name, data and content ID are
                            // read from Chilkat's related items at the same index i. Both parsers
                            // therefore have to list the inline parts in the same order and
                            // number. The content ID stored as ItemID lets the HTML body's cid
                            // references be matched to the files.
                            for (int i = 0; i < Message.LinkedResources.Count; ++i)
                            {
                                AttachmentItem = new DocumentItem(null, null);
                                AttachmentItem.ItemName = CEmail.GetRelatedFilename(i);
                                AttachmentItem.FileData = CEmail.GetRelatedData(i);
                                AttachmentItem.ItemID = CEmail.GetRelatedContentID(i);
                                AttachmentItem.IsInlineAttachment = true;
                                DestinationEmailItem.Attachments.Add(AttachmentItem);
                            }
                        }
                        // Regular attachments
                        if (Message.Attachments.Count > 0)
                        {
                            // HasAttachments is set only when regular attachments exist. An email
                            // with inline images alone keeps the default value, although its
                            // Attachments list is not empty.
                            DestinationEmailItem.HasAttachments = true;
                            // Each attachment stream is copied whole into a new MemoryStream, and
                            // the bytes are kept as FileData. Example: a 3 KB attachment gives a 3
                            // KB FileData array, with IsInlineAttachment false.
                            for (int i = 0; i < Message.Attachments.Count; ++i)
                            {
                                AttachmentItem = new DocumentItem(null, null);
                                AttachmentItem.ItemName = Message.Attachments[i].Name;
                                MemoryStream memory_stream = new MemoryStream();
                                Message.Attachments[i].ContentStream.CopyTo(memory_stream);
                                AttachmentItem.FileData = memory_stream.ToArray();
                                AttachmentItem.IsInlineAttachment = false;
                                DestinationEmailItem.Attachments.Add(AttachmentItem);
                            }
                        }
                        DestinationEmailItem.ItemID = SourceEmailItem.ItemID;
                        DestinationEmailItem.ItemName = FileName;
                        DestinationEmailItem.ItemDateTime = SourceEmailItem.ItemDateTime;
                        DestinationEmailItem.SizeEstimate = SourceEmailItem.SizeEstimate;
                        DestinationEmailItem.ParentItemID = ParentFolder.DestinationID;
                        // Raw keeps the original MIME text, so the HTML export still carries the
                        // source message next to the rendered page.
                        DestinationEmailItem.Raw = MailRaw;
                    }
                    catch(Exception ex)
                    {
                        // The inner catch wraps failures of the HTML branch. Because it sits
                        // inside the outer try, the ConvertException it throws is caught and
                        // wrapped a second time by the outer catch.
                        throw new ConvertException("Error convert email item", new Error(ErrorCode.PROVIDER_CONVERT_EMAIL_ITEM_ERROR, ex));
                    }
                    // HTML mode returns here, so the code below runs only for EML output.
                    return DestinationEmailItem;
                }
                // An EML file holds the MIME bytes as read, so 8-bit parts keep their charset.
                DestinationEmailItem = new EmailItem(ConverterParam.DestinationEmailID, MimeBytes);
                // The EML item copies the same metadata as the HTML item, but Raw is not set, and
                // attachments are not split out because they stay inside the MIME bytes.
                DestinationEmailItem.ItemID = SourceEmailItem.ItemID;
                DestinationEmailItem.ItemName = FileName;
                DestinationEmailItem.ItemDateTime = SourceEmailItem.ItemDateTime;
                DestinationEmailItem.SizeEstimate = SourceEmailItem.SizeEstimate;
                DestinationEmailItem.ParentItemID = ParentFolder.DestinationID;
            }
            catch(Exception ex)
            {
                // Any failure, including a failed cast of SourceEmailItem.Item to the type the
                // source mode expects, is reported as PROVIDER_CONVERT_EMAIL_ITEM_ERROR.
                throw new ConvertException("Error convert email item", new Error(ErrorCode.PROVIDER_CONVERT_EMAIL_ITEM_ERROR, ex));
            }
            return DestinationEmailItem;
        }

        /// <summary>
        /// Convert the source email item to destination email item
        /// </summary>
        /// <param name="SourceEmailItem"></param>
        /// <param name="ConverterParam"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private EmailItem EmailConversionAspose(EmailItem SourceEmailItem, ConverterParam ConverterParam)
        {
            EmailItem DestinationEmailItem = null;
            MapiMessage mail_message = null;
            Aspose.Email.MailMessage mime_message = null;
            string FileName = null;
            MemoryStream WriteMimeMemoryStream = null;
            try
            {
                // Gmail's base64url alphabet is mapped back to standard base64 ('_' to '/', '-' to
                // '+') so that Convert.FromBase64String can decode Raw. EWS content is already raw
                // bytes. With any other source mode the stream stays null, and Load fails into the
                // catch.
                if (ConverterParam.ModuleSettings.Email.SourceExportMode == ExportMode.Gmail)
                    WriteMimeMemoryStream = new MemoryStream(System.Convert.FromBase64String(((GmailData.Message)SourceEmailItem.Item).Raw.Replace('_', '/').Replace('-', '+')));
                else if (ConverterParam.ModuleSettings.Email.SourceExportMode == ExportMode.EWS)
                    WriteMimeMemoryStream = new MemoryStream(((OutlookData.EmailMessage)SourceEmailItem.Item).MimeContent.Content);
                mime_message = Aspose.Email.MailMessage.Load(WriteMimeMemoryStream);
                // The file name follows the same steps as the Chilkat path: subject or "(No
                // Subject)", invalid characters replaced by "_", then trimmed to
                // MaxFileNameLength. Here the subject is read from the Aspose message.
                FileName = !string.IsNullOrEmpty(mime_message.Subject) ? mime_message.Subject : "(No Subject)";
                FileName = Constants.InvalidFileNameChars.Replace(FileName, "_");
                FileName = TrimFileName(FileName, ConverterParam.ModuleSettings.Email.MaxFileNameLength).Trim();
                // Attachments named *.eml are relabelled as application/octet-stream before the
                // MAPI conversion. The change is made on the loaded message, so only this
                // converted copy is affected. Example: a forwarded "note.eml" sent as
                // message/rfc822 reaches FromMailMessage as a plain binary attachment.
                foreach (var objMimeBody in mime_message.Attachments)
                {
                    if (Path.GetExtension(objMimeBody.Name).ToLower() == ".eml"
                        && objMimeBody.ContentType.MediaType != "application/octet-stream")
                    {
                        objMimeBody.ContentType.MediaType = "application/octet-stream";
                    }
                }
                // UnicodeFormat makes the MapiMessage store its strings as Unicode properties, so
                // subjects and bodies in non-Latin scripts survive the move into the PST.
                mail_message = MapiMessage.FromMailMessage(mime_message, MapiConversionOptions.UnicodeFormat);
                // Unlike the Chilkat path, the folder is looked up after the MAPI conversion. Any
                // rename done through the ref FileName still lands in ItemName, because ItemName
                // is assigned afterwards.
                Folder ParentFolder = GetEmailParentFolder(SourceEmailItem, ConverterParam, ref FileName);
                DestinationEmailItem = new EmailItem(ConverterParam.DestinationEmailID, mail_message);
                DestinationEmailItem.ItemID = SourceEmailItem.ItemID;
                DestinationEmailItem.ItemName = FileName;
                DestinationEmailItem.ItemDateTime = SourceEmailItem.ItemDateTime;
                DestinationEmailItem.SizeEstimate = SourceEmailItem.SizeEstimate;
                DestinationEmailItem.ParentItemID = ParentFolder.DestinationID;
            }
            catch(Exception ex)
            {
                throw new ConvertException("Error convert email item", new Error(ErrorCode.PROVIDER_CONVERT_EMAIL_ITEM_ERROR, ex));
            }
            return DestinationEmailItem;
        }

        /// <summary>
        /// Generate the html view of an email with its header properties and body.
        /// </summary>
        /// <param name="Mime"></param>
        /// <param name="DestinationCalendarItem"></param>
        /// <param name="SourceEmailItem"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GenerateHtmlForEmail(string Mime, EmailItem DestinationCalendarItem, EmailItem SourceEmailItem)
        {
            // Renders an email as an HTML page: a header table (subject, date, from, recipients,
            // importance, sensitivity), then a horizontal rule and the message body. The MIME is
            // parsed twice, with Chilkat for headers, date and body, and with Aspose only for the
            // priority. DestinationCalendarItem and SourceEmailItem are not read. Any exception
            // becomes a ConvertException.
            string HtmlString = null;
            try
            {
                StringBuilder StrBuilder = null;
                DateTime LocalDate = default(DateTime);
                StringBuilder PropertyBuilder = new StringBuilder();
                Chilkat.Email CEmail = new Chilkat.Email();
                Aspose.Email.MailMessage Message = new Aspose.Email.MailMessage();
                Message = Aspose.Email.MailMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(Mime)));
                CEmail.SetFromMimeText(Mime);
                LocalDate = CEmail.LocalDate;
                // Builds a long date by hand with a 12-hour clock. Month and day names follow the
                // current culture. Example: a message sent at 14:05:09 shows its time as "02:05:09
                // PM" under an English culture, and the MMMM pattern carries the space that comes
                // before the day number.
                string DateAndTime = LocalDate.ToString("dddd") + ", " + LocalDate.ToString("MMMM ") + LocalDate.Day.ToString() + ", " + LocalDate.Year.ToString()
                    + " at " + LocalDate.ToString("hh") + ":" + LocalDate.ToString("mm") + ":" + LocalDate.ToString("ss") + " " + LocalDate.ToString("tt");
                StrBuilder = new StringBuilder();
                // Aspose's priority value is shown by its name. Its emptiness check below decides
                // whether the Importance row is written.
                string Importance = Message.Priority.ToString();
                StrBuilder.Append("<html xmlns:v=urn:schemas-microsoft-com:vmlxmlns:o=urn:schemas-microsoft-com:office:officexmlns:w=urn:schemas-microsoft-com:office:wordxmlns:m=http://schemas.microsoft.com/office/2004/12/ommlxmlns=http://www.w3.org/TR/REC-html40><head><meta HTTP-EQUIV=\"Content-Type\" Content=\"text-html; charset=utf-8\"></meta>");
                StrBuilder.Append("<style> p.test{margin-top: 0.8cm ;margin-left: 0.8cm ;margin-right: 0.8cm ;}</style></head>");
                StrBuilder.Append("<body><font face=\"Verdana\" size=4>");
                StrBuilder.Append("<p class='test'>");
                StrBuilder.Append("<table>");
                StrBuilder.Append(MaptohtmlTable("Subject:", CEmail.Subject));
                StrBuilder.Append(MaptohtmlTable("Date & Time:", DateAndTime));

                #region From
                string FromName = CEmail.FromName;
                string From = string.Empty;
                // The From row prefers Chilkat's full From value with double quotes removed, so a
                // quoted display name appears without quotes. The display name alone is the
                // fallback when From is null.
                if (CEmail.From != null)
                {
                    From = CEmail.From.ToString();
                    From = From.Replace("\"", "");
                }
                else if (CEmail.FromName != null && From != CEmail.FromName)
                    From = CEmail.FromName;
                if (From != null || From.Contains("<") || From.Contains(">"))
                    StrBuilder.Append(MaptohtmlTable("From:", From));
                else
                    StrBuilder.Append(MaptohtmlTable("From:", FromName));
                StrBuilder.Append("</tr>");
                #endregion

                #region Recipients
                // Recipient headers are made into one readable line. "; ;" collapses to ";",
                // commas become semicolons, and tabs and angle brackets are dropped. Example: "A
                // <a>, B <b>" becomes "A a; B b". The "; ;" step runs before commas are converted,
                // so ", ," turns into "; ;" and stays. A missing header gives null and an empty
                // cell.
                string ToRecipients = CEmail.GetHeaderField("To")?.Replace("; ;", ";").Replace(",", ";").Replace("\t", "").Replace("<", "").Replace(">", "");
                StrBuilder.Append(MaptohtmlTable("To:", ToRecipients));
                string CcRecipients = CEmail.GetHeaderField("Cc")?.Replace("; ;", ";").Replace(",", ";").Replace("\t", "").Replace("<", "").Replace(">", "");
                StrBuilder.Append(MaptohtmlTable("Cc:", CcRecipients));
                string BccRecipients = CEmail.GetHeaderField("Bcc")?.Replace("; ;", ";").Replace(",", ";").Replace("\t", "").Replace("<", "").Replace(">", "");
                StrBuilder.Append(MaptohtmlTable("Bcc:", BccRecipients));
                StrBuilder.Append("</tr>");
                #endregion

                if (!string.IsNullOrEmpty(Importance))
                {
                    StrBuilder.Append(MaptohtmlTable("Importance:", Importance));
                    StrBuilder.Append("</tr>");
                }
                // The Sensitivity row is written only when the header exists. Importance is gated
                // on an empty string instead.
                string Sensitivity = CEmail.GetHeaderField("Sensitivity");
                if (Sensitivity != null)
                    StrBuilder.Append(MaptohtmlTable("Sensitivity:", Sensitivity));
                StrBuilder.Append("<td>" + PropertyBuilder.ToString() + "</td>");
                StrBuilder.Append("</tr>");
                StrBuilder.Append("</table>");

                string Body = CEmail.Body;
                if (string.IsNullOrEmpty(Body))
                    Body = "<html>" + CEmail.Body.Replace("\r\n", "<br>") + "</html>";
                // Any charset named in a meta tag of the body is rewritten to utf-8, because the
                // finished page is one .NET string declared as UTF-8. Example: content="text/html;
                // charset=windows-1252" becomes charset=utf-8, since group 1 keeps everything up
                // to the value and group 2 (the value) is replaced.
                Regex CharsetRegex = new Regex("(<meta[^>]*charset[ \t]*=[ \t\"]*)([^<> \r\n\"]*)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                Body = CharsetRegex.Replace(Body, "$1utf-8");
                // When the body has no meta charset at all, a UTF-8 meta tag is inserted at
                // position 0 of the header builder, ahead of the opening html tag.
                if (!CharsetRegex.IsMatch(Body))
                    StrBuilder.Insert(0, "<meta HTTP-EQUIV=\"Content-Type\" Content=\"text-html; charset=utf-8\">");
                Body = ProcessTags(Body);
                StrBuilder.Append("</p>");
                // The page is the header table followed by a horizontal rule and the message body
                // inside a span limited to 700 pixels that wraps long words.
                HtmlString = StrBuilder.ToString() + "<hr><p class='test'><span style='max-width:700px;word-wrap:break-word;'>" + CEmail.Body + "</span>";
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert Email item to html", new Error(ErrorCode.PROVIDER_CONVERT_EMAIL_ITEM_ERROR, ex));
            }
            return HtmlString;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string _FormatHtmlTag(string src)
        {
            // Escapes angle brackets so tag text can be shown literally. Example: "<b>" becomes
            // "&gt;" first and then "&lt;", giving "&lt;b&gt;". Ampersands are not escaped.
            src = src.Replace(">", "&gt;");
            src = src.Replace("<", "&lt;");
            return src;
        }

        /// <summary>
        /// Close the meta and image tags of the html.
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string ProcessTags(string html)
        {
            string TagCloser = "/";
            string Remaining = html;
            int TagStart = 0;
            int TagEnd = 0;
            try
            {
                if (string.IsNullOrEmpty(html))
                    return html;
                while (Remaining.Contains("META"))
                {
                    TagStart = html.IndexOf("meta", TagEnd, StringComparison.OrdinalIgnoreCase);
                    TagEnd = html.IndexOf(">", TagStart, StringComparison.OrdinalIgnoreCase);
                    Remaining = html.Substring(TagEnd);
                    html = html.Insert(TagEnd, TagCloser);
                }
                Remaining = html;
                while (Remaining.Contains("IMG"))
                {
                    TagStart = html.IndexOf("IMG", TagEnd, StringComparison.OrdinalIgnoreCase);
                    TagEnd = html.IndexOf(">", TagStart, StringComparison.OrdinalIgnoreCase);
                    Remaining = html.Substring(TagEnd);
                    html = html.Insert(TagEnd, TagCloser);
                }
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error Convert Email item to html", new Error(ErrorCode.PROVIDER_CONVERT_EMAIL_ITEM_ERROR, ex));
            }
            return html;
        }
        #endregion

        #region calendar
        /// <summary>
        /// convert the calendar item 
        /// </summary>
        /// <param name="SourceCalendarItem"></param>
        /// <param name="ConverterParam"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override CalendarItem Convert(CalendarItem SourceCalendarItem, ConverterParam ConverterParam)
        {
            // Calendar items are converted only when the email module's destination mode is HTML.
            // Every other mode returns null.
            CalendarItem DestinationCalendarItem = null;
            switch (ConverterParam.ModuleSettings.Email.DestinationExportMode)
            {
                case ExportMode.HTML:
                    DestinationCalendarItem = CalenderConversion(SourceCalendarItem, ConverterParam);
                    break;
            }
            return DestinationCalendarItem;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private CalendarItem CalenderConversion(CalendarItem SourceCalendarItem, ConverterParam ConverterParam)
        {
            // The destination is built in two steps. A first item with no content is passed to
            // GenerateHtmlForCalendar so that method can attach the event's files to it. A second
            // item then receives the HTML as content and takes over the first item's attachment
            // list and flag.
            CalendarItem DestinationCalendarItem = null;
            string htmlbody = null;
            try
            {
                var gevent = (global::Google.Apis.Calendar.v3.Data.Event)SourceCalendarItem.Item;
                // Events without a name are filed as "(No Name)". CalName goes through the folder
                // lookup by ref, and whatever comes back becomes ItemName.
                string CalName = !string.IsNullOrEmpty(SourceCalendarItem.ItemName) ? SourceCalendarItem.ItemName : "(No Name)";
                Folder ParentFolderName = GetParentFolder(SourceCalendarItem, ConverterParam, ref CalName);
                DestinationCalendarItem = new CalendarItem(ConverterParam.DestinationEmailID, null);
                htmlbody = GenerateHtmlForCalendar(SourceCalendarItem, DestinationCalendarItem);
                CalendarItem AttachmentHolder = DestinationCalendarItem;
                DestinationCalendarItem = new CalendarItem(ConverterParam.DestinationEmailID, htmlbody);
                DestinationCalendarItem.Attachments = AttachmentHolder.Attachments;
                DestinationCalendarItem.HasAttachments = AttachmentHolder.HasAttachments;
                DestinationCalendarItem.ItemName = CalName;
                DestinationCalendarItem.ItemDateTime = SourceCalendarItem.ItemDateTime;
                DestinationCalendarItem.SizeEstimate = SourceCalendarItem.SizeEstimate;
                DestinationCalendarItem.ParentItemID = ParentFolderName.DestinationID;
            }
            catch(Exception ex)
            {
                throw new ConvertException("Error convert email item", new Error(ErrorCode.PROVIDER_CONVERT_EMAIL_ITEM_ERROR, ex));
            }
            return DestinationCalendarItem;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GenerateHtmlForCalendar(CalendarItem SourceCalendarItem, CalendarItem DestinationCalendarItem)
        {
            // Renders a Google Calendar event as an HTML property table. It works out the start
            // and end times and zones, then writes rows for metadata, attendees, free/busy,
            // status, visibility, reminders, recurrence and attachments. Attachments are also
            // added to DestinationCalendarItem, which is the only change made to that argument.
            // Any failure, including a null Created or Updated value, becomes a ConvertException.
            string HtmlString = null;
            StringBuilder StrBuilder = null;
            global::Google.Apis.Calendar.v3.Data.Event SourceCalendarItem_Event = (global::Google.Apis.Calendar.v3.Data.Event)SourceCalendarItem.Item;
            string DestinationStartTimezone = null;
            string DestinationEndTimezone = null;
            // MinValue and MaxValue stay in place when the event has no start or end in any of the
            // three forms, and those values are what the rows show.
            DateTime StartdateTime = DateTime.MinValue;
            DateTime EndedateTime = DateTime.MaxValue;
            try
            {
                // The start is read from DateTimeRaw first, then the parsed DateTime, then the
                // date-only field used by all-day events. The event's own zone wins over the
                // calendar item's zone. A date-only start goes through Convert.ToDateTime with no
                // zone shift.
                if (SourceCalendarItem_Event.Start.DateTimeRaw != null)
                    StartdateTime = ConvertDateTime(SourceCalendarItem_Event.Start.DateTimeRaw, SourceCalendarItem_Event.Start.TimeZone ?? SourceCalendarItem.TimeZone);
                else if (SourceCalendarItem_Event.Start.DateTime != null)
                    StartdateTime = ConvertDateTime(SourceCalendarItem_Event.Start.DateTime.Value, SourceCalendarItem_Event.Start.TimeZone ?? SourceCalendarItem.TimeZone);
                else if (SourceCalendarItem_Event.Start.Date != null)
                    StartdateTime = System.Convert.ToDateTime(SourceCalendarItem_Event.Start.Date);

                // The start zone label is the Windows ID of the event's zone. Without one it falls
                // back to the item's zone, and failing that to the machine's local standard time
                // name. Example: "America/New_York" becomes "Eastern Standard Time".
                if (SourceCalendarItem_Event.Start.TimeZone != null)
                {
                    GetTimeZoneId(SourceCalendarItem_Event.Start.TimeZone);
                    DestinationStartTimezone = GetTimeZoneId(SourceCalendarItem_Event.Start.TimeZone);
                }
                else
                    DestinationStartTimezone = (SourceCalendarItem?.TimeZone == null) ? TimeZoneInfo.Local.StandardName : GetTimeZoneId(SourceCalendarItem.TimeZone);


                // The end time follows the same order and zone choice as the start.
                if (SourceCalendarItem_Event.End.DateTimeRaw != null)
                    EndedateTime = ConvertDateTime(SourceCalendarItem_Event.End.DateTimeRaw, SourceCalendarItem_Event.End.TimeZone ?? SourceCalendarItem?.TimeZone);
                else if (SourceCalendarItem_Event.End.DateTime != null)
                    EndedateTime = ConvertDateTime(SourceCalendarItem_Event.End.DateTime.Value, SourceCalendarItem_Event.End.TimeZone ?? SourceCalendarItem?.TimeZone);
                else if (SourceCalendarItem_Event.End.Date != null)
                    EndedateTime = System.Convert.ToDateTime(SourceCalendarItem_Event.End.Date);

                // The end zone label follows the same fallback order as the start zone label.
                if (SourceCalendarItem_Event.End.TimeZone != null)
                {
                    string Windows = GetTimeZoneId(SourceCalendarItem_Event.End.TimeZone);
                    DestinationEndTimezone = GetTimeZoneId(SourceCalendarItem_Event.End.TimeZone);
                }
                else
                    DestinationEndTimezone = (SourceCalendarItem?.TimeZone == null) ? TimeZoneInfo.Local.StandardName : GetTimeZoneId(SourceCalendarItem.TimeZone);
                
                StrBuilder = new StringBuilder();
                StrBuilder.Append("<html xmlns:v=urn:schemas-microsoft-com:vmlxmlns:o=urn:schemas-microsoft-com:office:officexmlns:w=urn:schemas-microsoft-com:office:wordxmlns:m=http://schemas.microsoft.com/office/2004/12/ommlxmlns=http://www.w3.org/TR/REC-html40><head><meta HTTP-EQUIV=\"Content-Type\" Content=\"text-html; charset=utf-8\"></meta>");
                StrBuilder.Append(MaptohtmlTable("Subject:", SourceCalendarItem.ItemName));
                StrBuilder.Append(MaptohtmlTable("Event Start DateTime:", StartdateTime.ToString()));
                StrBuilder.Append(MaptohtmlTable("Event End DateTime:", EndedateTime.ToString()));
                StrBuilder.Append("<style> p.test{margin-top: 0.8cm ;margin-left: 0.8cm ;margin-right: 0.8cm ;}</style></head>");
                StrBuilder.Append("<body><font face=\"Verdana\" size=4>");
                StrBuilder.Append("<p class='test'>");
                StrBuilder.Append("<table style=\"width: 100 % \">");
                StrBuilder.Append("<tr><th>PropertyName</th> <th>Value</th></tr>");
                // Created and Updated are read through .Value and reduced to .Date, so these rows
                // show the day at midnight in the current culture's format, and an event missing
                // either value fails the conversion.
                StrBuilder.Append(MaptohtmlTable("Created DateTime:", SourceCalendarItem_Event.Created.Value.Date.ToString()));
                StrBuilder.Append(MaptohtmlTable("Modified DateTime :", SourceCalendarItem_Event.Updated.Value.Date.ToString()));
                StrBuilder.Append(MaptohtmlTable("Start TimeZone:", DestinationStartTimezone));
                StrBuilder.Append(MaptohtmlTable("End TimeZone:", DestinationEndTimezone));
                StrBuilder.Append(MaptohtmlTable("Organizer Name:", SourceCalendarItem_Event.Organizer?.DisplayName));
                StrBuilder.Append(MaptohtmlTable("Organizer EmailID:", SourceCalendarItem_Event.Organizer?.Email));
                StrBuilder.Append(MaptohtmlTable("Organizer Self:", SourceCalendarItem_Event.Organizer?.Id));
                StrBuilder.Append(MaptohtmlTable("Summary:", SourceCalendarItem_Event.Summary));
                StrBuilder.Append(MaptohtmlTable("Location:", SourceCalendarItem_Event.Location));
                // The Sequence row shows the event's revision counter. A null sequence gives an
                // empty cell.
                StrBuilder.Append(MaptohtmlTable("Sequence:", SourceCalendarItem_Event.Sequence.ToString()));
                // An event counts as all-day when its start has no parsed DateTime. That matches
                // Google's date-only form.
                StrBuilder.Append(MaptohtmlTable("IsAllDay:", ((SourceCalendarItem_Event.Start.DateTime == null) ? "true" : "false")));
                StrBuilder.Append(MaptohtmlTable("Event Link:", SourceCalendarItem_Event?.HtmlLink));
                StrBuilder.Append(MaptohtmlTable("HangoutLink:", SourceCalendarItem_Event?.HangoutLink));
                StrBuilder.Append(MaptohtmlTable("Body:", SourceCalendarItem_Event?.Description));

                #region Atendees
                // Attendees are listed as four parallel rows. Role is REQ-PARTICIPANT unless
                // Optional is true, in which case it is NON-PARTICIPANT. Remove(Length - 1) drops
                // only the last character. Example with two attendees: names "A,B," become "A,B",
                // but emails "a ,b ," become "a ,b " and keep a trailing space, because their
                // separator is " ,".
                if (SourceCalendarItem_Event.Attendees != null && SourceCalendarItem_Event.Attendees.Count() > 0)
                {
                    string AttendeesDisplayNames = null, AttendeesEmailIdID = null, AttendeesStaus = null, AttendType = null;
                    foreach (var item in SourceCalendarItem_Event?.Attendees)
                    {
                        string Attendtype = (item?.Optional != true) ? "REQ-PARTICIPANT" : "NON-PARTICIPANT";
                        AttendeesDisplayNames = AttendeesDisplayNames + item?.DisplayName + ",";
                        AttendeesEmailIdID = AttendeesEmailIdID + item?.Email + " ,";
                        AttendeesStaus = AttendeesStaus + item?.ResponseStatus + " ,";
                        AttendType = AttendType + Attendtype + " ,";
                    }
                    StrBuilder.Append(MaptohtmlTable("event AttendeeCN:", AttendeesDisplayNames.Remove(AttendeesDisplayNames.Length - 1)));
                    StrBuilder.Append(MaptohtmlTable("event AttendeeMailTo:", AttendeesEmailIdID.Remove(AttendeesEmailIdID.Length - 1)));
                    StrBuilder.Append(MaptohtmlTable("event Attendee PartStatus:", AttendeesStaus.Remove(AttendeesStaus.Length - 1)));
                    StrBuilder.Append(MaptohtmlTable("event AttendeeRole:", AttendType.Remove(AttendType.Length - 1)));


                }
                #endregion


                #region Transperancy or ShowAs 
                // Google's "transparent" value means the event does not block time, so it shows as
                // Free. Every other value, and a missing one, shows as Busy.
                if (SourceCalendarItem_Event.Transparency != null)
                {
                    if (SourceCalendarItem_Event.Transparency.ToString().Equals("transparent"))
                        StrBuilder.Append(MaptohtmlTable("Transparency Status:", "Free"));
                    else
                        StrBuilder.Append(MaptohtmlTable("Transparency Status:", "Busy"));
                }
                else
                    StrBuilder.Append(MaptohtmlTable("Transparency Status:", "Busy"));
                #endregion

                #region EventStatus
                if (SourceCalendarItem_Event.Status != null)
                {

                    // Google's status text is lower case, so it is compared with the lower-cased
                    // enum name. Example: "confirmed" matches CONFIRMED and writes "CONFIRMED". An
                    // unrecognised value writes no Status row, while a null status writes an empty
                    // one.
                    if (SourceCalendarItem_Event?.Status == FileSystem.Documents.ICalendar.EventStatus.TENTATIVE.ToString().ToLower())
                        StrBuilder.Append(MaptohtmlTable("Status:", FileSystem.Documents.ICalendar.EventStatus.TENTATIVE.ToString()));
                    else if (SourceCalendarItem_Event.Status == FileSystem.Documents.ICalendar.EventStatus.CANCELLED.ToString().ToLower())
                        StrBuilder.Append(MaptohtmlTable("Status:", FileSystem.Documents.ICalendar.EventStatus.CANCELLED.ToString()));
                    else if (SourceCalendarItem_Event.Status == FileSystem.Documents.ICalendar.EventStatus.CONFIRMED.ToString().ToLower())
                        StrBuilder.Append(MaptohtmlTable("Status:", FileSystem.Documents.ICalendar.EventStatus.CONFIRMED.ToString()));
                }
                else
                    StrBuilder.Append(MaptohtmlTable("Status:", null));
                #endregion

                #region Visibility or Class
                // Google visibility maps as "private" to Private and "public" to Public. Any other
                // value, such as "default" or "confidential", shows as Confidential. A missing
                // value shows as Public.
                if (SourceCalendarItem_Event.Visibility != null)
                {
                    if (SourceCalendarItem_Event.Visibility == "private")
                        StrBuilder.Append(MaptohtmlTable("Visibility Status:", "Private"));
                    else if (SourceCalendarItem_Event.Visibility == "public")
                        StrBuilder.Append(MaptohtmlTable("Visibility Status:", "Public"));
                    else
                        StrBuilder.Append(MaptohtmlTable("Visibility Status:", "Confidential"));
                }
                else
                    StrBuilder.Append(MaptohtmlTable("Visibility Status:", "Public"));
                #endregion

                #region Remainder
                string ReminderMinutesBeforeStart = null;
                var reminder = SourceCalendarItem_Event?.Reminders;
                // Each override reminder adds its own IsReminderOn and minutes pair of rows.
                // Example: overrides of 10 and 30 minutes give "True"/"10 Minutes " and "True"/"30
                // Minutes ". An event without overrides gets a single "False" row.
                if (reminder?.Overrides != null)
                {

                    foreach (var item in reminder?.Overrides)
                    {
                        StrBuilder.Append(MaptohtmlTable("IsReminderOn:", "True"));
                        ReminderMinutesBeforeStart = item?.Minutes + " Minutes ";
                        StrBuilder.Append(MaptohtmlTable("ReminderMinutesBeforeStart:", ReminderMinutesBeforeStart));
                    }
                }
                else
                    StrBuilder.Append(MaptohtmlTable("IsReminderOn:", "False"));
                #endregion

                // Only RRULE lines are described. EXDATE and RDATE entries are skipped. The type
                // row is found by searching the sentence from ParseRRule, which always starts with
                // "Occurs " and the lower-cased frequency. Example: "RRULE:FREQ=WEEKLY;BYDAY=MO"
                // gives "Occurs weekly every Monday starting on ...", and therefore a WEEKLY row.
                // A malformed rule throws inside ParseRRule and ends up in the catch below.
                if (SourceCalendarItem_Event.Recurrence != null)
                {
                    string Recurrence = null;
                    foreach (var Recur in SourceCalendarItem_Event.Recurrence)
                    {
                        if (!Recur.StartsWith("RRULE", StringComparison.OrdinalIgnoreCase))
                            continue;
                        Recurrence = ParseRRule(Recur, StartdateTime, EndedateTime);
                        StrBuilder.Append(MaptohtmlTable("Recurrence:", Recurrence));
                        if (Recurrence.Contains("daily"))
                            StrBuilder.Append(MaptohtmlTable("Recurrence Type:", "DAILY"));
                        if (Recurrence.Contains("weekly"))
                            StrBuilder.Append(MaptohtmlTable("Recurrence Type:", "WEEKLY"));
                        if (Recurrence.Contains("monthly"))
                            StrBuilder.Append(MaptohtmlTable("Recurrence Type:", "MONTHLY"));
                        if (Recurrence.Contains("yearly"))
                            StrBuilder.Append(MaptohtmlTable("Recurrence Type:", "YEARLY"));
                        if (Recurrence.Contains("hourly"))
                            StrBuilder.Append(MaptohtmlTable("Recurrence Type:", "hourly"));
                    }

                }

                #region Attachments
                // Google event attachments are links to files, so no file content is downloaded.
                // Each one becomes a Graph FileAttachment named after the title, whose
                // ContentBytes hold the UTF-8 bytes of the MIME type string. Each FileUrl is shown
                // in its own row. The destination gets a new list, replacing any list it had.
                if (SourceCalendarItem_Event.Attachments?.Count > 0)
                {
                    string AttachmentDriveLink = null;
                    int AttachmentCount = 0;
                    DestinationCalendarItem.Attachments = new List<DocumentItem>();
                    DestinationCalendarItem.HasAttachments = true;
                    for (AttachmentCount = 0; AttachmentCount < SourceCalendarItem_Event.Attachments.Count; AttachmentCount++)
                    {
                        var ContentBytes = new MS365.FileAttachment();
                        ContentBytes.Name = SourceCalendarItem_Event.Attachments[AttachmentCount]?.Title;
                        ContentBytes.ContentBytes = Encoding.UTF8.GetBytes(SourceCalendarItem_Event.Attachments[AttachmentCount]?.MimeType);
                        AttachmentDriveLink = SourceCalendarItem_Event.Attachments[AttachmentCount]?.FileUrl;
                        StrBuilder.Append(MaptohtmlTable("Attachment Drive Link:", AttachmentDriveLink));
                        DocumentItem SourceAttachmentItem = new DocumentItem(null, ContentBytes);
                        DestinationCalendarItem.Attachments.Add(SourceAttachmentItem);
                    }
                }
                #endregion
                HtmlString = StrBuilder.ToString();
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert Calendar item to html", new Error(ErrorCode.PROVIDER_CONVERT_EMAIL_ITEM_ERROR, ex));
            }
            finally
            {
                if (StrBuilder != null)
                    StrBuilder = null;
            }
            return HtmlString;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string ParseRRule(string rRule, DateTime StartDatetime, DateTime EndDatetime)
        {
            // Turns one recurrence line into an English sentence. getElemValue strips the "RRULE:"
            // prefix, and the rest is split on ';' and '=' into a dictionary. Example:
            // "RRULE:FREQ=MONTHLY;BYMONTHDAY=15;COUNT=3" gives "Occurs monthly on the 15th day of
            // each month starting on ... for the next 3  occurrences ". A duplicate key, a part
            // without '=', or a missing FREQ throws to the caller.
            CultureInfo Ccurrent = null;
            StringBuilder RecurrenceBiulder = new StringBuilder();
            string WeekInMonth = null;

            string rrulevalue = rRule;
            DateTime strStartDate = StartDatetime;
            DateTime EndDate = EndDatetime;
            Ccurrent = CultureInfo.CurrentCulture;
            Dictionary<string, string> rrulePartHash = new Dictionary<string, string>();

            foreach (string rulePart in getElemValue(rrulevalue).Split(';'))
            {
                string[] parts = rulePart.Split('=');
                rrulePartHash.Add(parts[0], parts[1]);
            }

            //Occurs daily every day
            RecurrenceBiulder.Append("Occurs " + rrulePartHash["FREQ"].ToLower());
            string byday = string.Empty;

            int count = 0;
            try
            {
                // COUNT is optional. A missing key (KeyNotFoundException) or a non-numeric value
                // both leave count at 0, and then no occurrences phrase is added.
                count = System.Convert.ToInt32(rrulePartHash["COUNT"]);
            }
            catch (Exception)
            {
                count = 0;
            }
            switch (rrulePartHash["FREQ"].ToLower())
            {
                case "daily":
                    {
                        // Daily rules with BYDAY list the weekdays. Seven or more days add
                        // nothing, because parseDayNames returns an empty string for them.
                        if (rrulePartHash.ContainsKey("BYDAY"))
                        {
                            byday = rrulePartHash["BYDAY"];
                            string[] bydays = (byday != null) ? byday.Split(',') : null;
                            RecurrenceBiulder.Append(parseDayNames(bydays));
                        }
                        // UNTIL is detected by searching the whole rule text. When present it
                        // replaces the end time passed in and is written as month name, two-digit
                        // day, two dashes and a four-digit year.
                        if (rrulevalue.Contains("UNTIL"))
                        {
                            EndDate = UntilString(rrulevalue);
                            RecurrenceBiulder.Append(" until " + EndDate.ToString("MMMM-dd--yyyy"));
                        }
                        break;
                    }
                case "weekly":
                    {
                        //Occurs weekly on Monday, Tuesday, Wednesday, Thursday, Friday every 1 week
                        if (rrulePartHash.ContainsKey("BYDAY"))
                        {
                            byday = rrulePartHash["BYDAY"];
                            string[] bydays = (byday != null) ? byday.Split(',') : null;
                            RecurrenceBiulder.Append(parseDayNames(bydays));
                        }
                        if (rrulevalue.Contains("UNTIL"))
                        {
                            EndDate = UntilString(rrulevalue);
                            RecurrenceBiulder.Append(" until " + EndDate.ToString("MMMM-dd--yyyy"));
                        }
                        break;
                    }
                case "monthly":
                    {
                        // BYSETPOS picks the nth weekday, and BYSETPOS wins when both keys exist.
                        // " every " is stripped from the day list. Example: BYSETPOS=2;BYDAY=TU
                        // gives " on the 2nd Tuesday". BYSETPOS=-1;BYDAY=FR gives " on the -1st
                        // Friday", since getDayEnding only looks at the last digit. BYSETPOS
                        // without BYDAY throws KeyNotFoundException.
                        if (rrulePartHash.ContainsKey("BYSETPOS"))
                        {
                            string count1 = getDayEnding(rrulePartHash["BYSETPOS"]);
                            RecurrenceBiulder.Append(" on the " + count1 + " " + parseDayNames(rrulePartHash["BYDAY"].Split(',')).Replace(" every ", ""));
                        }
                        else if (rrulePartHash.ContainsKey("BYMONTHDAY"))
                        {
                            string count1 = getDayEnding(rrulePartHash["BYMONTHDAY"]);
                            RecurrenceBiulder.Append(" on the " + count1 + " day of each month");
                        }
                        if (rrulevalue.Contains("UNTIL"))
                        {
                            EndDate = UntilString(rrulevalue);
                            RecurrenceBiulder.Append(" until " + EndDate.ToString("MMMM-dd--yyyy"));
                        }

                        break;
                    }
                case "yearly":
                    {
                        if (rrulePartHash.ContainsKey("BYMONTH"))
                        {
                            // BYMONTH is turned into a month name of the current culture, e.g. 3
                            // gives "March" in English. Without BYMONTH the yearly phrases end in
                            // " of " with nothing after it.
                            WeekInMonth = Ccurrent.DateTimeFormat.GetMonthName(System.Convert.ToInt32(rrulePartHash["BYMONTH"]));
                        }
                        if (rrulePartHash.ContainsKey("BYSETPOS"))
                        {
                            string count1 = getDayEnding(rrulePartHash["BYSETPOS"]);
                            RecurrenceBiulder.Append(" on the " + count1 + " " + parseDayNames(rrulePartHash["BYDAY"].Split(',')).Replace(" every ", "") + " of " + WeekInMonth);
                        }
                        else if (rrulePartHash.ContainsKey("BYMONTHDAY"))
                        {
                            string count1 = getDayEnding(rrulePartHash["BYMONTHDAY"]);
                            RecurrenceBiulder.Append(" on the " + count1 + " day of " + WeekInMonth);
                        }
                        if (rrulevalue.Contains("UNTIL"))
                        {
                            EndDate = UntilString(rrulevalue);
                            RecurrenceBiulder.Append(" until " + EndDate.ToString("MMMM-dd--yyyy"));
                        }
                        break;
                    }
                case "hourly":
                    {
                        // Hourly rules only move the end time forward by COUNT hours and add no
                        // phrase. Example: COUNT=4 turns an end time of 10:00 into 14:00 for the
                        // closing text. Frequencies not listed in the switch add nothing at this
                        // step.
                        EndDate = EndDate.AddHours(count);
                        break;
                    }


            }
            // Every sentence ends with the start date as dd-MM-yyyy and 12-hour times. The end is
            // given only as a time of day. The occurrences phrase repeats COUNT as written in the
            // rule.
            RecurrenceBiulder.Append(" starting on " + strStartDate.Date.ToString("dd-MM-yyyy") + " at " + strStartDate.ToString("hh:mm:ss tt") + " and ending on " + EndDate.ToString("hh:mm:ss tt"));
            if (count > 0)
                RecurrenceBiulder.Append(" for the next " + rrulePartHash["COUNT"] + "  occurrences ");

            return RecurrenceBiulder.ToString();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private DateTime UntilString(string recRule)
        {
            // Takes the text after "UNTIL=" up to the next ';' and reads its first eight
            // characters as year, month and day. Any "T..Z" time part is ignored, so the result is
            // midnight of that day with Kind Unspecified. A value shorter than eight characters,
            // or a rule without "UNTIL=", makes Substring or Parse throw.
            string until = recRule.Substring(recRule.IndexOf("UNTIL=") + "UNTIL=".Length);
            if (until.Contains(";"))
                until = until.Substring(0, until.IndexOf(';'));
            var year = until.Substring(0, 4);
            var month = until.Substring(4, 2);
            var day = until.Substring(6, 2);
            DateTime EndDate = new DateTime(int.Parse(year), int.Parse(month), int.Parse(day));
            return EndDate;

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string getElemValue(string elem)
        {
            // Returns the text between the first and second ':' with spaces trimmed. Example:
            // "RRULE:FREQ=DAILY" gives "FREQ=DAILY". Input without a colon throws
            // IndexOutOfRangeException.
            return elem.Split(':')[1].Trim();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string getDayName(string day)
        {
            // Maps the two-letter iCalendar weekday codes to English names. Any other text,
            // including codes with an ordinal prefix such as "2TU" or "-1FR", gives an empty
            // string.
            switch (day)
            {
                case "MO":
                    return "Monday";
                case "TU":
                    return "Tuesday";
                case "WE":
                    return "Wednesday";
                case "TH":
                    return "Thursday";
                case "FR":
                    return "Friday";
                case "SA":
                    return "Saturday";
                case "SU":
                    return "Sunday";
                default: return "";
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string parseDayNames(string[] days)
        {
            // Builds " every" followed by the day names, and writes the converted names back into
            // the caller's array. With three or more days, every name but the last gets a comma.
            // With two or more, the last gets " and ". Example: MO,WE,FR gives " every Monday,
            // Wednesday,  and Friday" (two spaces before "and"). SA,SU gives " every Saturday  and
            // Sunday". Seven or more codes return an empty string.
            string output = string.Empty;
            if (days.Length < 7)
            {
                output += " every";
                for (int i = 0; i < days.Length; ++i)
                {
                    days[i] = getDayName(days[i]);

                    if (i == days.Length - 1 && days.Length > 1)
                        days[i] = " and " + days[i];

                    else if (days.Length > 2)
                        days[i] += ",";
                    output = output + " " + days[i];
                }
            }
            return output;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string getDayEnding(string d)
        {

            // Adds an English ordinal suffix based on the last digit, with 11, 12 and 13 kept out
            // of st/nd/rd. The "th" check runs on the already-suffixed string, so it is added only
            // when no suffix was added and the text is one or two characters long. Examples: "1"
            // gives "1st", "11" gives "11th", "22" gives "22nd", "4" gives "4th", "-5" gives
            // "-5th".
            if (d.EndsWith("1") && d != "11")
                d = d + "st";
            if (d.EndsWith("2") && d != "12")
                d = d + "nd";
            if (d.EndsWith("3") && d != "13")
                d = d + "rd";
            if (d.Length < 3)
                d = d + "th";

            return d;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private DateTime ConvertDateTime(object DateTimeObj, String TimeZone)
        {
            // Converts the value to a DateTime and then to UTC. ToUniversalTime treats Local and
            // Unspecified kinds as machine-local time. A null zone returns that UTC value as is.
            // Otherwise the IANA name is mapped to a Windows ID and the time is shifted into that
            // zone. An ID the system does not know throws to the caller.
            DateTime Value = System.Convert.ToDateTime(DateTimeObj).ToUniversalTime();
            string WindowsId = GetTimeZoneId(TimeZone);
            if (TimeZone == null)
                return Value;
            return TimeZoneInfo.ConvertTimeBySystemTimeZoneId(Value, WindowsId);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetTimeZoneId(string TimeZone)
        {
            // Maps an IANA zone name to a Windows ID with TimeZoneConverter. When that mapping
            // throws, for example for a name it does not know,
            // Helper.OslonTimeZoneToSystemTimeZoneName supplies the value instead. A null zone
            // returns null.
            string WindowsId = null;
            try
            {
                if (TimeZone != null)
                    WindowsId = TZConvert.IanaToWindows(TimeZone);
            }
            catch (Exception)
            {
                WindowsId = Helper.OslonTimeZoneToSystemTimeZoneName(TimeZone);
            }
            return WindowsId;
        }
        #endregion

        #region Contact

        /// <summary>
        /// Convert Source Contact to destination contact
        /// </summary>
        /// <param name="SourceContactItem"></param>
        /// <param name="ConverterParam"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override ContactItem Convert(ContactItem SourceContactItem, ConverterParam ConverterParam)
        {
            // Contacts are converted only in HTML mode. Every other destination mode returns null.
            ContactItem DestinationContactItem = null;
            switch (ConverterParam.ModuleSettings.Email.DestinationExportMode)
            {
                case ExportMode.HTML:
                    DestinationContactItem = ContactConversion(SourceContactItem, ConverterParam);
                    break;
            }
            return DestinationContactItem;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private ContactItem ContactConversion(ContactItem SourceContactItem, ConverterParam ConverterParam)
        {
            // The contact is rendered to HTML before the folder lookup. ItemName comes from the
            // source item, so the "(No Name)" fallback and any change GetContactParentFolder makes
            // through the ref argument affect only the lookup. A contact with no group
            // memberships, or whose lookup returns null, is placed under "ROOT".
            global::Google.Apis.PeopleService.v1.Data.Person SourceContactPerson = (global::Google.Apis.PeopleService.v1.Data.Person)SourceContactItem.Item;
            ContactItem DestinationContactItem = null;
            string htmlbody = null;
            try
            {
                htmlbody = GenerateHtmlForContact(SourceContactItem);
                string DisplayName = !string.IsNullOrEmpty(SourceContactItem.ItemName) ? SourceContactItem.ItemName : "(No Name)";
                Folder ParentFolderName = GetContactParentFolder(SourceContactItem, ConverterParam, ref DisplayName);
                DestinationContactItem = new ContactItem(ConverterParam.DestinationEmailID, htmlbody);
                
                // Group membership decides the parent folder of the contact.
                if (SourceContactPerson.Memberships != null && SourceContactPerson.Memberships.Count > 0)
                    DestinationContactItem.ParentItemID = ParentFolderName == null ? "ROOT" : ParentFolderName.DestinationID;
                else
                    DestinationContactItem.ParentItemID = "ROOT";

                DestinationContactItem.ItemDateTime = SourceContactItem.ItemDateTime;
                DestinationContactItem.ItemID = SourceContactItem.ItemID;
                DestinationContactItem.Photobytes = SourceContactItem.Photobytes;
                DestinationContactItem.ItemName = SourceContactItem.ItemName;
            }
            catch(Exception ex)
            {
                throw new ConvertException("Error convert contact item", new Error(ErrorCode.PROVIDER_CONVERT_EMAIL_ITEM_ERROR, ex));
            }
            return DestinationContactItem;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public StringBuilder SetAddressInBody(StringBuilder PropertySetInBody, global::Google.Apis.PeopleService.v1.Data.Address Addresses)
        {
            // Appends an address as plain "Key = value" lines under a dashed heading, for the
            // Missing Properties cell, and returns the same builder. Street and extended address
            // are joined with no separator, and null fields print as nothing after "=".
            PropertySetInBody.AppendLine(" ---------Address---------- ");

            PropertySetInBody.AppendLine("Type = " + Addresses.Type);
            PropertySetInBody.AppendLine("Street = " + Addresses.StreetAddress + Addresses.ExtendedAddress);
            PropertySetInBody.AppendLine("State = " + Addresses.Region);
            PropertySetInBody.AppendLine("City = " + Addresses.City);
            PropertySetInBody.AppendLine("CountryOrRegion = " + Addresses.Country);
            PropertySetInBody.AppendLine("PostalCode = " + Addresses.PostalCode);
            PropertySetInBody.AppendLine("Pobox = " + Addresses.PoBox);
            return PropertySetInBody;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GenerateHtmlForContact(ContactItem SourceContactItem)
        {
            // Renders a Google People contact as an HTML property table. Fields that fit a fixed
            // row go into StrBuilder. Extra phones, events, untyped addresses, PO boxes, URLs and
            // unknown relations are gathered as text lines in stringbuilder1 and written as a
            // final "Missing Properties" row. Any failure, including an invalid country code,
            // becomes a ConvertException.
            string HtmlString = null;
            global::Google.Apis.PeopleService.v1.Data.Person SourceContactItem_Person = (global::Google.Apis.PeopleService.v1.Data.Person)SourceContactItem.Item;
            StringBuilder stringbuilder1 = new StringBuilder(1024);
            StringBuilder StrBuilder = null;
            try
            {
                StrBuilder = new StringBuilder();
                StrBuilder.Append("<html xmlns:v=urn:schemas-microsoft-com:vmlxmlns:o=urn:schemas-microsoft-com:office:officexmlns:w=urn:schemas-microsoft-com:office:wordxmlns:m=http://schemas.microsoft.com/office/2004/12/ommlxmlns=http://www.w3.org/TR/REC-html40><head><meta HTTP-EQUIV=\"Content-Type\" Content=\"text-html; charset=utf-8\"></meta>");
                StrBuilder.Append("<style> p.test{margin-top: 0.8cm ;margin-left: 0.8cm ;margin-right: 0.8cm ;}</style></head>");
                StrBuilder.Append("<body><font face=\"Verdana\" size=4>");
                StrBuilder.Append("<p class='test'>");
                StrBuilder.Append("<table style=\"width: 100 % \">");
                StrBuilder.Append("<tr><th>PropertyName</th> <th>Value</th></tr>");

                // Each name entry writes all eight name rows, so a contact with two names repeats
                // the block.
                for (int i = 0; i < SourceContactItem_Person.Names?.Count; i++)
                {
                    StrBuilder.Append(MaptohtmlTable("GivenName:", SourceContactItem_Person.Names[i]?.GivenName));
                    StrBuilder.Append(MaptohtmlTable("MiddleName:", SourceContactItem_Person.Names[i]?.MiddleName));
                    StrBuilder.Append(MaptohtmlTable("Title:", SourceContactItem_Person.Names[i]?.HonorificPrefix));
                    StrBuilder.Append(MaptohtmlTable("Surname:", SourceContactItem_Person.Names[i]?.FamilyName));
                    StrBuilder.Append(MaptohtmlTable("Generation:", SourceContactItem_Person.Names[i]?.HonorificSuffix));
                    StrBuilder.Append(MaptohtmlTable("Phonetic Given Name:", SourceContactItem_Person.Names[i]?.PhoneticGivenName));
                    StrBuilder.Append(MaptohtmlTable("Phonetic Middle:", SourceContactItem_Person.Names[i]?.PhoneticMiddleName));
                    StrBuilder.Append(MaptohtmlTable("Phonetic Family Name:", SourceContactItem_Person.Names[i]?.PhoneticFamilyName));
                }
                // Only the first organization is shown. A contact with none still gets empty
                // company, job title and department rows.
                if (SourceContactItem_Person.Organizations?.Count > 0)
                {
                    StrBuilder.Append(MaptohtmlTable("CompanyName:", SourceContactItem_Person.Organizations?[0]?.Name));
                    StrBuilder.Append(MaptohtmlTable("JobTitle:", SourceContactItem_Person.Organizations?[0]?.Title));
                    StrBuilder.Append(MaptohtmlTable("Department:", SourceContactItem_Person.Organizations?[0]?.Department));
                }
                else
                {
                    StrBuilder.Append(MaptohtmlTable("CompanyName:", null));
                    StrBuilder.Append(MaptohtmlTable("JobTitle:", null));
                    StrBuilder.Append(MaptohtmlTable("Department:", null));
                }
                if (SourceContactItem_Person.PhoneNumbers != null)
                {
                    String HomePhones = null;
                    String BusinessPhones = null;
                    String MobilePhones = null;
                    foreach (var item in SourceContactItem_Person.PhoneNumbers)
                    {
                        // Only the exact labels "Home", "Work" and "Mobile" have columns. Every
                        // other label, and a phone with no label ("No Label = ..."), goes to
                        // Missing Properties.
                        if (item.FormattedType != null)
                        {
                            switch (item.FormattedType)
                            {
                                case "Home":
                                    {
                                        // Count() counts characters of the accumulated string, so
                                        // a column takes one number and later ones overflow.
                                        // Example: a first Home phone "12345" makes HomePhones
                                        // "12345," (six characters), so a second Home phone is
                                        // written as "Home = ..." to Missing Properties. A null
                                        // first value leaves "," (one character), so the next
                                        // value is still added.
                                        if (HomePhones == null || HomePhones?.Count() < 2)
                                            HomePhones = HomePhones + item?.Value + ",";
                                        else
                                            stringbuilder1.AppendLine(item?.FormattedType + " = " + item?.Value);
                                        break;
                                    }
                                case "Work":
                                    if (BusinessPhones == null || BusinessPhones?.Count() < 2)
                                        BusinessPhones = BusinessPhones + item?.Value + ",";
                                    else
                                        stringbuilder1.AppendLine(item?.FormattedType + " = " + item?.Value);
                                    break;
                                case "Mobile":
                                    if (MobilePhones == null || MobilePhones?.Count() < 2)
                                        MobilePhones = MobilePhones + item?.Value + ",";
                                    else
                                        stringbuilder1.AppendLine(item?.FormattedType + " = " + item?.Value);
                                    break;
                                default:
                                    stringbuilder1.AppendLine(item?.FormattedType + " = " + item?.Value);
                                    break;
                            }
                        }
                        else
                            stringbuilder1.AppendLine("No Label = " + item?.Value);
                    }
                    StrBuilder.Append(MaptohtmlTable("HomePhones:", HomePhones));
                    StrBuilder.Append(MaptohtmlTable("BusinessPhones:", BusinessPhones));
                    StrBuilder.Append(MaptohtmlTable("MobilePhone:", MobilePhones));
                }

                string EmailAddress = string.Empty;
                // All email addresses go into one cell, each followed by " ;". Example: two
                // addresses give "a ;b ;".
                for (int emai = 0; emai < SourceContactItem_Person.EmailAddresses?.Count; emai++)
                {
                    EmailAddress = EmailAddress + SourceContactItem_Person.EmailAddresses[emai]?.Value + " ;";
                }
                StrBuilder.Append(MaptohtmlTable("EmailAddresses:", EmailAddress));
                if (SourceContactItem_Person.Nicknames?.Count > 0)
                {
                    // When several nicknames exist, only the last one is shown.
                    StrBuilder.Append(MaptohtmlTable("NickName:", SourceContactItem_Person?.Nicknames[SourceContactItem_Person.Nicknames.Count - 1]?.Value));
                }
                else
                    StrBuilder.Append(MaptohtmlTable("NickName:", null));

                DateTime Date = DateTime.MinValue;
                // A birthday with no year or year 0 is shown as Month/Day, e.g. "7/4". A null date
                // shows "/". With a year present a DateTime is built and shown with the culture's
                // date and midnight time. A month or day out of range throws into the catch.
                if (SourceContactItem_Person.Birthdays?.Count > 0 && !(SourceContactItem_Person.Birthdays[0]?.Date?.Year > 0))
                    StrBuilder.Append(MaptohtmlTable("Birthday:", SourceContactItem_Person.Birthdays[0]?.Date?.Month + "/" + SourceContactItem_Person.Birthdays[0]?.Date?.Day));
                else if (SourceContactItem_Person.Birthdays?.Count > 0)
                {
                    Date = new DateTime((int)SourceContactItem_Person?.Birthdays?[0]?.Date?.Year, (int)SourceContactItem_Person?.Birthdays?[0]?.Date?.Month, (int)SourceContactItem_Person?.Birthdays?[0]?.Date?.Day);
                    StrBuilder.Append(MaptohtmlTable("Birthday:", Date.Date.ToString()));
                }
                else
                    StrBuilder.Append(MaptohtmlTable("Birthday:", null));
                if (SourceContactItem_Person.Events?.Count > 0)
                {
                    foreach (var item in SourceContactItem_Person?.Events)
                    {
                        // Typed contact events go to Missing Properties as M/D/Y, using the
                        // numbers exactly as stored. Events without a type are skipped.
                        if (item.Type != null)
                            stringbuilder1.AppendLine(item.Type + " = " + item.Date.Month + "/" + item.Date.Day + "/" + item.Date.Year);
                    }

                }
                if (SourceContactItem_Person.Addresses != null)
                {
                    foreach (var item in SourceContactItem_Person?.Addresses)
                    {
                        // A country code is turned into its English region name with RegionInfo,
                        // and the name is written back into the source address object before any
                        // row is built. An unknown code makes RegionInfo throw, which fails the
                        // whole contact.
                        if (item?.CountryCode != null)
                        {
                            RegionInfo myRI1 = new RegionInfo(((item.CountryCode)));
                            item.Country = myRI1.EnglishName;
                        }
                        // Only the lower-case types "work", "home" and "other" get fixed address
                        // rows. Any other or missing type is written to Missing Properties through
                        // SetAddressInBody. A PO box is written only to Missing Properties.
                        switch (item?.Type)
                        {
                            case "work":
                                StrBuilder.Append(MaptohtmlTable("BusinessAddress:-", null));
                                StrBuilder.Append(MaptohtmlTable("AddressStreet:", item.StreetAddress + item.ExtendedAddress));
                                StrBuilder.Append(MaptohtmlTable("AddressState:", item.Region));
                                StrBuilder.Append(MaptohtmlTable("AddressCity", item.City));
                                StrBuilder.Append(MaptohtmlTable("AddressCountryOrRegion:", item.Country));
                                StrBuilder.Append(MaptohtmlTable("AddressPostalCode:", item.PostalCode));
                                if (!string.IsNullOrEmpty(item.PoBox))
                                    stringbuilder1.AppendLine("Pobox = " + item.PoBox);
                                break;
                            case "home":
                                StrBuilder.Append(MaptohtmlTable("HomeAddress:-", null));
                                StrBuilder.Append(MaptohtmlTable("AddressStreet:", item.StreetAddress + item.ExtendedAddress));
                                StrBuilder.Append(MaptohtmlTable("AddressState:", item.Region));
                                StrBuilder.Append(MaptohtmlTable("AddressCity:", item.City));
                                StrBuilder.Append(MaptohtmlTable("AddressCountryOrRegion:", item.Country));
                                StrBuilder.Append(MaptohtmlTable("AddressPostalCode:", item.PostalCode));
                                if (!string.IsNullOrEmpty(item.PoBox))
                                    stringbuilder1.AppendLine("Pobox = " + item.PoBox);
                                break;
                            case "other":
                                StrBuilder.Append(MaptohtmlTable("OtherAddress:-", null));
                                StrBuilder.Append(MaptohtmlTable("AddressStreet:", item.StreetAddress + item.ExtendedAddress));
                                StrBuilder.Append(MaptohtmlTable("AddressState:", item.Region));
                                StrBuilder.Append(MaptohtmlTable("AddressCity:", item.City));
                                StrBuilder.Append(MaptohtmlTable("AddressCountryOrRegion:", item.Country));
                                StrBuilder.Append(MaptohtmlTable("AddressPostalCode:", item.PostalCode));
                                if (!string.IsNullOrEmpty(item.PoBox))
                                    stringbuilder1.AppendLine("Pobox = " + item.PoBox);
                                break;
                            default:
                                stringbuilder1 = SetAddressInBody(stringbuilder1, item);
                                break;
                        }
                    }
                }
                else
                {

                    // Without any address list the table still gets empty business, home and other
                    // blocks, so every exported contact page shows the same address rows.
                    StrBuilder.Append(MaptohtmlTable("BusinessAddress:-", null));
                    StrBuilder.Append(MaptohtmlTable("AddressStreet:", null));
                    StrBuilder.Append(MaptohtmlTable("AddressState:", null));
                    StrBuilder.Append(MaptohtmlTable("AddressCity", null));
                    StrBuilder.Append(MaptohtmlTable("AddressCountryOrRegion:", null));
                    StrBuilder.Append(MaptohtmlTable("AddressPostalCode:", null));
                    StrBuilder.Append(MaptohtmlTable("HomeAddress:-", null));
                    StrBuilder.Append(MaptohtmlTable("AddressStreet:", null));
                    StrBuilder.Append(MaptohtmlTable("AddressState:", null));
                    StrBuilder.Append(MaptohtmlTable("AddressCity:", null));
                    StrBuilder.Append(MaptohtmlTable("AddressCountryOrRegion:", null));
                    StrBuilder.Append(MaptohtmlTable("AddressPostalCode:", null));
                    StrBuilder.Append(MaptohtmlTable("OtherAddress:-", null));
                    StrBuilder.Append(MaptohtmlTable("AddressStreet:", null));
                    StrBuilder.Append(MaptohtmlTable("AddressState:", null));
                    StrBuilder.Append(MaptohtmlTable("AddressCity:", null));
                    StrBuilder.Append(MaptohtmlTable("AddressCountryOrRegion:", null));
                    StrBuilder.Append(MaptohtmlTable("AddressPostalCode:", null));
                }
                string ImAddress = string.Empty;
                string chat = string.Empty;
                for (int im = 0; im < SourceContactItem_Person.ImClients?.Count; im++)
                {
                    // The first IM client fills the ImAddresses row. The others are joined into
                    // chat. A Chat row is appended on every pass, so with three clients the Chat
                    // rows read "", "x ;" and "x ;y ;".
                    if (im == 0)
                    {
                        if (im == 0)
                            ImAddress = ImAddress + SourceContactItem_Person.ImClients[im]?.Username + " " + SourceContactItem_Person.ImClients[im]?.FormattedProtocol + " ;";
                        StrBuilder.Append(MaptohtmlTable("ImAddresses:", ImAddress));
                    }
                    else
                        chat = chat + SourceContactItem_Person?.ImClients[im]?.Username + " " + SourceContactItem_Person.ImClients[im]?.FormattedProtocol + " ;";
                    StrBuilder.Append(MaptohtmlTable("Chat:", chat));
                }
                if (SourceContactItem_Person?.Urls != null)
                {
                    String HomePage = null;
                    foreach (var item in SourceContactItem_Person?.Urls)
                    {
                        {
                            // HomePage is only read here, so each url of type "work" gets its own
                            // BusinessHomePage row. Urls of other types are written to Missing
                            // Properties as "Url type = value".
                            if (item.Type == "work")
                            {
                                if (HomePage == null)
                                    StrBuilder.Append(MaptohtmlTable("BusinessHomePage:", item?.Value));
                                else
                                    stringbuilder1.AppendLine("Url " + item?.Type + " = " + item?.Value);
                            }

                            else
                                stringbuilder1.AppendLine("Url " + item?.Type + " = " + item?.Value);
                        }
                    }

                }
                else
                    StrBuilder.Append(MaptohtmlTable("BusinessHomePage:", null));
                String Child = String.Empty;
                // Known relation types each get their own row. Children are gathered into one
                // comma-ended list. Child starts empty and is never null, so a Children row
                // appears whenever the contact has any relation. Unknown types go to Missing
                // Properties.
                if (SourceContactItem_Person.Relations?.Count > 0)
                {

                    foreach (var item in SourceContactItem_Person?.Relations)
                    {
                        switch (item?.Type)
                        {
                            case "spouse":
                                {
                                    StrBuilder.Append(MaptohtmlTable("SpouseName:", item?.Person));
                                    break;
                                }
                            case "child":
                                {
                                    List<string> Childist = new List<string>();
                                    Childist.Add(item?.Person);
                                    Child = Child + item?.Person + ",";
                                    break;
                                }
                            case "mother":
                                {
                                    StrBuilder.Append(MaptohtmlTable("Mother:", item?.Person));
                                    break;
                                }
                            case "father":
                                {
                                    StrBuilder.Append(MaptohtmlTable("Father:", item?.Person));
                                    break;
                                }
                            case "brother":
                                {
                                    StrBuilder.Append(MaptohtmlTable("Brother:", item?.Person));
                                    break;
                                }
                            case "sister":
                                {
                                    StrBuilder.Append(MaptohtmlTable("Sister:", item?.Person));
                                    break;
                                }
                            case "parent":
                                {
                                    StrBuilder.Append(MaptohtmlTable("Parent:", item?.Person));
                                    break;
                                }
                            case "friend":
                                {
                                    StrBuilder.Append(MaptohtmlTable("Friend:", item?.Person));
                                    break;
                                }
                            case "relative":
                                {
                                    StrBuilder.Append(MaptohtmlTable("Relative:", item?.Person));
                                    break;
                                }
                            case "domesticPartner":
                                {
                                    StrBuilder.Append(MaptohtmlTable("DomesticPartner:", item?.Person));
                                    break;
                                }
                            case "manager":
                                {
                                    StrBuilder.Append(MaptohtmlTable("Manager:", item?.Person));
                                    break;
                                }
                            case "assistant":
                                {
                                    StrBuilder.Append(MaptohtmlTable("Assistant:", item?.Person));
                                    break;
                                }
                            case "referredBy":
                                {
                                    StrBuilder.Append(MaptohtmlTable("ReferredBy:", item?.Person));
                                    break;
                                }
                            case "partner":
                                {
                                    StrBuilder.Append(MaptohtmlTable("Partner:", item?.Person));
                                    break;
                                }
                            default:
                                {
                                    stringbuilder1.AppendLine(item?.Type + " = " + item?.Person);
                                    break;
                                }
                        }

                    }

                    if (Child != null)
                        StrBuilder.Append(MaptohtmlTable("Children:", Child));
                }
                if (SourceContactItem_Person?.UserDefined != null)
                {
                    foreach (var item in SourceContactItem_Person?.UserDefined)
                    {
                        // Each user-defined field becomes its own CustomField row in the form "key
                        // : value".
                        StrBuilder.Append(MaptohtmlTable("CustomField:", (item?.Key + " : " + item?.Value)));
                    }

                }
                else
                    StrBuilder.Append(MaptohtmlTable("CustomField:", null));
                if (SourceContactItem_Person?.SipAddresses != null)
                {
                    string InternetCallList = string.Empty;
                    // The SIP list grows one entry per pass, and a row is written each time.
                    // Example: two addresses give rows "s1 : t1," and "s1 : t1,s2 : t2,".
                    foreach (var item in SourceContactItem_Person?.SipAddresses)
                    {
                        InternetCallList = InternetCallList + item?.Value + " : " + item?.FormattedType + ",";
                        StrBuilder.Append(MaptohtmlTable("InternetCall:", InternetCallList));
                    }
                }
                else
                    StrBuilder.Append(MaptohtmlTable("InternetCall:", null));
                // Only the first biography is used as Personal Notes.
                if (SourceContactItem_Person.Biographies != null)
                    StrBuilder.Append(MaptohtmlTable("Personal Notes:", SourceContactItem_Person.Biographies[0]?.Value));
                else
                    StrBuilder.Append(MaptohtmlTable("Personal Notes:", null));
                String sp = System.Environment.NewLine;
                // The gathered extra lines follow a dashed heading in one cell. MaptohtmlTable
                // encodes them, so any markup inside the values is shown as text.
                StrBuilder.Append(MaptohtmlTable("Missing Properties:", sp + "--------------------------------" + sp + " Missing Properties " + sp + sp + stringbuilder1));
                StrBuilder.Append("</tr>");

                HtmlString = StrBuilder.ToString();
            }
            catch(Exception ex)
            {
                throw new ConvertException("Error convert contact item to html", new Error(ErrorCode.PROVIDER_CONVERT_EMAIL_ITEM_ERROR, ex));
            }
            return HtmlString;
        }
        #endregion
        #region Common

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string MaptohtmlTable(String Propertyname, String PropertyValue)
        {
            // Builds one two-column table row. The property name is inserted as is, so callers
            // pass fixed labels, while the value is HTML-encoded. Example: ("Subject:", "a<b")
            // shows "a&lt;b". A null or empty value gives an empty cell.
            StringBuilder StrBuilder = new StringBuilder();
            StrBuilder.Append("<tr><td style = 'vertical-align:top;'><b>" + Propertyname + "</b> <br></td>");
            StrBuilder.Append("<td><span style='max-width:700px;word-wrap:break-word;'><dt><p>" + System.Net.WebUtility.HtmlEncode(PropertyValue) + "</p></dt></span></td>");
            return StrBuilder.ToString();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetDateTime(string DateTime)
        {
            // Finds a date-time inside header-like text and returns the first match, trying three
            // layouts in order. The first is "Day Mon d hh:mm:ss yyyy", the second "Day, d Mon
            // yyyy hh:mm:ss", and the third the same without the weekday. Seconds may carry up to
            // three fraction digits, and zone offsets are not captured. When nothing matches,
            // Match.Value is empty, so an empty string is returned.
            string GetDateTime = null;
            string sDayOfWeek = "(Mon|Tue|Wed|Thu|Fri|Sat|Sun)";
            string sMonthName = "(Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec)";
            string sDay = "(0?[1-9]|[12][0-9]|3[01])";
            string sTime = "[0-9]{2}:[0-9]{2}:[0-9]{2}(\\.[0-9]{1,3})?";
            string sYear = @"\d{4}";
            string sDate1 = sDayOfWeek + @"\s" + sMonthName + @"\s" + sDay + @"\s" + sTime + @"\s" + sYear;
            // The "+" applies to the weekday group, so repeated weekday names before the comma are
            // also accepted. Text that fits both this layout and the third takes this one, because
            // it is tried first.
            string sDate2 = sDayOfWeek + @"+,\s" + sDay + @"\s" + sMonthName + @"\s" + sYear + @"\s" + sTime;
            string sDate3 = sDay + @"\s" + sMonthName + @"\s" + sYear + @"\s" + sTime;

            if (Regex.IsMatch(DateTime, sDate1, RegexOptions.Multiline))
                GetDateTime = Regex.Match(DateTime, sDate1)?.Value;
            if (String.IsNullOrEmpty(GetDateTime))
                GetDateTime = Regex.Match(DateTime, sDate2)?.Value;
            if (String.IsNullOrEmpty(GetDateTime))
                GetDateTime = Regex.Match(DateTime, sDate3)?.Value;
            return GetDateTime;
        }
        #endregion
    }
}
