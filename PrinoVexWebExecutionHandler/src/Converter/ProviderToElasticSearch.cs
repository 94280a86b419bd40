/*
 * Converts mailbox folders and raw MIME messages from a source provider into PrinoVex indexer
 * items, and renders calendar recurrence as readable text. Folder conversion resolves a parent
 * through HandlerHelper, falls back to a ROOT folder, and normalizes the path toward two
 * backslashes, the destination mailbox address, then the rest. Message conversion parses MIME
 * bytes with Chilkat, copies headers, addresses and bodies onto a MailItem, and gathers
 * attachments from three sources: regular attachments, related parts and attached messages.
 * Embedded .eml, .emlx and .msg files and attached messages are parsed again through
 * SetPropertiesFromMimeContent, so nesting recurses. Each nested MailItem is appended to its
 * parent's Attachments list.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PrinoVex.Web.Common;
using TORTEZA.SysMessagingItems;
using PrinoVex.Forensic.IndexerItems;
using FI = PrinoVex.Forensic.IndexerItems;
using FolderItem = PrinoVex.Web.Common.FolderItem;
using FolderType = PrinoVex.Web.Common.FolderType;
using Importance = Microsoft.Exchange.WebServices.Data.Importance;
using CalendarItem = PrinoVex.Forensic.IndexerItems.CalendarItem;
using Folder = PrinoVex.Web.DataProvider.Model.Resource.Folder;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// Extends ProviderToGoogle and overrides its folder conversion; the other members are public
    /// or protected helpers for mail and calendar items, plus private helpers.
    /// </summary>
    public class ProviderToElasticSearch : ProviderToGoogle
    {

        #region Folder Item Migration        

        /// <summary>
        /// Builds the indexer folder for one source folder and wraps it in a FolderItem addressed
        /// to the destination mailbox.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem Convert(FolderItem FolderItem, ConverterParam ConverterParam)
        {
            // The stored name falls back to "/" for an empty source name, but the path built below
            // still uses the raw ItemName, so an unnamed folder's path ends in a bare backslash.
            var FolderName = string.IsNullOrEmpty(FolderItem.ItemName) ? "/" : FolderItem.ItemName;
            Folder FolderDestination = null;
            string FolderDestinationPath = null;

            var DestinationItem = new FI.FolderItem
            {
                ID = FolderItem.ItemID,
                Name = FolderName
            };

            //Gamil root Folder does not have a name, but we are using "/" to FolderName
            FolderDestination = HandlerHelper.GetEmailDestinationParentFolder(FolderItem, ConverterParam);

            // if is root then point it to ROOT
            if (FolderDestination == null)
            {
                FolderDestination = GetFolder("ROOT", ConverterParam);
            }
            else
            {
                // The path is the parent's destination path, a backslash and the raw name, e.g.
                // parent path \Inbox and name Work give \Inbox\Work.
                FolderDestinationPath = HandlerHelper.GetFolderDestinationPath(FolderDestination) + "\\" + FolderItem.ItemName;

                // Mail folders whose combined path exceeds MaxPathLength are re-parented under
                // ROOT, while the path string keeps its computed value. When ModuleSettings is
                // null the lifted comparison is false, so no limit applies.
                if(FolderDestinationPath.Length > ConverterParam.ModuleSettings?.Document.MaxPathLength && FolderItem.FolderType == FolderType.MailFolder)
                    FolderDestination = GetFolder("ROOT", ConverterParam);
            }

            // A null path means no parent was found, so item Work becomes \Work, which
            // NormalizeFolderPath turns into \\<destination address>\Work.
            DestinationItem.FolderPath = NormalizeFolderPath(FolderDestinationPath ?? ("\\" + FolderItem.ItemName), ConverterParam.DestinationEmailID);
            // Only a null destination yields the literal "ROOT" parent and the top-level folder type.
            DestinationItem.ParentFolderID = FolderDestination == null ? "ROOT" : FolderDestination.DestinationID;
            DestinationItem.FolderType = FolderDestination == null ? FI.FolderType.TopLevelContainer : FI.FolderType.NormalFolder;

            // The result carries the destination mailbox and indexer folder; ItemID and FolderType
            // stay those of the source, and ParentItemID mirrors the resolved parent.
            return new FolderItem(ConverterParam.DestinationEmailID, DestinationItem)
            {
                ItemID = FolderItem.ItemID,
                FolderType = FolderItem.FolderType,
                ItemName = FolderName,
                ParentItemID = DestinationItem.ParentFolderID,
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string NormalizeFolderPath(string FolderPath, string UserEmailID)
        {
            var FolderPathCopy = FolderPath;

            if (FolderPathCopy.IndexOf(@"\\" + UserEmailID) == 0 && FolderPathCopy.StartsWith(@"\\" + UserEmailID))
                return FolderPathCopy;
            else if (FolderPathCopy.IndexOf(@"\" + UserEmailID) == 0 && FolderPathCopy.StartsWith(@"\" + UserEmailID))
                return @"\" + FolderPathCopy;
            else if (FolderPathCopy.IndexOf(UserEmailID ?? "") == 0 && FolderPathCopy.StartsWith(UserEmailID ?? ""))
                return @"\\" + FolderPathCopy;
            else if (FolderPathCopy.IndexOf("\\\\") == 0 & !FolderPathCopy.StartsWith(@"\\" + UserEmailID))
            {
                var value = FolderPathCopy.Substring(1);
                return @"\\" + UserEmailID + value;
            }
            else if (FolderPathCopy.IndexOf("\\") == 0 && !FolderPathCopy.StartsWith(@"\" + UserEmailID))
                return @"\\" + UserEmailID + FolderPathCopy;
            else if (FolderPathCopy.IndexOf("\\\\") != 0 && !FolderPathCopy.StartsWith(@"\\" + UserEmailID))
                return @"\\" + UserEmailID + @"\" + FolderPathCopy;
            else
                return FolderPathCopy;
        }

        #endregion

        #region Mail Item migration

        /// <summary>
        /// Parses raw MIME bytes, overwrites the given MailItem's header, address, body and
        /// attachment fields, and returns the same instance. GetAttachment calls it for embedded
        /// messages, so it recurses once per nesting level.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MailItem SetPropertiesFromMimeContent(MailItem MailItem, byte[] MimeContent)
        {
            var ChilkatMail = new Chilkat.Email();
            ChilkatMail.SetFromMimeBytes(MimeContent);

            MailItem.Subject = ChilkatMail.Subject;
            MailItem.Size = ChilkatMail.Size;
            // Creation, sent and received times all take the same Date value.
            MailItem.CreationTime = ChilkatMail.EmailDate;
            MailItem.SentOn = ChilkatMail.EmailDate;
            MailItem.ReceivedDateTime = ChilkatMail.EmailDate;
            MailItem.TransportMessageHeader = ChilkatMail.Header;
            // Angle brackets are stripped from both ends, so <abc@host> becomes abc@host; the
            // null-conditional keeps a null header value null.
            MailItem.InternetMessageID = ChilkatMail.GetHeaderField("Message-Id")?.Trim(new char[] { '<', '>' });
            MailItem.Importance = (int)GetImportancePriority(ChilkatMail.GetHeaderField("X-Priority"));
            // Recipients are joined by commas through GetNumProperty, using Chilkat's count and
            // index accessors.
            MailItem.To = GetNumProperty(ChilkatMail.NumTo, ChilkatMail.GetToAddr);
            MailItem.CC = GetNumProperty(ChilkatMail.NumCC, ChilkatMail.GetCcAddr);
            MailItem.BCC = GetNumProperty(ChilkatMail.NumBcc, ChilkatMail.GetBccAddr);
            MailItem.MailFrom = ChilkatMail.FromAddress;
            MailItem.SenderEmailAddress = ChilkatMail.FromAddress;
            MailItem.SenderName = ChilkatMail.FromName;
            MailItem.ReplyTo = ChilkatMail.ReplyTo;
            MailItem.XMailer = ChilkatMail.Mailer;
            // IsAttach checks the same three kinds that GetAttachment walks, one item per index,
            // so it is true exactly when NAttachments is non-empty.
            MailItem.IsAttach = ChilkatMail.NumAttachments > 0 || ChilkatMail.NumRelatedItems > 0 || ChilkatMail.NumAttachedMessages > 0;
            MailItem.NAttachments = GetAttachment(MailItem, ChilkatMail);
            MailItem.AttachmentCount = MailItem.NAttachments.Count();

            // Only one body field is filled: HTML when present, otherwise plain text. BodyFormat
            // below records which one, 2 for HTML and 1 for plain.
            if (ChilkatMail.HasHtmlBody())
                MailItem.HTMLBody = ChilkatMail.GetHtmlBody();
            else
                MailItem.Body = ChilkatMail.GetPlainTextBody();

            MailItem.BodyFormat = ChilkatMail.HasHtmlBody() ? 2 : 1;
            MailItem.m_objIPMClassType = IPMClassType.eMessage;

            return MailItem;
        }

        /// <summary>
        /// Maps an X-Priority header to an Exchange Importance. Lowercasing and removing spaces
        /// lets "1 (Highest)" match "1(highest)". Values 1–2 give High and 4–5 give Low; 3, unknown
        /// text or a null header give Normal, because a switch on a null string takes the default
        /// branch.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Importance GetImportancePriority(string Priority)
        {
            Priority = Priority?.ToLower()?.Replace(" ", "");

            switch (Priority)
            {
                case "1(highest)":
                case "1":
                case "highest":
                case "2(high)":
                case "2":
                case "high":
                    return Importance.High;
                case "4(low)":
                case "4":
                case "low":
                case "5(lowest)":
                case "5":
                case "lowest":
                    return Importance.Low;
                default:
                    return Importance.Normal;
            }
        }

        /// <summary>
        /// Joins NumberOfItem values from the indexed getter with commas. For a and b the loop
        /// builds "a,b," and the trim removes the trailing comma; zero items give an empty string.
        /// Trim also drops leading commas, e.g. when the first value is empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetNumProperty(int NumberOfItem, Func<int, string> GetPropertyItem)
        {
            string Result = "";
            for (int i = 0; i < NumberOfItem; i++)
                Result += GetPropertyItem.Invoke(i) + ',';
    
            return Result.Trim(',');
        }

        /// <summary>
        /// Collects AttachmentItems in three passes, in order: regular attachments, related parts,
        /// then attached messages. Embedded messages are also added as MailItems to
        /// MailItem.Attachments, which is created on first need.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<AttachmentItem> GetAttachment(MailItem MailItem, Chilkat.Email ChilkatMail)
        {
            var PlaceHolder = "_";
            // Incremented only for nameless attachments, so they are named Untitled-1, Untitled-2
            // and so on, whatever their index.
            var PayloadIndex = 1;
            var Attachment = new AttachmentItem();
            var AllAttachments = new List<AttachmentItem>();

            for (int i = 0; i < ChilkatMail.NumAttachments; i++)
            {
                Attachment = InitializeAttachment(MailItem.m_objMailID, MailItem.m_objMailID.m_strMailID);
                Attachment.DisplayName = Attachment.FileName = string.IsNullOrEmpty(ChilkatMail.GetAttachmentFilename(i)) ? $"Untitled-{PayloadIndex++}" : ChilkatMail.GetAttachmentFilename(i);
                Attachment.ContentID = ChilkatMail.GetAttachmentContentID(i);
                Attachment.FileSize = ChilkatMail.GetAttachmentSize(i);
                Attachment.Extension = Path.GetExtension(Attachment.FileName ?? string.Empty);
                Attachment.AsArray = ChilkatMail.GetAttachmentData(i);

                // Data holds the Base64 text of the bytes, and the nested-message parsing below
                // decodes it again.
                if (Attachment.AsArray != null)
                    Attachment.Data = System.Convert.ToBase64String(Attachment.AsArray);

                if (Attachment.Extension.ToLower() == ".eml" || Attachment.Extension.ToLower() == ".emlx" || Attachment.Extension.ToLower() == ".msg")
                {
                    // An embedded message file gets a MailItem whose mail ID is the attachment ID
                    // and whose folder ID is a fresh GUID, which is copied to the attachment as
                    // MailFolderID.
                    var nestedMailItem = new MailItem() { m_objMail_ID = new MailID { m_strMailID = Attachment.ID, m_objFolderID = new FolderID() { m_strFolderID = Guid.NewGuid().ToString() } } };

                    Attachment.MailFolderID = nestedMailItem.m_objMailID.m_objFolderID.m_strFolderID;

                    if (Attachment.Extension.ToLower() == ".msg")
                    {
                        // MAPI .msg bytes are converted to EML with Aspose, so Data holds MIME
                        // that Chilkat can parse; .eml and .emlx bytes are parsed as stored.
                        var message = Aspose.Email.Mapi.MapiMessage.FromStream(new MemoryStream(Attachment.AsArray));
                        var EmlMemoryStream = new MemoryStream();
                        message.Save(EmlMemoryStream, new Aspose.Email.EmlSaveOptions(Aspose.Email.MailMessageSaveType.EmlFormat));
                        Attachment.Data = System.Convert.ToBase64String(EmlMemoryStream.ToArray());
                    }

                    SetPropertiesFromMimeContent(nestedMailItem, System.Convert.FromBase64String(Attachment.Data));

                    nestedMailItem.IsEmbedded = true;

                    if (MailItem.Attachments == null)
                        MailItem.Attachments = new ArrayList();

                    MailItem.Attachments.Add(nestedMailItem);
                    // The nested ID concatenates the folder GUID string and the numeric attachment
                    // ID string.
                    nestedMailItem.ID = Attachment.MailFolderID + Attachment.ID;
                }
                else
                    Attachment.IsEmbeded = false;

                AllAttachments.Add(Attachment);
            }

            for (int i = 0; i < ChilkatMail.NumRelatedItems; i++)
            {
                Attachment = InitializeAttachment(MailItem.m_objMailID, MailItem.m_objMailID.m_strMailID);
                Attachment.FileName = Attachment.DisplayName = ChilkatMail.GetRelatedFilename(i);
                Attachment.ContentID = ChilkatMail.GetRelatedContentID(i);
                Attachment.AsArray = ChilkatMail.GetRelatedData(i);
                // Size is the byte length of the related data, or 0 when there is none.
                Attachment.FileSize = Attachment.AsArray?.Length ?? 0;
                Attachment.Extension = Path.GetExtension(Attachment.FileName ?? string.Empty);

                if (Attachment.AsArray != null)
                    Attachment.Data = System.Convert.ToBase64String(Attachment.AsArray);

                // A related part with no extension is probed as an image, and the detected format
                // is appended to its name.
                if (string.IsNullOrEmpty(Path.GetExtension(Attachment.FileName)))
                    Attachment.FileName = Attachment.DisplayName = GetImageFileExtensionFromFile(Attachment.AsArray, Attachment.FileName);

                Attachment.IsEmbeded = false;
                AllAttachments.Add(Attachment);
            }

            // Attached messages come as Chilkat Email objects, so they are serialized back to MIME
            // both for parsing and for Data.
            for (int i = 0; i < ChilkatMail.NumAttachedMessages; i++)
            {
                var FileName = ChilkatMail.GetAttachedMessageFilename(i);

                // Characters matched by Constants.InvalidFileNameChars become "_". Without a name,
                // the subject plus .eml is used and sanitized the same way; a message with neither
                // keeps a null or empty name.
                if (FileName != null)
                    FileName = Constants.InvalidFileNameChars.Replace(FileName, PlaceHolder);

                var MessageAttached = ChilkatMail.GetAttachedMessage(i);

                if (string.IsNullOrEmpty(FileName) && !string.IsNullOrEmpty(MessageAttached.Subject))
                {
                    FileName = MessageAttached.Subject + ".eml";
                    FileName = Constants.InvalidFileNameChars.Replace(FileName, PlaceHolder);
                }
                // The nested message's ID is its own Message-Id without angle brackets, and the
                // attachment below is initialized against this nested ID, not the parent's.
                var nestedMailItem = new MailItem() { m_objMail_ID = new MailID() { m_strMailID = MessageAttached.GetHeaderField("Message-Id")?.Trim(new char[] { '<', '>' }) } };

                SetPropertiesFromMimeContent(nestedMailItem, MessageAttached.GetMimeBinary());

                nestedMailItem.IsEmbedded = true;

                Attachment = InitializeAttachment(nestedMailItem.m_objMail_ID, nestedMailItem.m_objMail_ID.m_strMailID);

                if (MailItem.Attachments == null)
                    MailItem.Attachments = new ArrayList();

                Attachment.Data = System.Convert.ToBase64String(MessageAttached.GetMimeBinary());
                Attachment.FileName = Attachment.DisplayName = FileName;
                // Size comes from the parsed nested message rather than from the MIME byte length.
                Attachment.FileSize = nestedMailItem.Size;
                Attachment.Extension = Path.GetExtension(FileName ?? string.Empty);
                // The first four bytes of a new GUID, read as an unsigned decimal number, the same
                // scheme InitializeAttachment uses for attachment IDs.
                Attachment.MailFolderID = BitConverter.ToUInt32(Guid.NewGuid().ToByteArray(), 0).ToString();
                nestedMailItem.ID = Attachment.MailFolderID + Attachment.ID;


                MailItem.Attachments.Add(nestedMailItem);
                AllAttachments.Add(Attachment);
            }

            return AllAttachments;
        }

        /// <summary>
        /// Creates an AttachmentItem whose ID is a random UInt32 decimal string from a new GUID's
        /// first four bytes. It writes ItemId into the passed ID object's m_strGenericID and sets
        /// the attachment ID to the same value as Attachment.ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected AttachmentItem InitializeAttachment(GenericItemID genericItemID, string ItemId)
        {
            var Attachment = new AttachmentItem()
            {
                ID = BitConverter.ToUInt32(Guid.NewGuid().ToByteArray(), 0).ToString()
            };

            Attachment.Attachment_ID = new AttachmentID()
            {
                m_objItemID = genericItemID
            };
            Attachment.Attachment_ID.m_objItemID.m_strGenericID = ItemId;
            Attachment.Attachment_ID.m_strAttachmentID = Attachment.ID;

            return Attachment;
        }

        /// <summary>
        /// Tries to decode the bytes with System.Drawing and appends the detected format name, e.g.
        /// logo becomes logo.Png for PNG data. Any failure, including null data or bytes that are
        /// not an image, is swallowed and the name comes back unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetImageFileExtensionFromFile(byte[] DataByteArray, string FileName)
        {
            /*https://stackoverflow.com/questions/210650/validate-image-from-file-in-c-sharp*/
            try
            {
                var image = System.Drawing.Image.FromStream(new MemoryStream(DataByteArray));
                FileName += $".{image.RawFormat.ToString()}";
            }
            catch (Exception) { }

            return FileName;
        }

        /// <summary>
        /// Builds a readable recurrence description for recurring calendar items. Each text ends
        /// with the start date, the end date, and the item's start-to-end time, all in the current
        /// culture's short formats. Non-recurring items return early, leaving RecurrenceString
        /// unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetRecurrenceString(ref CalendarItem CalendarItem)
        {
            string recurrenceString = null;

            if (!CalendarItem.IsRecurring)
                return;

            var time = CalendarItem.Start.ToShortTimeString() + " to " + CalendarItem.End.ToShortTimeString();

            switch (CalendarItem.RecurrenceObject.RecurrencePattern)
            {
                case RecType.daily:
                    // An interval above 1 names the count, e.g. interval 3 gives "Occurs every 3
                    // days effective …"; otherwise the text reads "every day".
                    if (CalendarItem.RecurrenceObject.DailyRecurrence.Interval > 1)
                    {
                        recurrenceString = "Occurs every " + CalendarItem.RecurrenceObject.DailyRecurrence.Interval + " days effective " + CalendarItem.RecurrenceObject.RecurrenceStartDate.ToShortDateString() + " until " + CalendarItem.RecurrenceObject.RecurrenceEndDate.ToShortDateString() + " from " + time;
                    }
                    else
                    {
                        recurrenceString = "Occurs every day effective " + CalendarItem.RecurrenceObject.RecurrenceStartDate.ToShortDateString() + " until " + CalendarItem.RecurrenceObject.RecurrenceEndDate.ToShortDateString() + " from " + time;
                    }
                    break;
                case RecType.weekly:
                    if (CalendarItem.RecurrenceObject.WeeklyRecurrence.Interval > 1)
                    {
                        // WeekDays is inserted through its ToString form, both with and without an
                        // interval.
                        recurrenceString = "Occurs every " + CalendarItem.RecurrenceObject.WeeklyRecurrence.Interval + " weeks on " + CalendarItem.RecurrenceObject.WeeklyRecurrence.WeekDays + " effective " + CalendarItem.RecurrenceObject.RecurrenceStartDate.ToShortDateString() + " until " + CalendarItem.RecurrenceObject.RecurrenceEndDate.ToShortDateString() + " from " + time;
                    }
                    else
                    {
                        recurrenceString = "Occurs every " + CalendarItem.RecurrenceObject.WeeklyRecurrence.WeekDays + " effective " + CalendarItem.RecurrenceObject.RecurrenceStartDate.ToShortDateString() + " until " + CalendarItem.RecurrenceObject.RecurrenceEndDate.ToShortDateString() + " from " + time;

                    }
                    break;
                case RecType.monthly:
                    if (CalendarItem.RecurrenceObject.MonthlyRecurrence.Interval > 1)
                    {
                        recurrenceString = "Occurs day " + CalendarItem.RecurrenceObject.MonthlyRecurrence.DayOfMonth + " of every " + CalendarItem.RecurrenceObject.MonthlyRecurrence.Interval + " months effective " + CalendarItem.RecurrenceObject.RecurrenceStartDate.ToShortDateString() + " until " + CalendarItem.RecurrenceObject.RecurrenceEndDate.ToShortDateString() + " from " + time;
                    }
                    else
                    {
                        // For an interval of 1 or less, the monthly text omits the interval
                        // number.
                        recurrenceString = "Occurs day " + CalendarItem.RecurrenceObject.MonthlyRecurrence.DayOfMonth + " of every  months effective " + CalendarItem.RecurrenceObject.RecurrenceStartDate.ToShortDateString() + " until " + CalendarItem.RecurrenceObject.RecurrenceEndDate.ToShortDateString() + " from " + time;
                    }
                    break;
                case RecType.yearly:
                    // The Date subtype reads as a month and a day, e.g. "Occurs every <month> 15".
                    // Other yearly items use a week ordinal with a weekday, and the daily weekday
                    // value is rendered as "Day".
                    if (CalendarItem.RecurrenceObject.YearlyRecurrence.RecSubType == RecSubType.Date)
                    {
                        recurrenceString = "Occurs every " + CalendarItem.RecurrenceObject.YearlyRecurrence.MonthOfYearEnum.ToString() + " " + CalendarItem.RecurrenceObject.YearlyRecurrence.DayOfMonth + " effective " + CalendarItem.RecurrenceObject.RecurrenceStartDate.ToShortDateString() + " until " + CalendarItem.RecurrenceObject.RecurrenceEndDate.ToShortDateString() + " from " + time;
                    }
                    else if(CalendarItem.RecurrenceObject.YearlyRecurrence.WeekDaysEnum.ToString() == TORTEZA.SysMessagingItems.WeekDays.daily.ToString())
                    {
                        recurrenceString = "Occurs the " + CalendarItem.RecurrenceObject.YearlyRecurrence.WeekEnum.ToString() + " Day of " + CalendarItem.RecurrenceObject.YearlyRecurrence.MonthOfYearEnum.ToString() + " effective " + CalendarItem.RecurrenceObject.RecurrenceStartDate.ToShortDateString() + " until " + CalendarItem.RecurrenceObject.RecurrenceEndDate.ToShortDateString() + " from " + time;
                    } 
                    else
                    {
                        recurrenceString = "Occurs the " + CalendarItem.RecurrenceObject.YearlyRecurrence.WeekEnum.ToString() + " " + CalendarItem.RecurrenceObject.YearlyRecurrence.WeekDaysEnum.ToString() + " of " + CalendarItem.RecurrenceObject.YearlyRecurrence.MonthOfYearEnum.ToString() + " effective " + CalendarItem.RecurrenceObject.RecurrenceStartDate.ToShortDateString() + " until " + CalendarItem.RecurrenceObject.RecurrenceEndDate.ToShortDateString() + " from " + time;
                    }
                    break;
            }
            // Assigned after the switch, so a pattern outside the four cases writes null over any
            // earlier text.
            CalendarItem.RecurrenceString = recurrenceString;
        }

        #endregion
      }
}
