/*
 * Converts items read from Gmail, Google Calendar and the Google People API into the file-system
 * model: messages become EmailItems backed by their raw MIME bytes, events become iCalendar
 * CalendarEvents, and contacts become vCard 2.1 VCards. Each Convert overload first casts the
 * source item's Item to the matching Google type. It then builds the destination document and
 * derives a file-safe name trimmed to the module's maximum length. Next it resolves a parent
 * folder through GetEmailParentFolder, GetFolder or GetContactParentFolder, and it wraps any
 * failure in a ConvertException. Contact values that have no vCard slot, and repeats of slotted
 * values, are collected as text sections and appended to the vCard note. Event time zones are
 * mapped from IANA names to system ids, and SetTimeZone must see the start zone before the end
 * zone.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.IO;
using System.Text;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.FileSystem.Documents.ICalendar;
using PrinoVex.Web.FileSystem.Documents.VCards;
using Google.Apis.Gmail.v1.Data;
using System.Linq;
using HtmlAgilityPack;
using Google.Apis.PeopleService.v1.Data;
using Google.Apis.Calendar.v3.Data;
using TimeZoneConverter;
using Address = PrinoVex.Web.FileSystem.Documents.VCards.Address;
using Error = PrinoVex.Web.Common.Error;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// Supplies the Google-specific overrides of the three ProviderToFileSystem conversions. The
    /// only instance state is EndLine, which every section separator written into contact notes
    /// uses.
    /// </summary>
    public class GoogleToFileSystem : ProviderToFileSystem
    {
        /// <summary>
        /// These section titles keep a leading and a trailing space as written, so any code that
        /// matches or concatenates them gets the padded form.
        /// </summary>
        public const string WebSite = " Website ";
        public const string FileAses = " File As ";
        public const string Email = " Email ";
        public const string ContactNumber = " ContactNumber ";
        public const string Relation = " Relationship ";
        public const string Chat = " Chat ";
        public const string Event = " Event ";

        #region Ennumerations
        /// <summary>
        /// The names of these members are appended to the single vCard email value, so the text
        /// after the address reads as "WORK" or "HOME".
        /// </summary>
        public enum EmailAddressType
        {
            HOME,
            WORK
        }

        /// <summary>
        /// The order of checks in GetEmailLabelID, not the order of these members, sets which label
        /// wins. The names are compared against the label strings as they come from the API.
        /// </summary>
        public enum EmailLabelIDs
        {
            IMPORTANT,
            UNREAD,
            STARRED,
            INBOX
        }
        #endregion
        /// <summary>
        /// Line terminator used in the contact note headings and in the final note assembly. The
        /// constructor sets it to "\n". Because it is a public field, a caller can change it before
        /// converting.
        /// </summary>
        public string EndLine;
        public object EmailLabel { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// Decodes the Gmail message's raw MIME to read its subject for the file name, then wraps
        /// the raw MIME bytes in a new EmailItem for the destination mailbox. Identity, date and
        /// size are copied from the source. The parent comes from the folder that
        /// GetEmailParentFolder resolves.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EmailItem Convert(EmailItem SourceEmailItem, ConverterParam ConverterParam)
        {
            EmailItem DestinationEmailItem = null;
            string EmailSubject = null;
            Chilkat.Email ChEmail = null;
            string ReadMime = null;
            try
            {
                // The cast assumes the caller put a Gmail Message in Item; any other type throws
                // InvalidCastException, which ends up wrapped in the ConvertException below.
                global::Google.Apis.Gmail.v1.Data.Message Message = (global::Google.Apis.Gmail.v1.Data.Message)SourceEmailItem.Item;
                ReadMime = Helper.GetMimeFromEmailRaw(Message.Raw);
                Helper.GetMimeFromEmailRaw(Message.Raw);

                // This writes back into the source item, so the default category is visible both
                // to GetEmailParentFolder below and to anything that reads the source item
                // afterwards.
                if (String.IsNullOrEmpty(SourceEmailItem.ParentItemID))
                    SourceEmailItem.ParentItemID = "CATEGORY_PERSONAL";

                // Within this method the parsed Chilkat email is used only for its Subject; the
                // body and headers come through unchanged in the raw bytes.
                ChEmail = new Chilkat.Email();
                ChEmail.SetFromMimeText(ReadMime);
                // A missing or empty subject becomes "(No Subject)". Each match of the
                // InvalidFileNameChars pattern is then replaced with "_", the result is cut to
                // Email.MaxFileNameLength by TrimFileName, and outer whitespace is trimmed. The
                // null-conditional keeps a null from TrimFileName from throwing here.
                string EmailSubj = !String.IsNullOrEmpty(ChEmail.Subject) ? ChEmail.Subject : "(No Subject)";
                EmailSubject = TrimFileName(Constants.InvalidFileNameChars.Replace(EmailSubj, "_"), ConverterParam.ModuleSettings.Email.MaxFileNameLength)?.Trim();

                // EmailSubject is passed by ref, so the ItemName assigned below is whatever value
                // this call leaves in it, not necessarily the trimmed subject computed above.
                Folder EmailParentFolder = GetEmailParentFolder(SourceEmailItem, ConverterParam, ref EmailSubject);
                // The destination item carries the MIME bytes as read, so the message body is not
                // re-encoded.
                DestinationEmailItem = new EmailItem(ConverterParam.DestinationEmailID, Helper.GetMimeBytesFromEmailRaw(Message.Raw))
                {
                    ItemID = SourceEmailItem.ItemID,
                    ItemName = EmailSubject,
                    ItemDateTime = SourceEmailItem.ItemDateTime,
                    SizeEstimate = SourceEmailItem.SizeEstimate,
                    ParentItemID = EmailParentFolder.DestinationID
                };
            }
            catch (Exception ex)
            { throw new ConvertException("Error convert email item", new Error(ErrorCode.Converter_Item_Conversion_Error, ex)); }

            return DestinationEmailItem;
        }

        /// <summary>
        /// Picks one label to represent a message using a fixed priority: IMPORTANT, then UNREAD,
        /// then STARRED, then INBOX, and otherwise the first label in the list. For example, the
        /// labels INBOX, UNREAD and CATEGORY_SOCIAL give "UNREAD".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetEmailLabelID(List<string> LabelIds)
        {
            // Contains uses ordinal string equality on the enum names, so matching is
            // case-sensitive and a lowercase "important" would not be recognised.
            if (LabelIds.Contains(EmailLabelIDs.IMPORTANT.ToString()))
                return EmailLabelIDs.IMPORTANT.ToString();
            if (LabelIds.Contains(EmailLabelIDs.UNREAD.ToString()))
                return EmailLabelIDs.UNREAD.ToString();
            if (LabelIds.Contains(EmailLabelIDs.STARRED.ToString()))
                return EmailLabelIDs.STARRED.ToString();
            if (LabelIds.Contains(EmailLabelIDs.INBOX.ToString()))
                return EmailLabelIDs.INBOX.ToString();

            // Reached only when none of the four known labels is present; an empty list makes this
            // index throw ArgumentOutOfRangeException.
            return LabelIds[0];
        }

        /// <summary>
        /// Builds an iCalendar CalendarEvent from a Google Calendar Event in one pass. It copies
        /// text fields, converts dates to iCalendar basic format, and derives the all-day flag,
        /// reminder, attendees, transparency, time zones, status and visibility. It then names the
        /// item after the summary and files it under the organizer's folder when one is known.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CalendarItem Convert(CalendarItem SourceCalendarItem, ConverterParam converterParam)
        {
            CalendarItem DestinationCalendarItem = null;
            try
            {
                // The cast requires a Google Calendar Event in Item; anything else throws and is
                // reported as a conversion error.
                global::Google.Apis.Calendar.v3.Data.Event SourcEvent = (global::Google.Apis.Calendar.v3.Data.Event)SourceCalendarItem.Item;
                CalendarEvent DestinationEvent = new CalendarEvent();

                DestinationEvent.Summary = SourcEvent.Summary;
                DestinationEvent.Location = SourcEvent.Location;

                if (SourcEvent.Description != null)
                {
                    // Only multi-line descriptions are turned into HTML. Newlines become <br> and
                    // spaces become &nbsp;, so the spacing survives HTML rendering. A single-line
                    // description is copied unchanged.
                    if (SourcEvent.Description.Contains("\n"))
                    {
                        DestinationEvent.Description = SourcEvent.Description.Replace("\n", "<br>");
                        if (DestinationEvent.Description.Contains(" "))
                        {
                            DestinationEvent.Description = DestinationEvent.Description.Replace(" ", "&nbsp;");
                        }
                    }
                    else
                    {
                        DestinationEvent.Description = SourcEvent.Description;
                    }
                }

                // Sequence is a nullable int, and a null value turns into an empty string here
                // rather than throwing.
                DestinationEvent.UID = SourcEvent.ICalUID;
                DestinationEvent.Sequence = SourcEvent.Sequence.ToString();
                // All-day events carry Date as yyyy-MM-dd and lose their dashes to yyyyMMdd. Timed
                // events carry DateTime, which is converted to UTC and written as
                // yyyyMMddTHHmmssZ. The trailing Z of the second form is what the all-day test
                // below keys on.
                DestinationEvent.StartDate = SourcEvent.Start?.Date != null ? SourcEvent.Start?.Date?.Replace("-", "") : SourcEvent.Start?.DateTime?.ToUniversalTime().ToString("yyyyMMddTHHmmssZ");
                DestinationEvent.EndDate = SourcEvent.End?.Date != null ? SourcEvent.End?.Date?.Replace("-", "") : SourcEvent.End?.DateTime?.ToUniversalTime().ToString("yyyyMMddTHHmmssZ");
                // Created and Updated are read with Value, so an event missing either throws
                // InvalidOperationException and the whole conversion fails as a ConvertException.
                DestinationEvent.CreatedDateTime = SourcEvent.Created.Value.ToUniversalTime().ToString("yyyyMMddTHHmmssZ");
                DestinationEvent.LastModified = SourcEvent.Updated.Value.ToUniversalTime().ToString("yyyyMMddTHHmmssZ");
                // DTSTAMP is the conversion time, so converting the same event twice gives
                // different stamps.
                DestinationEvent.DateStamp = DateTime.UtcNow.ToString("yyyyMMddTHHmmssZ");

                // Only the timed format ends in "Z", so a date-only start marks the event all-day.
                // StartDate must be non-null here; an event with neither Start.Date nor
                // Start.DateTime throws at this call.
                if (!DestinationEvent.StartDate.EndsWith("Z"))
                    DestinationEvent.IsAllDay = true;
                else
                    DestinationEvent.IsAllDay = false;

                // Explicit overrides take precedence over UseDefault. Each override with minutes
                // overwrites the previous one, so the last such override in the list wins; for
                // example, overrides of 30 and then 5 minutes leave a 5-minute reminder.
                global::Google.Apis.Calendar.v3.Data.Event.RemindersData Reminder = SourcEvent.Reminders;
                if (Reminder != null && Reminder.Overrides != null)
                {
                    foreach (EventReminder ent in Reminder.Overrides)
                    {
                        if (ent.Minutes != null)
                        {
                            DestinationEvent.ReminderMinutesBeforeStart = System.Convert.ToInt32(ent.Minutes);
                            DestinationEvent.IsReminderOn = true;
                        }
                    }
                }
                else
                {
                    // When the event uses the calendar's defaults, a fixed 10 minutes is assumed,
                    // because the calendar's real default reminder is not consulted here.
                    if (Reminder != null && Reminder.UseDefault != null && Reminder.UseDefault == true)
                    {
                        DestinationEvent.ReminderMinutesBeforeStart = 10;
                        DestinationEvent.IsReminderOn = true;
                    }
                    else
                    {
                        DestinationEvent.IsReminderOn = false;
                    }
                }



                // Only the first recurrence line is kept, with its "RRULE:" prefix removed. Any
                // further lines, such as EXDATE or extra RRULEs, are not carried over.
                if (SourcEvent.Recurrence != null)
                {
                    DestinationEvent.Recurrence = SourcEvent.Recurrence[0].Replace("RRULE:", "");
                }

                // CN falls back to the email address when there is no display name, and MailTo is
                // always the organizer email.
                if (SourcEvent.Organizer != null)
                {
                    if (SourcEvent.Organizer.Email != null)
                    {
                        DestinationEvent.Organizer = new Organizer();
                    }
                    if (SourcEvent.Organizer.DisplayName != null)
                    {
                        DestinationEvent.Organizer.CN = SourcEvent.Organizer.DisplayName;
                        DestinationEvent.Organizer.MailTo = SourcEvent.Organizer.Email;
                    }
                    else
                    {
                        DestinationEvent.Organizer.CN = SourcEvent.Organizer.Email;
                        DestinationEvent.Organizer.MailTo = SourcEvent.Organizer.Email;
                    }
                }

                // Attendees are copied in source order, skipping the entry flagged as organizer,
                // because the organizer is already written separately above.
                if (SourcEvent.Attendees != null && SourcEvent.Attendees.Count() > 0)
                {
                    if (DestinationEvent.Attendees == null)
                    {
                        DestinationEvent.Attendees = new List<EventAttendees>();
                    }
                    foreach (EventAttendee Eatt in SourcEvent.Attendees)
                    {
                        String ParticipantRole = null;

                        if (Eatt.Organizer != null)
                        {
                            if (Eatt.Organizer == true)
                            {
                                continue;
                            }
                        }
                        // Role precedence: optional wins over resource, and anyone who is neither
                        // is a required participant.
                        if (Eatt.Optional != null && Eatt.Optional == true)
                        {
                            ParticipantRole = "OPT-PARTICIPANT";
                        }
                        else if (Eatt.Resource != null && Eatt.Resource == true)
                        {
                            ParticipantRole = "NON-PARTICIPANT";
                        }
                        else
                        {
                            ParticipantRole = "REQ-PARTICIPANT";
                        }
                        // Both branches build the same attendee; they differ only in CN, which
                        // falls back to the email address when the display name is null.
                        if (Eatt.DisplayName != null)
                        {
                            EventAttendees EAtt = new EventAttendees()
                            {
                                CN = Eatt.DisplayName,
                                MailTo = Eatt.Email,
                                PartStatus = GetResponseStatus(Eatt.ResponseStatus),
                                Role = ParticipantRole
                            };
                            DestinationEvent.Attendees.Add(EAtt);
                        }
                        else
                        {
                            EventAttendees EAtt = new EventAttendees()
                            {
                                CN = Eatt.Email,
                                MailTo = Eatt.Email,
                                PartStatus = GetResponseStatus(Eatt.ResponseStatus),
                                Role = ParticipantRole
                            };
                            DestinationEvent.Attendees.Add(EAtt);
                        }

                    }
                }

                if (SourcEvent.Transparency != null)
                {
                    // The API sends transparency in lowercase, such as "opaque", so it is compared
                    // against the enum name lowercased. Any other value is treated as transparent
                    // and free; a missing one is the API's default, opaque and busy.
                    if (SourcEvent.Transparency.ToString().Equals(Transparency.OPAQUE.ToString().ToLower()))
                    {
                        DestinationEvent.Transp = Transparency.OPAQUE;
                        DestinationEvent.CalendarBusyStatus = CalendarBusyStatus.Busy;
                    }
                    else
                    {
                        DestinationEvent.Transp = Transparency.TRANSPARENT;
                        DestinationEvent.CalendarBusyStatus = CalendarBusyStatus.Free;
                    }
                }
                else
                {
                    DestinationEvent.Transp = Transparency.OPAQUE;
                    DestinationEvent.CalendarBusyStatus = CalendarBusyStatus.Busy;
                }

                // Start must be non-null here. Each zone name goes through GetTimeZoneId before
                // SetTimeZone, because FindSystemTimeZoneById there needs a system id rather than
                // an IANA name.
                if (SourcEvent.Start.TimeZone != null)
                {
                    DestinationEvent.StartTimeZone = GetTimeZoneId(SourcEvent.Start.TimeZone);
                    SetTimeZone(DestinationEvent, DestinationEvent.StartTimeZone);
                }
                else
                {
                    // Without an event-level zone, the calendar's own zone is used, and failing
                    // that the local machine's standard zone name.
                    DestinationEvent.StartTimeZone = (SourceCalendarItem?.TimeZone != null) ? GetTimeZoneId(SourceCalendarItem.TimeZone) : TimeZoneInfo.Local.StandardName;
                    SetTimeZone(DestinationEvent, DestinationEvent.StartTimeZone);
                }

                // This second SetTimeZone call fills TZOFFSETTO, because the start call above has
                // already filled TZOFFSETFROM; reversing the two blocks would swap the offsets.
                if (SourcEvent.End.TimeZone != null)
                {
                    DestinationEvent.EndTimeZone = GetTimeZoneId(SourcEvent.End.TimeZone);
                    SetTimeZone(DestinationEvent, DestinationEvent.EndTimeZone);
                }
                else
                {
                    DestinationEvent.EndTimeZone = (SourceCalendarItem?.TimeZone != null) ? GetTimeZoneId(SourceCalendarItem.TimeZone) : TimeZoneInfo.Local.StandardName;
                    SetTimeZone(DestinationEvent, DestinationEvent.EndTimeZone);
                }

                if (SourcEvent.Location != null)
                {
                    DestinationEvent.Location = SourcEvent.Location;
                }

                // Statuses other than the three listed leave Status at whatever default
                // CalendarEvent gives it.
                if (SourcEvent.Status != null)
                {
                    switch (SourcEvent.Status)
                    {
                        case "confirmed":
                            {
                                DestinationEvent.Status = EventStatus.CONFIRMED;
                                break;
                            }
                        case "cancelled":
                            {
                                DestinationEvent.Status = EventStatus.CANCELLED;
                                break;
                            }
                        case "tentative":
                            {
                                DestinationEvent.Status = EventStatus.TENTATIVE;
                                break;
                            }
                    }
                }

                // Google's "private" and "public" map directly. Any other visibility string,
                // including "default" and "confidential", becomes CONFIDENTIAL.
                if (SourcEvent.Visibility != null)
                {
                    if (SourcEvent.Visibility.Equals(Visibility.PRIVATE.ToString().ToLower()))
                    {
                        DestinationEvent.Visibility = Visibility.PRIVATE;
                    }
                    else if (SourcEvent.Visibility.Equals(Visibility.PUBLIC.ToString().ToLower()))
                    {
                        DestinationEvent.Visibility = Visibility.PUBLIC;
                    }
                    else
                    {
                        DestinationEvent.Visibility = Visibility.CONFIDENTIAL;
                    }
                }

                DestinationCalendarItem = new CalendarItem(converterParam.DestinationEmailID, DestinationEvent);
                // A summary that is null, empty or only whitespace gives "(NoName)". The name is
                // then sanitised with the same invalid-character pattern and trimmed to
                // Calendar.MaxFileNameLength, as email names are.
                String Name = !String.IsNullOrEmpty(SourcEvent.Summary) && !String.IsNullOrWhiteSpace(SourcEvent.Summary) ? SourcEvent.Summary : "(NoName)";
                DestinationCalendarItem.ItemName = TrimFileName(Constants.InvalidFileNameChars.Replace(Name, "_"), converterParam.ModuleSettings.Calendar.MaxFileNameLength)?.Trim();
                // The parent folder is looked up by organizer email; without one, ParentItemID
                // keeps whatever the CalendarItem constructor set.
                if (SourcEvent.Organizer != null && SourcEvent.Organizer.Email != null)
                {
                    Folder ParentFolder = GetFolder(SourcEvent.Organizer.Email, converterParam);
                    DestinationCalendarItem.ParentItemID = ParentFolder?.DestinationID;
                }
            }
            catch (Exception ex)
            { throw new ConvertException("Error convert calendar item", new Error(ErrorCode.Converter_Item_Conversion_Error, ex)); }
            return DestinationCalendarItem;
        }

        /// <summary>
        /// Supplies the PartStatus of each attendee from the attendee's responseStatus string;
        /// tentative maps to TENTATIVE.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PrinoVex.Web.FileSystem.Documents.ICalendar.EventStatus GetResponseStatus(string SourceStatus)
        {
            // This maps attendee response strings onto event status values: accepted is
            // confirmed and declined cancelled. Any unmatched string, including null, gives NONE.
            switch (SourceStatus)
            {
                case "accepted":
                    return EventStatus.CONFIRMED;
                case "declined":
                    return EventStatus.CANCELLED;
                case "tentative":
                    return EventStatus.TENTATIVE;
                default:
                    break;
            }
            return EventStatus.NONE;
        }

        /// <summary>
        /// Writes a "+hhmm" or "-hhmm" offset string from the zone's base UTC offset. The first
        /// call for an event fills TZOFFSETFROM and any later call fills TZOFFSETTO. Daylight
        /// saving is not applied, because only BaseUtcOffset is read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetTimeZone(CalendarEvent DestinationEvent, String EventTimeZone)
        {
            // An id that the system does not know makes this throw TimeZoneNotFoundException,
            // which Convert wraps as a conversion error.
            TimeZoneInfo tz = TimeZoneInfo.FindSystemTimeZoneById(EventTimeZone);
            // The sign is taken from the display name. A zone whose display name has neither "+"
            // nor "-" sets no offset, and one that contains both runs both blocks.
            if (tz.DisplayName.Contains("+"))
            {
                if (DestinationEvent.TZOFFSETFROM == null)
                {
                    // Positive offsets print as hh:mm:ss. For example, 05:30:00 becomes "053000",
                    // Remove(4) keeps "0530", and the result is "+0530".
                    DestinationEvent.TZOFFSETFROM = "+" + tz.BaseUtcOffset.ToString().Replace(":", "").Remove(4);
                }
                else
                {
                    DestinationEvent.TZOFFSETTO = "+" + tz.BaseUtcOffset.ToString().Replace(":", "").Remove(4);
                }
            }
            if (tz.DisplayName.Contains("-"))
            {
                if (DestinationEvent.TZOFFSETFROM == null)
                {
                    // Negative offsets print with their own minus sign, so one more character is
                    // kept. For example, -08:00:00 becomes "-080000" and Remove(5) gives "-0800".
                    DestinationEvent.TZOFFSETFROM = tz.BaseUtcOffset.ToString().Replace(":", "").Remove(5);
                }
                else
                {
                    DestinationEvent.TZOFFSETTO = tz.BaseUtcOffset.ToString().Replace(":", "").Remove(5);
                }
            }
        }

        /// <summary>
        /// Maps an IANA zone name to a system zone id and returns null for null input.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private String GetTimeZoneId(String TimeZone)
        {
            String TimeZoneName = null;
            try
            {
                if (TimeZone != null)
                {
                    // TZConvert.IanaToWindows throws for names it cannot map, and that exception
                    // is what selects the fallback below.
                    TimeZoneName = TZConvert.IanaToWindows(TimeZone);
                }
            }
            catch (Exception)
            {
                // The fallback's result is returned as is; if it is not a valid id,
                // FindSystemTimeZoneById in SetTimeZone fails later.
                TimeZoneName = Helper.OslonTimeZoneToSystemTimeZoneName(TimeZone);
            }
            return TimeZoneName;
        }

        /// <summary>
        /// Maps a People API Person onto a vCard 2.1. Each vCard slot takes the first matching
        /// value. Every other value is written as labelled lines into PropertySetInBody, which
        /// becomes an "Other Properties" block appended to the note. The method then sets the
        /// source item's parent id from its group membership and builds the destination ContactItem
        /// under the resolved folder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ContactItem Convert(ContactItem ContactItem, ConverterParam converterParam)
        {
            ContactItem DestinationContactItem = null;
            try
            {
                global::Google.Apis.PeopleService.v1.Data.Person SourceContact = (global::Google.Apis.PeopleService.v1.Data.Person)ContactItem.Item;
                // A 2.1 vCard is created. Its HomeContact, WorkContact, Mobile, address and other
                // slot properties are read below before being assigned, so they must already exist
                // on a new VCard.
                VCard DestinationVcard = new VCard(VCardVersion.V2_1);
                // Collects every overflow and unslotted value in order of appearance. Its length
                // decides at the end whether the "Other Properties" block is added to the note at
                // all.
                StringBuilder PropertySetInBody = new StringBuilder();
                // Only the first organization supplies company, title and department; any further
                // organizations are not copied.
                if (SourceContact.Organizations?.Count() > 0)
                {
                    DestinationVcard.Organization = SourceContact.Organizations[0].Name;
                    DestinationVcard.JobTitle = SourceContact.Organizations[0].Title;
                    DestinationVcard.Department = SourceContact.Organizations[0].Department;
                }
                // The vCard's full name is the last-first display form, so a contact shown as "Ada
                // Lovelace" gets "Lovelace, Ada".
                if (SourceContact.Names?[0] != null)
                {
                    DestinationVcard.Prefix = SourceContact.Names[0].HonorificPrefix;
                    DestinationVcard.Suffix = SourceContact.Names[0].HonorificSuffix;
                    DestinationVcard.FirstName = SourceContact.Names[0].GivenName;
                    DestinationVcard.MiddleName = SourceContact.Names[0].MiddleName;
                    DestinationVcard.LastName = SourceContact.Names[0].FamilyName;
                    DestinationVcard.FullName = SourceContact.Names[0].DisplayNameLastFirst;
                }
                // When several nicknames exist, the last one in the list is used.
                if (SourceContact.Nicknames?.Count > 0)
                {
                    DestinationVcard.NickName = SourceContact.Nicknames[SourceContact.Nicknames.Count - 1].Value;
                }
                if (SourceContact.Birthdays?.Count > 0)
                {
                    // A structured date with a year is preferred, and each of its parts is cast
                    // from a nullable value. The free-text birthday is used only when no
                    // structured date produced a value.
                    if (SourceContact.Birthdays[0].Date != null && SourceContact.Birthdays[0].Date.Year > 0)
                    {
                        DateTime dateTime = new DateTime((int)SourceContact.Birthdays[0].Date.Year, (int)SourceContact.Birthdays[0].Date.Month, (int)SourceContact.Birthdays[0].Date.Day);
                        DestinationVcard.BirthDate = dateTime.ToString("yyyyMMdd");
                    }
                    if ((DestinationVcard.BirthDate == null) && (SourceContact.Birthdays[0].Text != null))
                    {
                        DestinationVcard.BirthDate = SourceContact.Birthdays[0].Text;
                    }

                }
                // The first biography becomes the note, and the empty line appended here separates
                // it from the overflow block. That empty line alone is enough to make the builder
                // non-empty, so the "Other Properties" block is added.
                if (SourceContact.Biographies != null)
                {
                    DestinationVcard.Note = SourceContact.Biographies[0].Value;
                    PropertySetInBody.AppendLine();
                }
                // The Website heading is written whenever Urls is present, even if every URL then
                // fills a vCard slot. Each slot value keeps a trailing space.
                if (SourceContact?.Urls != null)
                {
                    PropertySetInBody.AppendLine($"{EndLine}------------------------ Website ------------------------");
                    DestinationVcard.WorkPage = new List<string>();
                    DestinationVcard.HomePage = new List<string>();
                    foreach (Url SourceUrl in SourceContact.Urls)
                    {
                        if (SourceUrl.Type != null)
                        {
                            switch (SourceUrl.Type)
                            {
                                case "work":
                                    // Only the first work URL fills WorkPage; each later one goes
                                    // to the body as "FormattedType : value".
                                    if (DestinationVcard.WorkPage.Count() == 0)
                                    {
                                        DestinationVcard.WorkPage.Add(SourceUrl.Value + " ");
                                        break;
                                    }
                                    else
                                    {
                                        PropertySetInBody.AppendLine(SourceUrl.FormattedType + " : " + SourceUrl.Value + " ");
                                    }
                                    break;
                                // Three spellings of the home type share one HomePage slot, which
                                // holds the first of them; the rest go to the body.
                                case "home":
                                case "home-page":
                                case "homePage":
                                    if (DestinationVcard.HomePage.Count() == 0)
                                    {
                                        DestinationVcard.HomePage.Add(SourceUrl.Value + " ");
                                    }
                                    else
                                    {
                                        PropertySetInBody.AppendLine(SourceUrl.FormattedType + " : " + SourceUrl.Value + " ");
                                    }
                                    break;
                                default:
                                    PropertySetInBody.AppendLine(SourceUrl.FormattedType + " : " + SourceUrl.Value + " ");
                                    break;
                            }
                        }
                        else
                        {
                            // URLs with no type are listed under "( No Label )".
                            PropertySetInBody.AppendLine("( No Label ) : " + SourceUrl.Value + " ");
                        }
                    }
                }
                // File-as values have no vCard slot, so each one is written to the body.
                if (SourceContact.FileAses?.Count > 0)
                {
                    PropertySetInBody.AppendLine($"{EndLine}------------------------ File As ------------------------{EndLine}");
                    foreach (var fa in SourceContact.FileAses)
                    {
                        PropertySetInBody.AppendLine("File as : " + fa.Value);
                    }
                }
                // One shared Email list serves both types. Only the first work or home address
                // becomes the vCard email, suffixed with " WORK" or " HOME"; every later address
                // of either type goes to the body. For example, a home address followed by a work
                // address gives "value HOME" in the slot and the work address in the note.
                if (SourceContact.EmailAddresses?.Count() > 0)
                {
                    PropertySetInBody.AppendLine($"{EndLine}------------------------ Email ------------------------{EndLine}");
                    DestinationVcard.Email = new List<string>();
                    foreach (EmailAddress SourceEmailAddress in SourceContact.EmailAddresses)
                    {
                        if (SourceEmailAddress.Type != null)
                        {
                            switch (SourceEmailAddress.Type)
                            {
                                case "work":
                                    if (DestinationVcard.Email.Count() == 0)
                                    {
                                        DestinationVcard.Email.Add(SourceEmailAddress.Value + " " + EmailAddressType.WORK.ToString());
                                    }
                                    else
                                    {
                                        PropertySetInBody.AppendLine(SourceEmailAddress.FormattedType + " : " + SourceEmailAddress.Value + " ");
                                    }
                                    break;
                                case "home":
                                    if (DestinationVcard.Email.Count() == 0)
                                    {
                                        DestinationVcard.Email.Add(SourceEmailAddress.Value + " " + EmailAddressType.HOME.ToString());
                                    }
                                    else
                                    {
                                        PropertySetInBody.AppendLine(SourceEmailAddress.FormattedType + " : " + SourceEmailAddress.Value + " ");
                                    }
                                    break;
                                default:
                                    PropertySetInBody.AppendLine(SourceEmailAddress.FormattedType + " : " + SourceEmailAddress.Value + " ");
                                    break;
                            }
                        }
                        else
                        {
                            PropertySetInBody.AppendLine("( No Label ) : " + SourceEmailAddress.Value + " ");
                        }
                    }
                }

                // Phone routing keys on FormattedType, the display label, not on the raw type. A
                // label outside the listed cases, including "Main", goes to the body.
                if (SourceContact.PhoneNumbers != null)
                {
                    PropertySetInBody.AppendLine($"{EndLine}------------------------ Phone Numbers ------------------------{EndLine}");
                    DestinationVcard.ContactNumber = new List<ContactNumber>();
                    foreach (var Number in SourceContact.PhoneNumbers)
                    {
                        if (Number.FormattedType != null)
                        {
                            switch (Number.FormattedType)
                            {
                                // Each slot holds the first number with its label; a second number
                                // with the same label is written to the body instead.
                                case "Home":
                                    if (DestinationVcard.HomeContact.Number == null)
                                    {
                                        DestinationVcard.HomeContact.Number = Number.Value;
                                    }
                                    else
                                    {
                                        PropertySetInBody.AppendLine(Number.FormattedType + " : " + Number.Value);
                                    }
                                    break;
                                case "Work":
                                    if (DestinationVcard.WorkContact.Number == null)
                                    {
                                        DestinationVcard.WorkContact.Number = Number.Value;
                                    }
                                    else
                                    {
                                        PropertySetInBody.AppendLine(Number.FormattedType + " : " + Number.Value);
                                    }
                                    break;
                                case "Mobile":
                                    if (DestinationVcard.Mobile.Number == null)
                                    {
                                        DestinationVcard.Mobile.Number = Number.Value;
                                    }
                                    else
                                    {
                                        PropertySetInBody.AppendLine(Number.FormattedType + " : " + Number.Value);
                                    }
                                    break;
                                case "Home Fax":
                                    if (DestinationVcard.HomeFax.Number == null)
                                    {
                                        DestinationVcard.HomeFax.Number = Number.Value;
                                    }
                                    else
                                    {
                                        PropertySetInBody.AppendLine(Number.FormattedType + " : " + Number.Value);
                                    }
                                    break;
                                case "Pager":
                                    if (DestinationVcard.Pager.Number == null)
                                    {
                                        DestinationVcard.Pager.Number = Number.Value;
                                    }
                                    else
                                    {
                                        PropertySetInBody.AppendLine(Number.FormattedType + " : " + Number.Value);
                                    }
                                    break;
                                case "Work Fax":
                                    if (DestinationVcard.WorkFax.Number == null)
                                    {
                                        DestinationVcard.WorkFax.Number = Number.Value;
                                    }
                                    else
                                    {
                                        PropertySetInBody.AppendLine(Number.FormattedType + " : " + Number.Value);
                                    }
                                    break;
                                case "Main":
                                    PropertySetInBody.AppendLine(Number.FormattedType + " : " + Number.Value);
                                    break;
                                default:
                                    PropertySetInBody.AppendLine(Number.FormattedType + " : " + Number.Value);
                                    break;
                            }
                        }
                        else
                        {
                            PropertySetInBody.AppendLine("( No Label ) : " + Number.Value);
                        }
                    }
                }
                // Each address fills the empty work or home slot, or else is written as its own
                // section through SetAddressInBody.
                if (SourceContact.Addresses != null)
                {
                    PropertySetInBody.AppendLine();
                    DestinationVcard.Address = new List<Address>();
                    foreach (var Addresses in SourceContact.Addresses)
                    {
                        // The ISO country code is turned into its English country name and written
                        // back onto the source address object. A code that RegionInfo does not
                        // recognise throws ArgumentException, which fails the whole contact
                        // conversion.
                        if (Addresses.CountryCode != null)
                        {
                            var region = new System.Globalization.RegionInfo(Addresses.CountryCode);
                            Addresses.Country = region.EnglishName;
                        }
                        if (Addresses.Type != null)
                        {
                            switch (Addresses.Type)
                            {
                                case "work":
                                    // A slot counts as empty when city, country, street and state
                                    // are all null, so the first address of each type fills it and
                                    // later ones go to the body.
                                    if (DestinationVcard.WorkAddress.City == null && DestinationVcard.WorkAddress.Country == null && DestinationVcard.WorkAddress.StreetAddress == null && DestinationVcard.WorkAddress.State == null && Addresses.Type == "work")
                                    {
                                        DestinationVcard.WorkAddress = new Address(AddressType.WORK);
                                        DestinationVcard.WorkAddress = SetAddress(Addresses, AddressType.WORK);
                                        // The vCard address built by SetAddress carries no PO box,
                                        // so a PO box on a slotted address is written to the body
                                        // under its own heading.
                                        if (Addresses.PoBox != null)
                                        {
                                            PropertySetInBody.AppendLine($"{EndLine}------------------------ {Addresses.FormattedType} PO Box------------------------");
                                            PropertySetInBody.AppendLine(Addresses.PoBox + $"{EndLine}");
                                        }
                                    }
                                    else
                                    {
                                        PropertySetInBody = SetAddressInBody(PropertySetInBody, Addresses);
                                    }
                                    break;
                                case "home":
                                    if (DestinationVcard.HomeAddress.City == null && DestinationVcard.HomeAddress.Country == null && DestinationVcard.HomeAddress.StreetAddress == null && DestinationVcard.HomeAddress.State == null && Addresses.Type == "home")
                                    {
                                        DestinationVcard.HomeAddress = new Address(AddressType.HOME);
                                        DestinationVcard.HomeAddress = SetAddress(Addresses, AddressType.HOME);
                                        if (Addresses.PoBox != null)
                                        {
                                            PropertySetInBody.AppendLine($"{EndLine}------------------------ {Addresses.FormattedType} Po Box------------------------");
                                            PropertySetInBody.AppendLine(Addresses.PoBox + $"{EndLine}");
                                        }
                                    }
                                    else
                                    {
                                        PropertySetInBody = SetAddressInBody(PropertySetInBody, Addresses);
                                    }
                                    break;
                                default:
                                    PropertySetInBody = SetAddressInBody(PropertySetInBody, Addresses);
                                    break;
                            }
                        }
                        else
                        {
                            PropertySetInBody = SetAddressInBody(PropertySetInBody, Addresses);
                        }

                    }
                }
                // Phonetic parts are read from every name, not only the first; each name with any
                // phonetic part adds its own Phonetic section.
                for (int i = 0; i < SourceContact.Names?.Count; i++)
                {
                    if (SourceContact.Names[i].PhoneticGivenName != null || SourceContact.Names[i].PhoneticMiddleName != null || SourceContact.Names[i].PhoneticFamilyName != null)
                    {
                        PropertySetInBody.AppendLine($"{EndLine}------------------------ Phonetic ------------------------{EndLine}");
                        if (!string.IsNullOrEmpty(SourceContact.Names[i].PhoneticGivenName))
                            PropertySetInBody.AppendLine(" Phonetic First  : " + SourceContact.Names[i].PhoneticGivenName);

                        if (!string.IsNullOrEmpty(SourceContact.Names[i].PhoneticMiddleName))
                            PropertySetInBody.AppendLine(" Phonetic Middle : " + SourceContact.Names[i].PhoneticMiddleName);

                        if (!string.IsNullOrEmpty(SourceContact.Names[i].PhoneticFamilyName))
                            PropertySetInBody.AppendLine(" Phonetic Last : " + SourceContact.Names[i].PhoneticFamilyName);
                    }
                }
                // Relations are written as "label : person", and entries without a type use "( No
                // Label )".
                if (SourceContact.Relations?.Count > 0)
                {
                    PropertySetInBody.AppendLine($"{EndLine}------------------------ Relationship ------------------------{EndLine}");
                    foreach (var Relation in SourceContact.Relations)
                    {
                        if (Relation.Type != null)
                        {
                            PropertySetInBody.AppendLine(Relation.FormattedType + " : " + Relation.Person);
                        }
                        else
                        {
                            PropertySetInBody.AppendLine("( No Label ) : " + Relation.Person);
                        }
                    }
                }
                // Chat entries are written as "protocol : username", with the protocol text
                // stripped up to its last '#'.
                if (SourceContact.ImClients?.Count > 0)
                {
                    PropertySetInBody.AppendLine($"{EndLine}------------------------ Chat ------------------------{EndLine}");
                    for (int i = 0; i < SourceContact.ImClients.Count; i++)
                    {
                        // The cut position comes from Protocol but is applied to
                        // FormattedProtocol. When Protocol has no '#', LastIndexOf returns -1 and
                        // the +1 makes it 0, so the whole FormattedProtocol is kept.
                        if (!string.IsNullOrEmpty(SourceContact.ImClients[i].FormattedProtocol))
                        {
                            PropertySetInBody.AppendLine(SourceContact.ImClients[i].FormattedProtocol.Substring(SourceContact.ImClients[i].Protocol.LastIndexOf('#') + 1) + " : " + SourceContact.ImClients[i].Username);
                        }
                        else
                        {
                            // This branch is reached only when FormattedProtocol is null or empty,
                            // so that part of the line contributes nothing beyond the label and
                            // username.
                            PropertySetInBody.AppendLine("( No Label ) : " + SourceContact.ImClients[i].FormattedProtocol + " " + SourceContact.ImClients[i].Username);
                        }

                    }
                }
                // User-defined fields have no vCard slot and are listed as "key : value" pairs.
                if (SourceContact.UserDefined?.Count > 0)
                {
                    PropertySetInBody.AppendLine($"{EndLine}------------------------ Custom ------------------------{EndLine}");
                    foreach (var UserProps in SourceContact.UserDefined)
                    {
                        PropertySetInBody.AppendLine(UserProps.Key + " : " + UserProps.Value);
                    }
                }
                // Each event date is rebuilt from its nullable year, month and day and written as
                // yyyyMMdd. A missing year, month or day makes the cast or the DateTime
                // constructor throw and fails the conversion.
                if (SourceContact.Events != null)
                {
                    if (SourceContact.Events?.Count > 0)
                    {
                        PropertySetInBody.AppendLine($"{EndLine}------------------------ Events ------------------------{EndLine}");
                        foreach (var Events in SourceContact.Events)
                        {
                            if (Events.Type != null)
                            {
                                DateTime dateTime = new DateTime((int)Events.Date.Year, (int)Events.Date.Month, (int)Events.Date.Day);
                                PropertySetInBody.AppendLine(Events.FormattedType + " : " + dateTime.ToString("yyyyMMdd"));
                            }
                            else
                            {
                                DateTime dateTime = new DateTime((int)Events.Date.Year, (int)Events.Date.Month, (int)Events.Date.Day);
                                PropertySetInBody.AppendLine("( No Label ) : " + dateTime.ToString("yyyyMMdd"));
                            }

                        }
                    }
                }
                // SIP addresses are written under an "Internet call" heading, with "( No Label )"
                // when no type is set.
                if (SourceContact.SipAddresses?.Count > 0)
                {
                    PropertySetInBody.AppendLine($"{EndLine}----------------------- Internet call ------------------------{EndLine}");
                    for (int i = 0; i < SourceContact.SipAddresses.Count; i++)
                    {
                        if (SourceContact.SipAddresses[i].Type != null)
                        {
                            PropertySetInBody.AppendLine(SourceContact.SipAddresses[i].FormattedType + " : " + SourceContact.SipAddresses[i].Value);
                        }
                        else
                        {
                            PropertySetInBody.AppendLine("( No Label ) : " + SourceContact.SipAddresses[i].Value);
                        }

                    }
                }
                // The final note is the original note (the first biography, or null), a separator
                // line, an "Other Properties" title and then every collected section. A null note
                // simply concatenates as empty.
                if (PropertySetInBody.Length > 0)
                    DestinationVcard.Note = DestinationVcard.Note + EndLine + "--------------------------------" + EndLine + EndLine + " Other Properties " + EndLine + EndLine + PropertySetInBody;
                // An empty source name falls back to "No Name" before GetContactParentFolder gets
                // a chance to change it through the ref parameter.
                String ItemName = !String.IsNullOrEmpty(ContactItem.ItemName) ? ContactItem.ItemName : "No Name";

                // A contact whose first membership names a contact group is filed under
                // myContacts. Otherwise (no membership, or a domain one) the parent is a group feed
                // path built from the user's address split at "@", which needs exactly one "@".
                if (SourceContact.Memberships?.FirstOrDefault()?.ContactGroupMembership?.ContactGroupResourceName?.Count() > 0)
                {
                    ContactItem.ParentItemID = "contactGroups/myContacts";
                }
                else
                {
                    var UserEmail = ContactItem.UserEmailID.Split('@');
                    var link = $"http://www.google.com/m8/feeds/groups/{UserEmail[0]}%40{UserEmail[1]}/base/6";
                    ContactItem.ParentItemID = link;
                }
                // This relies on ParentItemID having been set just above, because the folder
                // lookup is made from the source item.
                Folder ContactParentFolder = GetContactParentFolder(ContactItem, converterParam, ref ItemName);
                DestinationVcard.Photobytes = ContactItem.Photobytes;
                // When no parent folder is resolved, the contact is filed under "ROOT". The photo
                // bytes are copied both onto the vCard and onto the item.
                DestinationContactItem = new ContactItem(converterParam.DestinationEmailID, DestinationVcard)
                {
                    IsPartialData = ContactItem.IsPartialData,
                    ItemDateTime = ContactItem.ItemDateTime,
                    ItemID = ContactItem.ItemID,
                    ItemName = ItemName,
                    ParentItemID = ContactParentFolder == null ? "ROOT" : ContactParentFolder.DestinationID,
                    Path = ContactItem.Path,
                    Photobytes = ContactItem.Photobytes
                };
            }
            catch (Exception ex)
            { throw new ConvertException("Error convert contact item", new Error(ErrorCode.Converter_Item_Conversion_Error, ex)); }
            return DestinationContactItem;
        }

        /// <summary>
        /// Builds a vCard address of the given type from a People API address. Street and extended
        /// address are joined with a space, so a missing extended part leaves a trailing space.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Address SetAddress(global::Google.Apis.PeopleService.v1.Data.Address SourceAddress, AddressType type)
        {
            Address Addresses = new Address(type)
            {
                StreetAddress = SourceAddress.StreetAddress + " " + SourceAddress.ExtendedAddress,
                State = SourceAddress.Region,
                City = SourceAddress.City,
                Country = SourceAddress.Country,
                PostalCode = SourceAddress.PostalCode
            };
            return Addresses;
        }

        /// <summary>
        /// Writes one titled address section, with a line for each non-null part, and ends with a
        /// blank line. The same builder is returned, which lets the callers reassign their variable
        /// without changing which builder they hold.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public StringBuilder SetAddressInBody(StringBuilder PropertySetInBody, global::Google.Apis.PeopleService.v1.Data.Address Addresses)
        {
            PropertySetInBody.AppendLine($"{EndLine}------------------------{Addresses.FormattedType} Address ------------------------{EndLine}");
            // Street is written when either part exists; a null part concatenates as empty,
            // leaving a stray space at one end.
            if (Addresses.StreetAddress != null || Addresses.ExtendedAddress != null)
            {
                PropertySetInBody.AppendLine("Street : " + Addresses.StreetAddress + " " + Addresses.ExtendedAddress);
            }
            if (Addresses.Region != null)
            {
                PropertySetInBody.AppendLine("State : " + Addresses.Region);
            }
            if (Addresses.City != null)
            {
                PropertySetInBody.AppendLine("City : " + Addresses.City);
            }
            if (Addresses.Country != null)
            {
                PropertySetInBody.AppendLine("CountryOrRegion : " + Addresses.Country);
            }
            if (Addresses.PostalCode != null)
            {
                PropertySetInBody.AppendLine("PostalCode : " + Addresses.PostalCode);
            }
            if (Addresses.PoBox != null)
            {
                PropertySetInBody.AppendLine("Pobox : " + Addresses.PoBox);
            }
            PropertySetInBody.AppendLine();
            return PropertySetInBody;
        }

        /// <summary>
        /// Sets EndLine to a bare line feed, so the headings in contact notes use "\n" unless a
        /// caller replaces the field.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GoogleToFileSystem()
        {
            EndLine = "\n";
        }
    }
}
