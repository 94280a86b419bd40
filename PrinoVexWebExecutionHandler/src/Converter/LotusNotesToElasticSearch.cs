/*
 * Converts mail and calendar entries read from Lotus Notes into the indexer's MailItem and
 * CalendarItem records and wraps each result for the destination mailbox. Each Convert override
 * casts the wrapped item to its Notes response type and copies or maps its fields. It then
 * resolves the destination folder through the base class and rebuilds the folder and mailbox IDs
 * from that folder. Calendar conversion also calls ReadAttachmentData to copy attachments and turn
 * attached messages into embedded mails. For repeating entries it calls SetRecurrenceData, which
 * uses GetWeekDays and GetWeekIndex to turn the Notes repeat codes into pattern objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using TORTEZA.SysMessagingItems;
using PrinoVex.Forensic.IndexerItems;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.LotusNotes.NSFServiceContract;
using Attachment = PrinoVex.Web.LotusNotes.NSFServiceContract.Attachment;
using CalendarItem = PrinoVex.Forensic.IndexerItems.CalendarItem;
using MailItem = PrinoVex.Forensic.IndexerItems.MailItem;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// Supplies the Notes-specific overrides. Folder lookup, path normalizing, MIME parsing,
    /// attachment setup, time-zone helpers and recurrence-string building come from the base class.
    /// </summary>
    internal class LotusNotesToElasticSearch: ProviderToLotusNotes
    {
        /// <summary>
        /// Builds a MailItem from a NotesEmailResponse. The raw message is parsed first, and the
        /// explicit Notes fields are written afterwards. If the MIME parser also sets any of those
        /// properties, the Notes values replace them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public override EmailItem Convert(
            EmailItem SourceEmailItem,
            ConverterParam ConverterParam)
        {
            // A direct cast, so an Item of any other type throws InvalidCastException.
            NotesEmailResponse NotesEmailResponse = (NotesEmailResponse)SourceEmailItem.Item;
            MailItem destinationMailItem = new MailItem();
            destinationMailItem.ID = SourceEmailItem.ItemID;
            destinationMailItem.UnRead = NotesEmailResponse.Unread;
            // This MailID gets a FolderID only later, once the destination folder is known.
            destinationMailItem.m_objMail_ID = new MailID()
            {
                m_strMailID = SourceEmailItem.ItemID
            };
            destinationMailItem.InternetMessageID = SourceEmailItem.ItemID;
            // The raw Notes text is encoded as UTF-8 bytes because the shared MIME parser takes a
            // byte array.
            SetPropertiesFromMimeContent(destinationMailItem, System.Text.Encoding.UTF8.GetBytes(NotesEmailResponse.Raw));
            destinationMailItem.CreationTime = NotesEmailResponse.Created;
            destinationMailItem.DeferredDeliveryTime = NotesEmailResponse.DeliveredDate;
            // Matching ignores case and accepts both words and the digit codes 1 to 3. For example
            // "HIGH" and "1" both give HIGH, and any other non-empty text gives NORMAL. A null or
            // empty value leaves Importance at its default.
            if (!string.IsNullOrEmpty(NotesEmailResponse.Importance))
            {
                switch (NotesEmailResponse.Importance.ToLower())
                {
                    case "high":
                    case "1":
                        destinationMailItem.Importance = (int)ImportanceType.HIGH;
                        break;
                    case "normal":
                    case "2":
                        destinationMailItem.Importance = (int)ImportanceType.NORMAL;
                        break;
                    case "low":
                    case "3":
                        destinationMailItem.Importance = (int)ImportanceType.LOW;
                        break;
                    default:
                        destinationMailItem.Importance = (int)ImportanceType.NORMAL;
                        break;
                }
            }
            destinationMailItem.LastModificationTime = NotesEmailResponse.LastModified;
            destinationMailItem.SentOn = NotesEmailResponse.PostedDate;
            // Convert.ToInt32 rounds or parses SizeEstimate and throws OverflowException if the
            // value is outside the Int32 range.
            destinationMailItem.Size = System.Convert.ToInt32(NotesEmailResponse.SizeEstimate);

            // The folder is looked up by the source parent ID. If the lookup returns null,
            // FolderID and FolderPath keep their defaults, and that default FolderID then goes
            // into the MailboxID below.
            Folder destinationFolder = GetFolder(SourceEmailItem.ParentItemID,ConverterParam);
            if(destinationFolder != null)
            {
                // A folder without a destination ID is filed under "ROOT".
                destinationMailItem.FolderID = destinationFolder.DestinationID ?? "ROOT";
                destinationMailItem.FolderPath = NormalizeFolderPath(destinationFolder.SourcePath,
                    ConverterParam.DestinationEmailID);
                // The legacy m_strFolderPath field mirrors FolderPath so both carry the normalized
                // path.
                destinationMailItem.m_strFolderPath = destinationMailItem.FolderPath;
            }

            // This runs after the folder lookup so the MailboxID uses the final destination
            // FolderID, not the source parent ID.
            destinationMailItem.m_objMail_ID.m_objFolderID = new FolderID()
            {
                m_objMailboxId = new MailboxID(ConverterParam.DestinationEmailID,destinationMailItem.FolderID)
            };
            // The wrapper keeps the source item ID, name and size, but its ParentItemID becomes
            // the destination folder ID.
            return new EmailItem(ConverterParam.DestinationEmailID, destinationMailItem)
            {
                ItemID = SourceEmailItem.ItemID,
                ItemName = SourceEmailItem.ItemName,
                ParentItemID = destinationMailItem.FolderID,
                SizeEstimate = SourceEmailItem.SizeEstimate
            };
        }

        /// <summary>
        /// Builds a CalendarItem from a NotesCalendarResponse. The order of steps matters: the
        /// appointment's folder ID starts as the source parent ID and is only replaced at the end.
        /// ReadAttachmentData therefore stamps attachments with the source folder, while the
        /// returned item points at the destination folder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public override PrinoVex.Web.Common.CalendarItem Convert(PrinoVex.Web.Common.CalendarItem CalendarItem, ConverterParam ConverterParam)
        {
            // A direct cast, so an Item of any other type throws InvalidCastException.
            NotesCalendarResponse NotesCalendarResponse = (NotesCalendarResponse)CalendarItem.Item;
            CalendarItem destinatinCalendarItem = new CalendarItem()
            {
                m_objIPMClassType = IPMClassType.IPM_APPOINTMENT,
                Appointment_ID = new AppointmentID()
                {
                    m_objFolderID = new FolderID()
                    {
                        m_strFolderID = CalendarItem.ParentItemID
                    },
                    m_strGenericID = CalendarItem.ItemID,
                    strCalendarID = CalendarItem.ItemID
                }
            };
            destinatinCalendarItem.Subject = NotesCalendarResponse.Subject;
            destinatinCalendarItem.Location = NotesCalendarResponse.Location;
            // TimeZone is taken from the start zone, as StartTimeZone is.
            destinatinCalendarItem.TimeZone = ProcessTimeZone(NotesCalendarResponse.StartTimeZone);
            destinatinCalendarItem.StartTimeZone = ProcessTimeZone(NotesCalendarResponse.StartTimeZone);
            destinatinCalendarItem.EndTimeZone = ProcessTimeZone(NotesCalendarResponse.EndTimeZone);

            // Start and End are worked out from the Notes date and the already processed zone
            // string, so the zone lines must stay above these calls.
            destinatinCalendarItem.Start = CalculateDateTime(NotesCalendarResponse.STARTDATETIME,
                destinatinCalendarItem.StartTimeZone);
            destinatinCalendarItem.End = CalculateDateTime(NotesCalendarResponse.EndDateTime,
                destinatinCalendarItem.EndTimeZone);
            destinatinCalendarItem.CreationTime = NotesCalendarResponse.Created;
            destinatinCalendarItem.LastModificationTime = NotesCalendarResponse.LastModified;
            destinatinCalendarItem.Body = NotesCalendarResponse.Body;
            // Minutes between End and Start, rounded to the nearest whole number with halves going
            // to the even value. For example 90.5 minutes gives 90. An End before Start gives a
            // negative duration.
            destinatinCalendarItem.Duration =
                System.Convert.ToInt32((destinatinCalendarItem.End - destinatinCalendarItem.Start).TotalMinutes);
            destinatinCalendarItem.Organizer = NotesCalendarResponse.Chair;
            // FYI attendees and optional attendees both go into OptionalAttendees, joined with
            // ";". After each list, any ';' at either end is trimmed off. For example FYI ["a"]
            // and optional ["b","c"] give "a" and then "a;b;c".
            if(NotesCalendarResponse.FYIAttendees != null)
            {
                foreach (string FYIAttendee in NotesCalendarResponse.FYIAttendees)
                    destinatinCalendarItem.OptionalAttendees =
                        destinatinCalendarItem.OptionalAttendees + FYIAttendee + ";";
                destinatinCalendarItem.OptionalAttendees = destinatinCalendarItem.OptionalAttendees?.Trim(new [] {';'});
            }

            if(NotesCalendarResponse.OptionalAttendees != null)
            {
                foreach (string OptionalAttendee in NotesCalendarResponse.OptionalAttendees)
                    destinatinCalendarItem.OptionalAttendees =
                        destinatinCalendarItem.OptionalAttendees + OptionalAttendee + ";";
                destinatinCalendarItem.OptionalAttendees = destinatinCalendarItem.OptionalAttendees?.Trim(new [] { ';' });
            }

            // Required attendees are joined the same way, so ["x","y"] becomes "x;y".
            if(NotesCalendarResponse.RequiredAttendees != null)
            {
                foreach (string RequiredAttendee in NotesCalendarResponse.RequiredAttendees)
                    destinatinCalendarItem.RequiredAttendees =
                        destinatinCalendarItem.RequiredAttendees + RequiredAttendee + ";";
                destinatinCalendarItem.RequiredAttendees = destinatinCalendarItem.RequiredAttendees?.Trim(new [] { ';' });
            }

            // Only "1" maps to busy status 1. Any other non-null value, including "2", gives 0.
            if(NotesCalendarResponse.BusyPriority != null)
            {
                destinatinCalendarItem.BusyStatus =
                    NotesCalendarResponse.BusyPriority == "1" ? 1 : 0;
            }

            // Notice codes are matched without regard to case: a gives 1, c gives 2 and r gives 0.
            // Any other code leaves ResponseStatus unchanged.
            if(NotesCalendarResponse.NOTICETYPE != null)
            {
                switch (NotesCalendarResponse.NOTICETYPE?.ToLower())
                {
                    case "a":
                        destinatinCalendarItem.ResponseStatus = 1;
                        break;
                    case "c":
                        destinatinCalendarItem.ResponseStatus = 2;
                        break;
                    case "r":
                        destinatinCalendarItem.ResponseStatus = 0;
                        break;
                    default:
                        break;
                }
            }

            // Access codes 1 to 3 carry over as the same sensitivity value, and any other
            // non-empty code becomes 4.
            if(!string.IsNullOrEmpty(NotesCalendarResponse.PublicAccess))
            {
                switch (NotesCalendarResponse.PublicAccess)
                {
                    case "1":
                        destinatinCalendarItem.Sensitivity = 1;
                        break;
                    case "2":
                        destinatinCalendarItem.Sensitivity = 2;
                        break;
                    case "3":
                        destinatinCalendarItem.Sensitivity = 3;
                        break;
                    default:
                        destinatinCalendarItem.Sensitivity = 4;
                        break;
                }
            }

            destinatinCalendarItem.ReminderSet = NotesCalendarResponse.Alarms == "1";
            // The offset is trimmed and parsed as a whole number of minutes, so non-numeric text
            // throws FormatException. The reminder time adds that number to the raw Notes start,
            // not to the zone-adjusted Start. For example an offset of "-15" gives 15 minutes
            // before the start.
            if(!string.IsNullOrEmpty(NotesCalendarResponse.AlarmOffset))
            {
                string AlarmOffsetSTR = NotesCalendarResponse.AlarmOffset.Trim();
                destinatinCalendarItem.ReminderMinutesBeforeStart = System.Convert.ToInt32(AlarmOffsetSTR);
                destinatinCalendarItem.ReminderTime =
                    NotesCalendarResponse.STARTDATETIME.AddMinutes(destinatinCalendarItem.ReminderMinutesBeforeStart);
            }

            // Notes appointment type "2" is read as an all-day event. Every other type is a timed
            // event.
            destinatinCalendarItem.AllDayEvent = NotesCalendarResponse.AppointmentType == "2";
            destinatinCalendarItem.MeetingWorkspaceURL = NotesCalendarResponse.STUnyteConferenceURL;
            // Unlike the mail mapping, this compares exact codes. "1" gives HIGH, "0" gives 0, and
            // anything else, null included, gives NORMAL.
            switch (NotesCalendarResponse.Importance)
            {
                case "1":
                    destinatinCalendarItem.Importance = (int)ImportanceType.HIGH;
                    break;
                case "0":
                    destinatinCalendarItem.Importance = 0;
                    break;
                default:
                    destinatinCalendarItem.Importance = (int)ImportanceType.NORMAL;
                    break;
            }

            // Categories are joined with "," and ',' is trimmed from both ends. For example
            // ["Work","Travel"] gives "Work,Travel".
            if(NotesCalendarResponse.Categories != null)
            {
                foreach (string Category in NotesCalendarResponse.Categories)
                    destinatinCalendarItem.Categories = destinatinCalendarItem.Categories + Category + ",";
                destinatinCalendarItem.Categories = destinatinCalendarItem.Categories?.Trim(new [] { ',' });
            }

            // Must run before the folder ID is replaced below, because each attachment copies the
            // appointment's current folder ID.
            ReadAttachmentData(NotesCalendarResponse, destinatinCalendarItem);
            destinatinCalendarItem.IsRecurring = NotesCalendarResponse.Repeats == "1";
            // Only entries whose Repeats flag is exactly "1" get a RecurrenceObject.
            // SetRecurrenceData takes the item by ref.
            if(destinatinCalendarItem.IsRecurring) //SettingRecurrenceObj
                SetRecurrenceData(NotesCalendarResponse, ref destinatinCalendarItem);
            // As with mail, a null lookup leaves FolderID and FolderPath at their defaults, and a
            // missing destination ID becomes "ROOT".
            Folder destinationFolder = GetFolder(CalendarItem.ParentItemID,ConverterParam);
            if(destinationFolder != null)
            {
                destinatinCalendarItem.FolderID = destinationFolder.DestinationID ?? "ROOT";
                destinatinCalendarItem.FolderPath = NormalizeFolderPath(destinationFolder.SourcePath,
                    ConverterParam.DestinationEmailID);
            }

            // Replaces the source-based folder ID set at construction with one built from the
            // destination mailbox and folder.
            destinatinCalendarItem.Appointment_ID.m_objFolderID = new FolderID()
            {
                m_objMailboxId = new MailboxID(ConverterParam.DestinationEmailID,destinatinCalendarItem.FolderID),
                m_strFolderID = destinatinCalendarItem.FolderID
            };
            // The wrapper keeps the source ID, name and size, with ParentItemID pointing at the
            // destination folder.
            return new PrinoVex.Web.Common.CalendarItem(ConverterParam.DestinationEmailID, destinatinCalendarItem)
            {
                ItemID = CalendarItem.ItemID,
                ItemName = CalendarItem.ItemName,
                ParentItemID = destinatinCalendarItem.FolderID,
                SizeEstimate = CalendarItem.SizeEstimate
            };
        }

        /// <summary>
        /// Copies each Notes attachment into an AttachmentItem on the appointment. Attached .eml,
        /// .emlx and .msg files are also parsed into embedded MailItems added to Attachments. A
        /// null or empty list leaves IsAttach and NAttachments untouched.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
void ReadAttachmentData(
            NotesCalendarResponse NotesCalendarResponse,
            CalendarItem destinatinCalendarItem)
        {
            if(NotesCalendarResponse.AttachmentList != null && NotesCalendarResponse.AttachmentList.Count > 0)
            {
                destinatinCalendarItem.IsAttach = true;
                // NAttachments is replaced with a new list, so this method owns that collection
                // from here on.
                destinatinCalendarItem.NAttachments = new List<AttachmentItem>();

                foreach (Attachment NotesAttachment in NotesCalendarResponse.AttachmentList)
                {
                    AttachmentItem Attachment = InitializeAttachment(destinatinCalendarItem.Appointment_ID,
                        destinatinCalendarItem.Appointment_ID.strCalendarID);
                    // Missing file data gives empty Data and a FileSize of 0. Otherwise Data is
                    // Base64 text and FileSize is the raw byte count, not the encoded length.
                    Attachment.Data = NotesAttachment.FileData != null ? System.Convert.ToBase64String(NotesAttachment.FileData) : string.Empty;
                    Attachment.DisplayName = NotesAttachment.Name;
                    Attachment.FileName = NotesAttachment.Name;
                    Attachment.FileSize = NotesAttachment.FileData != null ? NotesAttachment.FileData.Length : 0;
                    // Path.GetExtension returns the extension with its dot, or an empty string
                    // when there is none. With the null guard, Extension is never null, so the
                    // ToLower calls below are safe to make.
                    Attachment.Extension = Path.GetExtension(Attachment.FileName ?? string.Empty);
                    // Both IDs are fresh GUIDs, so converting the same appointment twice gives
                    // different values.
                    Attachment.ContentID = Guid.NewGuid().ToString();
                    Attachment.AttachUniqueID = Guid.NewGuid().ToString();
                    Attachment.FolderID = destinatinCalendarItem.Appointment_ID.m_objFolderID.m_strFolderID;
                    destinatinCalendarItem.NAttachments.Add(Attachment);
                    // Extensions are compared in lower case, so ".MSG" and ".msg" take the same
                    // path.
                    if(Attachment.Extension.ToLower() == ".eml" || Attachment.Extension.ToLower() == ".emlx" ||
                       Attachment.Extension.ToLower() == ".msg")
                    {
                        // Each embedded mail gets its own random folder ID, and the attachment's
                        // FolderID is then pointed at that folder instead of the appointment's.
                        MailItem EmbedMail = new MailItem()
                        {
                            m_objMail_ID = new MailID()
                            {
                                m_strMailID = Attachment.ID,
                                m_objFolderID = new FolderID()
                                {
                                    m_strFolderID = Guid.NewGuid().ToString()
                                }
                            }
                        };
                        Attachment.FolderID = EmbedMail.m_objMailID.m_objFolderID.m_strFolderID;
                        // Outlook .msg content is loaded with Aspose's MapiMessage and saved again
                        // as EML. Data then holds MIME text that the parser below can read, while
                        // .eml and .emlx data is used as is.
                        if(Attachment.Extension.ToLower() == ".msg")
                        {
                            Aspose.Email.Mapi.MapiMessage mapiMessage =
                                Aspose.Email.Mapi.MapiMessage.FromStream(new MemoryStream(Attachment.AsArray));
                            MemoryStream mailStream = new MemoryStream();
                            mapiMessage.Save(mailStream,
                                new Aspose.Email.EmlSaveOptions(Aspose.Email.MailMessageSaveType.EmlFormat));
                            Attachment.Data = System.Convert.ToBase64String(mailStream.ToArray());
                        }

                        // Data is always Base64 at this point, both from the copy above and from
                        // the .msg re-encoding, so decoding it here gives the message bytes.
                        SetPropertiesFromMimeContent(EmbedMail, System.Convert.FromBase64String(Attachment.Data));
                        EmbedMail.IsEmbedded = true;
                        // The Attachments list is created only when the first embedded mail
                        // appears.
                        if(destinatinCalendarItem.Attachments == null)
                        {
                            destinatinCalendarItem.Attachments = new System.Collections.ArrayList();
                        }

                        destinatinCalendarItem.Attachments.Add(EmbedMail);
                        // The ID is set after Add, which still works because the list holds a
                        // reference to the same MailItem.
                        EmbedMail.ID = Attachment.MailFolderID + Attachment.ID;
                    }
                    else
                    {
                        // Only non-mail attachments are explicitly marked as not embedded. Mail
                        // attachments leave IsEmbeded as InitializeAttachment set it.
                        Attachment.IsEmbeded = false;
                    }
                }
            }
        }

        /// <summary>
        /// Fills RecurrenceObject from the Notes repeat fields. RepeatHow chooses the end rule,
        /// RepeatDates gives the end date, RepeatInterval gives the step, and RepeatUnit with
        /// RepeatAdjust gives the pattern. It ends by building the recurrence string from the
        /// finished object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
void SetRecurrenceData(
            NotesCalendarResponse notesCalendarResponse,
            ref CalendarItem DestinatinCalendarItem)
        {
            bool EndBy = false;
            bool EndAfter = false;
            DateTime RecurrenceEndDate = DateTime.MinValue;
            int Occurrence = 0;
            DestinatinCalendarItem.RecurrenceObject = new Recurrence();

            // "F" marks a fixed number of occurrences (EndAfter) and "U" marks an end date
            // (EndBy). Any other value leaves both flags false and the count at 0.
            switch (notesCalendarResponse.RepeatHow)
            {
                case "F":
                    // Here the count of RepeatDates only detects a list holding a single empty
                    // entry, which gives 0. In every other case RepeatFor becomes the count: ""
                    // gives 0, null also gives 0 through Convert.ToInt32, and "5" gives 5.
                    Occurrence = notesCalendarResponse.RepeatDates?.Count() ?? 0;
                    if(notesCalendarResponse.RepeatDates != null && Occurrence == 1 &&
                       string.IsNullOrEmpty(notesCalendarResponse.RepeatDates[0]))
                        Occurrence = 0;
                    else
                        Occurrence = notesCalendarResponse.RepeatFor == "" ? 0 : System.Convert.ToInt32(notesCalendarResponse.RepeatFor);
                    EndAfter = true;
                    break;
                case "U":
                    EndBy = true;
                    break;
                default:
                    break;
            }

            // With more than one repeat date, the last one is parsed as the end date. A parse
            // failure leaves MinValue, which makes the fallback below use the item's End.
            if(notesCalendarResponse.RepeatDates?.Last() != null && notesCalendarResponse.RepeatDates.Length > 1)
            {
                DateTime.TryParse(notesCalendarResponse.RepeatDates.Last().ToString(), out RecurrenceEndDate);
                DestinatinCalendarItem.RecurrenceObject.RecurrenceEndDate = RecurrenceEndDate;
            }

            // An empty interval means every unit (1). A null value passes through Convert.ToInt32
            // and gives 0.
            int RepeatInterval = notesCalendarResponse.RepeatInterval == "" ? 1 : System.Convert.ToInt32(notesCalendarResponse.RepeatInterval);

            DestinatinCalendarItem.RecurrenceObject.RecurrenceStartDate = DestinatinCalendarItem.Start;
            DestinatinCalendarItem.RecurrenceObject.RecurrenceEndDate = RecurrenceEndDate != DateTime.MinValue
                ? RecurrenceEndDate
                : DestinatinCalendarItem.End;
            // The clip range mirrors the recurrence range, so it must be set after the end date is
            // resolved.
            DestinatinCalendarItem.ClipStart = DestinatinCalendarItem.Start;
            DestinatinCalendarItem.ClipEnd = DestinatinCalendarItem.RecurrenceObject.RecurrenceEndDate;
            switch (notesCalendarResponse.RepeatUnit)
            {
                case "D":
                    DestinatinCalendarItem.RecurrenceObject.RecurrencePattern = RecType.RecurrencePattern_Daily;
                    Daily DailyPattern = new Daily();
                    DailyPattern.Interval = RepeatInterval;
                    DailyPattern.Occurrence = Occurrence;
                    DailyPattern.EndBy = EndBy;
                    DailyPattern.EndAfter = EndAfter;


                    DestinatinCalendarItem.RecurrenceObject.DailyRecurrence = DailyPattern;
                    break;

                // Weekly days come from RepeatAdjust as Notes day codes, where 0 is Sunday. For
                // example ["1","3"] lists Monday and then Wednesday.
                case "W":
                    DestinatinCalendarItem.RecurrenceObject.RecurrencePattern = RecType.RecurrencePattern_Weekly;
                    Weekly WeekDayPattern = new Weekly();
                    WeekDayPattern.Interval = RepeatInterval;
                    WeekDayPattern.Occurrence = Occurrence;
                    WeekDayPattern.EndBy = EndBy;
                    WeekDayPattern.EndAfter = EndAfter;
                    WeekDayPattern.WeekDays = GetWeekDays(notesCalendarResponse.RepeatAdjust);

                    DestinatinCalendarItem.RecurrenceObject.WeeklyRecurrence = WeekDayPattern;
                    break;

                // "MD" repeats on dates of the month and "MP" on positions such as the second
                // Tuesday. Both use one Monthly pattern and differ only in RecSubType and in how
                // DayOfMonth is built.
                case "MD":
                case "MP":
                    string Month = null;
                    DestinatinCalendarItem.RecurrenceObject.RecurrencePattern = RecType.RecurrencePattern_Monthly;
                    Monthly MonthPattern = new Monthly();
                    MonthPattern.Interval = RepeatInterval;
                    MonthPattern.Occurrence = Occurrence;
                    MonthPattern.EndBy = EndBy;
                    MonthPattern.EndAfter = EndAfter;
                    MonthPattern.RecSubType = notesCalendarResponse.RepeatUnit == "MD"
                        ? RecSubType.MONTHLY_DAY
                        : RecSubType.MONTHLY_WEEK;

                    // For "MD" each entry is appended with ", ", so ["1","15"] builds "1, 15, ".
                    // For "MP" each "week.day" entry goes into Month, so "2.3" adds "2nd
                    // Wednesday, ". Week numbers other than 1 to 5 add no ordinal, and day codes
                    // other than 0 to 6 add no day name.
                    foreach (string DayOfMonth in notesCalendarResponse.RepeatAdjust)
                    {
                        if(notesCalendarResponse.RepeatUnit == "MD")
                        {
                            MonthPattern.DayOfMonth = MonthPattern.DayOfMonth + DayOfMonth + ", ";
                        }
                        else
                        {
                            string[] Days = DayOfMonth.Split('.');

                            string AdjustOccurrence = Days[0];
                            string DayOfWeek = Days[1];

                            switch (AdjustOccurrence)
                            {
                                case "1":
                                    Month = Month + "1st ";
                                    break;
                                case "2":
                                    Month = Month + "2nd ";
                                    break;
                                case "3":
                                    Month = Month + "3rd ";
                                    break;
                                case "4":
                                    Month = Month + "4th ";
                                    break;
                                case "5":
                                    Month = Month + "5th ";
                                    break;
                            }

                            switch (DayOfWeek)
                            {
                                case "1":
                                    Month = Month + "Monday, ";
                                    break;
                                case "2":
                                    Month = Month + "Tuesday, ";
                                    break;
                                case "3":
                                    Month = Month + "Wednesday, ";
                                    break;
                                case "4":
                                    Month = Month + "Thursday, ";
                                    break;
                                case "5":
                                    Month = Month + "Friday, ";
                                    break;
                                case "6":
                                    Month = Month + "Saturday, ";
                                    break;
                                case "0":
                                    Month = Month + "Sunday, ";
                                    break;
                            }
                        }
                    }

                    // Month is non-null only on the "MP" path, so this picks the positional text
                    // there and the date list for "MD". Commas and spaces are then trimmed from
                    // both ends, giving "1, 15" or "2nd Wednesday".
                    MonthPattern.DayOfMonth = (Month ?? MonthPattern.DayOfMonth)?.Trim(new [] { ',', ' ' });
                    DestinatinCalendarItem.RecurrenceObject.MonthlyRecurrence = MonthPattern;
                    break;

                case "YP":
                case "YD":
                case "Y":
                    DestinatinCalendarItem.RecurrenceObject.RecurrencePattern = RecType.RecurrencePattern_Yearly;
                    Yearly YearlyPattern = new Yearly();
                    YearlyPattern.Interval = RepeatInterval;
                    YearlyPattern.Occurrence = Occurrence;
                    YearlyPattern.EndBy = EndBy;
                    YearlyPattern.EndAfter = EndAfter;
                    if(notesCalendarResponse.RepeatUnit == "YP")
                    {
                        // The "YP" rule takes the week from the first dotted RepeatAdjust entry
                        // and the day from that entry's Notes day code (0 is Sunday), which is
                        // the WeekDays value.
                        YearlyPattern.WeekEnum = (Weeks)GetWeekIndex(notesCalendarResponse.RepeatAdjust);
                        YearlyPattern.WeekDaysEnum =
                            (WeekDays)Enum.Parse(typeof(WeekDays),
                                notesCalendarResponse.RepeatAdjust.First(a => a.Contains(".")).Split('.')[1]);
                        YearlyPattern.RecSubType = RecSubType.YEARLY_WEEK;
                    }
                    else
                    {
                        // "YD", "Y" and any yearly code other than "YP" repeat on a day number,
                        // always in the month of the item's Start.
                        YearlyPattern.DayOfMonth = GetDayOfMonth(notesCalendarResponse.RepeatAdjust);
                        YearlyPattern.MonthOfYearEnum = (Months)DestinatinCalendarItem.Start.Month;
                        YearlyPattern.RecSubType = RecSubType.YEARLY_DAY;
                    }

                    DestinatinCalendarItem.RecurrenceObject.YearlyRecurrence = YearlyPattern;
                    break;

                default:
                    break;
            }

            // Runs last so the recurrence string sees the finished pattern. It also runs when
            // RepeatUnit matches no case and no pattern object was set.
            SetRecurrenceString(ref DestinatinCalendarItem);
        }

        /// <summary>
        /// Returns the week number (1 to 5) of the first dotted "week.day" entry whose week is in
        /// that range. Dotted entries with other week numbers are skipped. A null array, no dotted
        /// entries, or no valid week returns 0. For example ["3.2"] gives 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
int GetWeekIndex(string[] weekdays)
        {
            if(weekdays != null)
                foreach (string var in weekdays)
                {
                    if(var.Contains("."))
                    {
                        string Weeknum = var.Split('.')[0];
                        string DayNum = var.Split('.')[1];
                        switch (Weeknum)
                        {
                            case "1":
                                return 1;

                            case "2":
                                return 2;


                            case "3":
                                return 3;


                            case "4":
                                return 4;


                            case "5":
                                return 5;

                            default:
                                break;
                        }
                    }
                }

            return 0;
        }

        /// <summary>
        /// Builds a day-name list from Notes day codes. Plain entries such as "2" add "Tuesday, ".
        /// Only the first dotted "week.day" entry also adds an ordinal, where week 5 reads "Last".
        /// For example ["2.1","2.5"] starts with "Second Monday, " and adds "Friday, " with no
        /// second ordinal. A null array returns null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
string GetWeekDays(string[] weekdays)
        {
             string weekDayResult = null;
             bool FirstDay = false;
            if(weekdays != null)
                foreach (string weekDay in weekdays)
                {
                    string DayOfWeek = weekDay;
                    if(weekDay.Contains("."))
                    {
                        string AdjustOccurrence = weekDay.Split('.')[0];
                        DayOfWeek = weekDay.Split('.')[1];
                        if(!FirstDay)
                        {
                            switch (AdjustOccurrence)
                            {
                                case "1":
                                    weekDayResult = weekDayResult + "First ";
                                    break;

                                case "2":
                                    weekDayResult = weekDayResult + "Second ";
                                    break;

                                case "3":
                                    weekDayResult = weekDayResult + "Third ";
                                    break;

                                case "4":
                                    weekDayResult = weekDayResult + "Fourth ";
                                    break;

                                case "5":
                                    weekDayResult = weekDayResult + "Last ";
                                    break;

                                default:
                                    break;
                            }


                            // The flag is set even when the week number matched no ordinal, so
                            // later dotted entries never add one.
                            FirstDay = true;
                        }
                    }

                    switch (DayOfWeek)
                    {
                        case "1":
                            weekDayResult = weekDayResult + "Monday, ";
                            break;
                        case "2":
                            weekDayResult = weekDayResult + "Tuesday, ";
                            break;
                        case "3":
                            weekDayResult = weekDayResult + "Wednesday, ";
                            break;
                        case "4":
                            weekDayResult = weekDayResult + "Thursday, ";
                            break;
                        case "5":
                            weekDayResult = weekDayResult + "Friday, ";
                            break;
                        case "6":
                            weekDayResult = weekDayResult + "Saturday, ";
                            break;
                        case "0":
                            weekDayResult = weekDayResult + "Sunday, ";
                            break;

                        default:
                            break;
                    }
                }


            // Only ',' characters are trimmed from the ends.
            weekDayResult = weekDayResult?.Trim(new [] { ',' });

            return weekDayResult;
        }

        /// <summary>
        /// Turns a Notes zone string into the name stored on the calendar item using three
        /// base-class helpers. The Notes zone string and the daylight-saving flag both come from
        /// the same raw input, and both are then passed to the name lookup.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
string ProcessTimeZone(string timeZone)
        {
            string lotusNotesTimeZone = GetLotusNotesTimeZoneString(timeZone);
            bool observesDayLightSavings = CheckDayLightSavingSupport(timeZone);
            return GetStandardTimeZoneName(lotusNotesTimeZone, observesDayLightSavings);
        }
    }
}
