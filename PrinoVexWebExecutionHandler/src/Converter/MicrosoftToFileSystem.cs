/*
 * Converts mailbox items read from Microsoft services into file-system items. An EWS email keeps
 * its raw MIME bytes, a Graph calendar event becomes an iCalendar event, and a Graph contact
 * becomes a vCard 2.1 card. Each Convert override casts the source item's Item to the provider
 * type and builds the target document. It then derives a file name from the subject or item name
 * and resolves the destination parent folder through inherited helpers. Calendar conversion runs
 * the start zone and then the end zone through GetTimeZoneId and SetTimeZone, and GetRecurrence
 * dispatches to per-frequency builders that share the BYDAY, BYSETPOS and UNTIL helpers to
 * assemble an RRULE. Any exception inside a Convert is rethrown as ConvertException carrying
 * ErrorCode.ConvertItemFailed.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.Common;
using PrinoVex.Web.FileSystem.Documents.ICalendar;
using PrinoVex.Web.FileSystem.Documents.VCards;
using TimeZoneConverter;
using DayOfWeek = Microsoft.Graph.DayOfWeek;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// Overrides the three item conversions of ProviderToFileSystem and declares no fields, so each
    /// call works only on its own locals. TrimFileName, GetFolder, GetEmailParentFolder and
    /// GetContactParentFolder are inherited.
    /// </summary>
    public class MicrosoftToFileSystem : ProviderToFileSystem
    {
        /// <summary>
        /// The cast below expects an EWS EmailMessage, so any other item type throws
        /// InvalidCastException and is rethrown as ConvertException. The result reuses the source
        /// ID, date and size estimate, and only the name and parent are derived here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override PrinoVex.Web.Common.EmailItem Convert(PrinoVex.Web.Common.EmailItem SourceEmailItem, ConverterParam ConverterParam)
        {
            PrinoVex.Web.Common.EmailItem targetEmailItem = null;
            string filename = null;
            byte[] sourceMimeContent = null;
            Chilkat.Email SourceEmail = null;
            try
            {
                Microsoft.Exchange.WebServices.Data.EmailMessage sourceEmailMessage = (Microsoft.Exchange.WebServices.Data.EmailMessage)SourceEmailItem.Item;
                // The EWS MIME bytes are loaded into Chilkat only to read the subject. The bytes
                // themselves become the stored message content, so 8-bit parts in any charset
                // are written as they came.
                sourceMimeContent = sourceEmailMessage.MimeContent.Content;
                SourceEmail = new Chilkat.Email();
                SourceEmail.SetFromMimeBytes(sourceMimeContent);
                // A null or empty subject becomes "(No Subject)". Each match of the
                // InvalidFileNameChars pattern is then replaced by an underscore, so the name can
                // be used as a file name.
                string Subject = SourceEmail.Subject != null && SourceEmail.Subject.Length > 0 ? SourceEmail.Subject : "(No Subject)";
                Subject = PrinoVex.Web.Common.Constants.InvalidFileNameChars.Replace(Subject, "_");
                // TrimFileName caps the name at the email MaxFileNameLength setting. The
                // null-conditional keeps a null result from throwing before Trim removes outer
                // spaces.
                filename = TrimFileName(Subject, ConverterParam.ModuleSettings.Email.MaxFileNameLength)?.Trim();
                // filename is passed by ref, so the parent-folder lookup may rewrite it, and
                // ItemName takes whatever value that call leaves. The folder's DestinationID
                // becomes the new parent.
                PrinoVex.Web.DataProvider.Model.Resource.Folder destinationParent = GetEmailParentFolder(SourceEmailItem, ConverterParam, ref filename);
                // The constructor receives the destination mailbox ID and the same MIME bytes that
                // were read from the source.
                targetEmailItem = new PrinoVex.Web.Common.EmailItem(ConverterParam.DestinationEmailID, sourceMimeContent)
                {
                    ItemID = SourceEmailItem.ItemID,
                    ItemName = filename,
                    ItemDateTime = SourceEmailItem.ItemDateTime,
                    SizeEstimate = SourceEmailItem.SizeEstimate,
                    ParentItemID = destinationParent.DestinationID,
                };
            }
            catch (Exception ex)
            {
                // Failures from the cast, the MIME load, the name steps or the folder lookup all
                // surface as this one exception type. The original exception is kept inside the
                // Error.
                throw new ConvertException($"Error convert email item", new PrinoVex.Web.Common.Error(ErrorCode.ConvertItemFailed, ex));
            }
            return targetEmailItem;
        }

        /// <summary>
        /// Builds an iCalendar CalendarEvent field by field from a Graph Event. Times, zones, busy
        /// status, location, recurrence, body, organizer, attendees, transparency, status,
        /// visibility and reminder are set in that order. Name and parent are then set on the
        /// wrapping CalendarItem.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override PrinoVex.Web.Common.CalendarItem Convert(PrinoVex.Web.Common.CalendarItem SourceCalendarItem, ConverterParam converterParam)
        {
            PrinoVex.Web.Common.CalendarItem targetCalendarItem = null;

            string recurrence = "";

            try 
            {
                Microsoft.Graph.Event sourceCalendarEvent = (Microsoft.Graph.Event)(SourceCalendarItem.Item);
                // The destination event starts empty, and every property below is set only where
                // the source offers a value, so unmapped properties keep whatever the
                // CalendarEvent constructor gives them.
                PrinoVex.Web.FileSystem.Documents.ICalendar.CalendarEvent destinationCalendarEvent = new PrinoVex.Web.FileSystem.Documents.ICalendar.CalendarEvent();

                destinationCalendarEvent.Summary = sourceCalendarEvent.Subject;
                // The iCalendar UID is taken from the Graph ICalUId, not from the Graph item ID.
                destinationCalendarEvent.UID = sourceCalendarEvent.ICalUId;
                // Start and End are parsed with the current culture and shifted to UTC from the
                // event's own zone, else the item's, else the server's. The result is formatted
                // as a basic iCalendar UTC stamp, e.g. 2024-03-05 09:30 at UTC+1 ->
                // "20240305T083000Z".
                destinationCalendarEvent.StartDate = TimeZoneInfo.ConvertTimeToUtc(System.Convert.ToDateTime(sourceCalendarEvent.Start.DateTime), TimeZoneInfo.FindSystemTimeZoneById(sourceCalendarEvent.Start.TimeZone ?? SourceCalendarItem?.TimeZone ?? TimeZoneInfo.Local.Id)).ToString("yyyyMMddTHHmmssZ");
                destinationCalendarEvent.EndDate = TimeZoneInfo.ConvertTimeToUtc(System.Convert.ToDateTime(sourceCalendarEvent.End.DateTime), TimeZoneInfo.FindSystemTimeZoneById(sourceCalendarEvent.End.TimeZone ?? SourceCalendarItem?.TimeZone ?? TimeZoneInfo.Local.Id)).ToString("yyyyMMddTHHmmssZ");
                // CreatedDateTime and LastModifiedDateTime are nullable, and .Value on a missing
                // one throws into the catch. DateStamp records the moment of conversion, not a
                // source value.
                destinationCalendarEvent.CreatedDateTime = sourceCalendarEvent.CreatedDateTime.Value.ToUniversalTime().ToString("yyyyMMddTHHmmssZ");
                destinationCalendarEvent.LastModified = sourceCalendarEvent.LastModifiedDateTime.Value.ToUniversalTime().ToString("yyyyMMddTHHmmssZ");
                destinationCalendarEvent.DateStamp = DateTime.UtcNow.ToString("yyyyMMddTHHmmssZ");
                // For an all-day event, the UTC values just set are overwritten with the
                // wall-clock Start and End as given, still ending in a literal Z. Midnight
                // therefore stays 000000 instead of moving by the zone offset. For example, Start
                // 2024-03-05T00:00 gives "20240305T000000Z".
                if (sourceCalendarEvent.IsAllDay != null && (bool)sourceCalendarEvent.IsAllDay)
                {
                    destinationCalendarEvent.IsAllDay = (bool)sourceCalendarEvent.IsAllDay;
                    destinationCalendarEvent.StartDate = System.Convert.ToDateTime(sourceCalendarEvent.Start.DateTime).ToString("yyyyMMddTHHmmssZ");
                    destinationCalendarEvent.EndDate = System.Convert.ToDateTime(sourceCalendarEvent.End.DateTime).ToString("yyyyMMddTHHmmssZ");
                }

                // A zone containing '/' is read as an IANA ID and mapped to a Windows ID, for
                // example "Europe/Berlin" to "W. Europe Standard Time". Any other non-null value
                // is kept as given.
                if(sourceCalendarEvent.Start.TimeZone!=null && sourceCalendarEvent.Start.TimeZone.Contains("/"))
                {
                    destinationCalendarEvent.StartTimeZone = GetTimeZoneId(sourceCalendarEvent.Start.TimeZone);
                }
                else if (sourceCalendarEvent.Start.TimeZone != null)
                {
                    destinationCalendarEvent.StartTimeZone = sourceCalendarEvent.Start.TimeZone;
                }

                // The start zone reaches SetTimeZone before the end zone. It therefore fills
                // TZOFFSETFROM while that is still null, and the end-zone call below then fills
                // TZOFFSETTO.
                if(sourceCalendarEvent.Start.TimeZone!=null)
                {
                    SetTimeZone(destinationCalendarEvent, destinationCalendarEvent.StartTimeZone);
                }
                else
                {
                    // This branch runs only when Start.TimeZone is null: the item's TimeZone is
                    // used, else the machine's local standard name.
                    destinationCalendarEvent.StartTimeZone = SourceCalendarItem?.TimeZone ?? TimeZoneInfo.Local.StandardName;
                    SetTimeZone(destinationCalendarEvent, destinationCalendarEvent.StartTimeZone);
                }

                if (sourceCalendarEvent.End.TimeZone != null && sourceCalendarEvent.End.TimeZone.Contains("/"))
                {
                    destinationCalendarEvent.EndTimeZone = GetTimeZoneId(sourceCalendarEvent.End.TimeZone);
                }
                else if(sourceCalendarEvent.End.TimeZone!=null)
                {
                    destinationCalendarEvent.EndTimeZone = sourceCalendarEvent.End.TimeZone;
                }

                if (sourceCalendarEvent.End.TimeZone != null)
                {
                    SetTimeZone(destinationCalendarEvent, destinationCalendarEvent.EndTimeZone);
                }
                else
                {
                    // This mirrors the start-zone fallback.
                    destinationCalendarEvent.EndTimeZone = SourceCalendarItem?.TimeZone ?? TimeZoneInfo.Local.StandardName;
                    SetTimeZone(destinationCalendarEvent, destinationCalendarEvent.EndTimeZone);
                }

                // Categories is copied as an array. A null collection makes ToArray throw, which
                // the catch wraps.
                destinationCalendarEvent.Category = sourceCalendarEvent.Categories.ToArray();

                if (sourceCalendarEvent.ShowAs != null)
                {
                    // The status is matched on its lower-cased enum name, so Oof matches "oof".
                    // Any other value, such as working elsewhere or unknown, leaves
                    // CalendarBusyStatus unset here.
                    switch (sourceCalendarEvent.ShowAs.ToString().ToLower())
                    {
                        case "tentative":
                            destinationCalendarEvent.CalendarBusyStatus = CalendarBusyStatus.Tentative;
                            break;
                        case "free":
                            destinationCalendarEvent.CalendarBusyStatus = CalendarBusyStatus.Free;
                            break;
                        case "oof":
                            destinationCalendarEvent.CalendarBusyStatus = CalendarBusyStatus.OOF;
                            break;
                        case "busy":
                            destinationCalendarEvent.CalendarBusyStatus = CalendarBusyStatus.Busy;
                            break;
                    }
                }

                // Address parts are joined in the order street, city, state, country, postal code,
                // and empty parts are skipped. For example, "1 Main St", "Springfield", "IL", "US"
                // and "62701" give "1 Main St, Springfield, IL, US 62701". Without a street, the
                // text begins with a space.
                if (sourceCalendarEvent.Location != null)
                {
                    if (sourceCalendarEvent.Location.Address != null)
                    {
                        if (!string.IsNullOrEmpty(sourceCalendarEvent.Location.Address.Street))
                            destinationCalendarEvent.Location = sourceCalendarEvent.Location.Address.Street + ",";
                        if (!string.IsNullOrEmpty(sourceCalendarEvent.Location.Address.City))
                            destinationCalendarEvent.Location = destinationCalendarEvent.Location + " " + sourceCalendarEvent.Location.Address.City + ",";
                        if (!string.IsNullOrEmpty(sourceCalendarEvent.Location.Address.State))
                            destinationCalendarEvent.Location = destinationCalendarEvent.Location + " " + sourceCalendarEvent.Location.Address.State + ",";
                        if (!string.IsNullOrEmpty(sourceCalendarEvent.Location.Address.CountryOrRegion))
                            destinationCalendarEvent.Location = destinationCalendarEvent.Location + " " + sourceCalendarEvent.Location.Address.CountryOrRegion;
                        if (!string.IsNullOrEmpty(sourceCalendarEvent.Location.Address.PostalCode))
                            destinationCalendarEvent.Location = destinationCalendarEvent.Location + " " + sourceCalendarEvent.Location.Address.PostalCode;
                    }
                    // The location's email address is appended, preceded by a
                    // "LocationEmailAddress :" label only when some address text came first.
                    if (sourceCalendarEvent.Location.LocationEmailAddress != null)
                    {
                        if (!string.IsNullOrEmpty(destinationCalendarEvent.Location))
                            destinationCalendarEvent.Location = destinationCalendarEvent.Location + " LocationEmailAddress : ";
                        destinationCalendarEvent.Location = destinationCalendarEvent.Location + " " + sourceCalendarEvent.Location.LocationEmailAddress;
                    }
                    // DisplayName is used only when there is no structured address, so an event
                    // with both keeps just the address text.
                    if (sourceCalendarEvent.Location.Address == null)
                    {
                        if (!string.IsNullOrEmpty(sourceCalendarEvent.Location.DisplayName))
                        {
                            destinationCalendarEvent.Location = destinationCalendarEvent.Location + " " + sourceCalendarEvent.Location.DisplayName;
                        }
                    }
                }

                // GetRecurrence returns a full "RRULE:" line. The prefix is stripped so Recurrence
                // holds only the rule parts, such as "FREQ=WEEKLY;INTERVAL=1;BYDAY=MO".
                if (sourceCalendarEvent.Recurrence != null)
                {
                    recurrence = GetRecurrence(sourceCalendarEvent);
                    destinationCalendarEvent.Recurrence = recurrence.Replace("RRULE:", "");
                }

                if (sourceCalendarEvent.Body != null)
                {
                    // Only an HTML body is kept, with its CRLF pairs removed. A text body leaves
                    // Description unset.
                    switch (sourceCalendarEvent.Body.ContentType.ToString())
                    {
                        case "Html":
                            destinationCalendarEvent.Description = sourceCalendarEvent.Body.Content.Replace("\r\n", "");
                            break;
                    }
                }

                if (sourceCalendarEvent.Organizer != null)
                {
                    // The Organizer object is created only when the organizer has a non-empty
                    // address. The name and address are then copied, and each becomes null if
                    // EmailAddress is null.
                    if (!string.IsNullOrEmpty(sourceCalendarEvent.Organizer.EmailAddress?.Address))
                    {
                        destinationCalendarEvent.Organizer = new PrinoVex.Web.FileSystem.Documents.ICalendar.Organizer();
                    }

                    destinationCalendarEvent.Organizer.CN = sourceCalendarEvent.Organizer.EmailAddress?.Name;
                    destinationCalendarEvent.Organizer.MailTo = sourceCalendarEvent.Organizer.EmailAddress?.Address;
                }

                if (sourceCalendarEvent.Attendees != null && sourceCalendarEvent.Attendees.Count() > 0)
                {
                    // The list is created only if it is still null. Attendees are then appended in
                    // source order, one entry each.
                    if (destinationCalendarEvent.Attendees == null)
                        destinationCalendarEvent.Attendees = new List<PrinoVex.Web.FileSystem.Documents.ICalendar.EventAttendees>();

                    foreach (Microsoft.Graph.Attendee sourceAttendee in sourceCalendarEvent.Attendees)
                    {
                        // Required maps to REQ-PARTICIPANT and Optional to OPT-PARTICIPANT. A
                        // resource attendee or a null type maps to NON-PARTICIPANT.
                        string Role = null;
                        if (sourceAttendee.Type == Microsoft.Graph.AttendeeType.Required)
                        {
                            Role = "REQ-PARTICIPANT";
                        }
                        else if (sourceAttendee.Type == Microsoft.Graph.AttendeeType.Optional)
                        {
                            Role = "OPT-PARTICIPANT";
                        }
                        else
                        {
                            Role = "NON-PARTICIPANT";
                        }

                        // A missing Status gives a null response, which GetResponseStatus turns
                        // into NONE.
                        EventAttendees destinationAttendee = new EventAttendees()
                        {
                            CN = sourceAttendee.EmailAddress.Name,
                            MailTo = sourceAttendee.EmailAddress.Address,
                            PartStatus = GetResponseStatus(sourceAttendee.Status?.Response),
                            Role = Role
                        };

                        destinationCalendarEvent.Attendees.Add(destinationAttendee);
                    }
                }

                if (sourceCalendarEvent.ShowAs != null)
                {
                    // Free maps to TRANSPARENT and every other status to OPAQUE.
                    if (sourceCalendarEvent.ShowAs == Microsoft.Graph.FreeBusyStatus.Free)
                    {
                        destinationCalendarEvent.Transp = Transparency.TRANSPARENT;
                    }
                    else
                    {
                        destinationCalendarEvent.Transp = Transparency.OPAQUE;
                    }
                }

                // The event's own ResponseStatus goes through the same mapping used for attendees,
                // so TentativelyAccepted gives TENTATIVE and a null response gives NONE.
                if (sourceCalendarEvent.ResponseStatus != null)
                {
                    destinationCalendarEvent.Status = GetResponseStatus(sourceCalendarEvent.ResponseStatus.Response);
                }

                if (sourceCalendarEvent.Sensitivity != null)
                {
                    if (sourceCalendarEvent.Sensitivity != null)
                    {
                        // Private, Normal and Confidential map to PRIVATE, PUBLIC and
                        // CONFIDENTIAL. Personal matches no case and leaves Visibility unset.
                        switch (sourceCalendarEvent.Sensitivity)
                        {
                            case Microsoft.Graph.Sensitivity.Private:
                                destinationCalendarEvent.Visibility = Visibility.PRIVATE;
                                break;
                            case Microsoft.Graph.Sensitivity.Normal:
                                destinationCalendarEvent.Visibility = Visibility.PUBLIC;
                                break;
                            case Microsoft.Graph.Sensitivity.Confidential:
                                destinationCalendarEvent.Visibility = Visibility.CONFIDENTIAL;
                                break;
                        }
                    }
                }

                // A reminder is written only when it is on and has a minute count. If it is on
                // with a null count, neither field is set. If it is off or null, IsReminderOn is
                // set to false.
                if (sourceCalendarEvent.IsReminderOn == true)
                {
                    if (sourceCalendarEvent.ReminderMinutesBeforeStart != null)
                    {
                        destinationCalendarEvent.ReminderMinutesBeforeStart = System.Convert.ToInt32(sourceCalendarEvent.ReminderMinutesBeforeStart);
                        destinationCalendarEvent.IsReminderOn = true;
                    }
                }
                else
                {
                    destinationCalendarEvent.IsReminderOn = false;
                }
                // The wrapper carries the destination mailbox ID and the built event. ItemName and
                // ParentItemID are filled in afterwards.
                targetCalendarItem = new PrinoVex.Web.Common.CalendarItem(converterParam.DestinationEmailID, destinationCalendarEvent);
                // A null, empty or whitespace-only subject becomes "(NoName)". The name is then
                // cleaned with the same pattern as email, capped at the calendar
                // MaxFileNameLength, and trimmed.
                string Subject = sourceCalendarEvent.Subject != null && !string.IsNullOrEmpty(sourceCalendarEvent.Subject) && !string.IsNullOrWhiteSpace(sourceCalendarEvent.Subject) ? sourceCalendarEvent.Subject : "(NoName)";
                targetCalendarItem.ItemName = TrimFileName(PrinoVex.Web.Common.Constants.InvalidFileNameChars.Replace(Subject, "_"), converterParam.ModuleSettings.Calendar.MaxFileNameLength)?.Trim();

                // The parent is looked up from the source ParentItemID only when the organizer has
                // an EmailAddress. Otherwise ParentItemID stays as the constructor left it. A
                // lookup that returns no folder sets it to null.
                if (sourceCalendarEvent.Organizer != null && sourceCalendarEvent.Organizer.EmailAddress != null)
                {

                    PrinoVex.Web.DataProvider.Model.Resource.Folder parent = GetFolder(SourceCalendarItem.ParentItemID, converterParam);
                    targetCalendarItem.ParentItemID = parent?.DestinationID;
                }
            }
            catch (Exception ex)
            {
                // As for email, every failure in the calendar path is rethrown as ConvertException
                // with ConvertItemFailed, wrapping the original exception.
                throw new ConvertException($"Error convert Calendar item", new PrinoVex.Web.Common.Error(ErrorCode.ConvertItemFailed, ex));
            }
            return targetCalendarItem;
        }

        /// <summary>
        /// Maps an IANA zone ID to a Windows zone ID with TimeZoneConverter. If that mapping
        /// throws, for example for an ID the library does not know, the Helper lookup is used
        /// instead. A null input returns null without calling either.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetTimeZoneId(string TimeZone)
        {
            string DestinationTimeZoneName = null;
            try
            {
                if (TimeZone != null)
                {
                    DestinationTimeZoneName = TZConvert.IanaToWindows(TimeZone);
                }
            }
            catch (Exception)
            {
                DestinationTimeZoneName = Helper.OslonTimeZoneToSystemTimeZoneName(TimeZone);
            }
            return DestinationTimeZoneName;
        }

        /// <summary>
        /// Writes one UTC offset per call in iCalendar form. The first call fills TZOFFSETFROM and
        /// any call after that fills TZOFFSETTO, so the call order decides which field gets which
        /// zone. The zone is resolved by Windows ID through FindSystemTimeZoneById.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetTimeZone(PrinoVex.Web.FileSystem.Documents.ICalendar.CalendarEvent DestinationEvent, string EventTimeZone)
        {
            TimeZoneInfo timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(EventTimeZone);
            // The sign is read from the display name, such as "(UTC+05:30) ...". A BaseUtcOffset
            // of 05:30:00 becomes "053000", is cut to four characters, and is prefixed with "+",
            // giving "+0530".
            if (timeZoneInfo.DisplayName.Contains("+"))
            {
                if (DestinationEvent.TZOFFSETFROM == null)
                {
                    DestinationEvent.TZOFFSETFROM = "+" + timeZoneInfo.BaseUtcOffset.ToString().Replace(":", "").Remove(4);
                }
                else
                {
                    DestinationEvent.TZOFFSETTO = "+" + timeZoneInfo.BaseUtcOffset.ToString().Replace(":", "").Remove(4);
                }

            }
            // A negative offset already prints its minus sign, so five characters are kept:
            // -05:00:00 becomes "-050000" and then "-0500". A display name with neither sign, such
            // as "(UTC) ...", sets no offset.
            if (timeZoneInfo.DisplayName.Contains("-"))
            {
                if (DestinationEvent.TZOFFSETFROM == null)
                {
                    DestinationEvent.TZOFFSETFROM = timeZoneInfo.BaseUtcOffset.ToString().Replace(":", "").Remove(5);
                }
                else
                {
                    DestinationEvent.TZOFFSETTO = timeZoneInfo.BaseUtcOffset.ToString().Replace(":", "").Remove(5);
                }
            }
        }

        /// <summary>
        /// A null response and any unlisted response, such as None or Organizer, both yield
        /// NONE (no status); accepted and declined give CONFIRMED and CANCELLED.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private EventStatus GetResponseStatus(ResponseType? Response)
        {
            if(Response!=null)
            {
                switch(Response)
                {
                    case ResponseType.Accepted:
                        return EventStatus.CONFIRMED;
                    case ResponseType.TentativelyAccepted:
                        return EventStatus.TENTATIVE;
                    case ResponseType.Declined:
                        return EventStatus.CANCELLED;
                }
            }
            return EventStatus.NONE;
        }

        /// <summary>
        /// Dispatches on the pattern type. Absolute and relative variants share one builder, which
        /// tells them apart when deciding whether to emit BYSETPOS. A type matching no case returns
        /// null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string GetRecurrence(Microsoft.Graph.Event sourceItem)
        {
            string recurrence = null;
            switch (sourceItem.Recurrence.Pattern.Type)
            {
                case RecurrencePatternType.Daily:
                    recurrence = CreateDailyRecurrence(sourceItem);
                    break;
                case RecurrencePatternType.Weekly:
                    recurrence = CreateWeaklyRecurrence(sourceItem);
                    break;
                case RecurrencePatternType.AbsoluteMonthly:
                case RecurrencePatternType.RelativeMonthly:
                    recurrence = CreateMonthlyRecurrence(sourceItem);
                    break;
                case RecurrencePatternType.AbsoluteYearly:
                case RecurrencePatternType.RelativeYearly:
                    recurrence = CreateYearlyRecurrence(sourceItem);
                    break;
            }

            return recurrence;
        }

        /// <summary>
        /// Builds FREQ=WEEKLY with INTERVAL, then UNTIL or COUNT, then BYDAY, with each part closed
        /// by ';' except the last. For example, Interval 1 with 10 occurrences on Monday and
        /// Wednesday gives "RRULE:FREQ=WEEKLY;INTERVAL=1;COUNT=10;BYDAY=MO,WE".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string CreateWeaklyRecurrence(Microsoft.Graph.Event sourceItem)
        {
            var builder = new StringBuilder("RRULE:FREQ=WEEKLY;INTERVAL=");
            builder.Append(sourceItem.Recurrence.Pattern.Interval);
            builder.Append(";");
            // UNTIL takes its date from the recurrence range and its time of day from the event's
            // end time. A Numbered range gives COUNT.
            if (sourceItem.Recurrence.Range.Type == RecurrenceRangeType.EndDate)
            {
                // The end time is parsed with the invariant culture, so the result does not depend
                // on the machine's locale, unlike the current-culture parse in Convert.
                var range = System.DateTime.Parse(sourceItem.End.DateTime, CultureInfo.InvariantCulture);
                builder.Append(GetUNTILDateRange(sourceItem.Recurrence.Range.EndDate, range));
                builder.Append(";");
            }
            if (sourceItem.Recurrence.Range.Type == RecurrenceRangeType.Numbered)
            {
                builder.Append("COUNT=" + sourceItem.Recurrence.Range.NumberOfOccurrences.ToString());
                builder.Append(";");
            }
            builder.Append(GetBYDAYValue(sourceItem.Recurrence.Pattern.DaysOfWeek.ToList()));
            return builder.ToString().TrimEnd(',');
        }

        /// <summary>
        /// Builds FREQ=DAILY with INTERVAL and then UNTIL or COUNT. For example, Interval 2 with
        /// range end 2024-06-30 and event end 10:30 gives
        /// "RRULE:FREQ=DAILY;INTERVAL=2;UNTIL=20240630T103000Z".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string CreateDailyRecurrence(Microsoft.Graph.Event sourceEvent)
        {
            var builder = new StringBuilder("RRULE:FREQ=DAILY;INTERVAL=");
            builder.Append(sourceEvent.Recurrence.Pattern.Interval);
            builder.Append(";");

            // No ';' follows UNTIL or COUNT because nothing comes after them. A range with no end
            // leaves the string ending in "INTERVAL=n;".
            if (sourceEvent.Recurrence.Range.Type == RecurrenceRangeType.EndDate)
            {
                var range = System.DateTime.Parse(sourceEvent.End.DateTime, CultureInfo.InvariantCulture);
                builder.Append(GetUNTILDateRange(sourceEvent.Recurrence.Range.EndDate, range));
            }

            if (sourceEvent.Recurrence.Range.Type == RecurrenceRangeType.Numbered)
            {
                builder.Append("COUNT=");
                builder.Append(sourceEvent.Recurrence.Range.NumberOfOccurrences);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Appends BYMONTHDAY, BYSETPOS, BYDAY, INTERVAL and then UNTIL or COUNT, each present part
        /// closed by ';' except the last. For example, a relative pattern on the second Tuesday,
        /// Interval 1, six occurrences, with DayOfMonth 0, gives
        /// "RRULE:FREQ=MONTHLY;BYSETPOS=2;BYDAY=TU;INTERVAL=1;COUNT=6".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string CreateMonthlyRecurrence(Microsoft.Graph.Event sourceItem)
        {
            var builder = new StringBuilder("RRULE:FREQ=MONTHLY;");
            // A DayOfMonth of 0 is treated like null and adds no BYMONTHDAY.
            if (sourceItem.Recurrence.Pattern.DayOfMonth != null)
            {
                if (sourceItem.Recurrence.Pattern.DayOfMonth != 0)
                {
                    builder.Append("BYMONTHDAY=" + sourceItem.Recurrence.Pattern.DayOfMonth.ToString() + ";");
                }

            }
            if (sourceItem.Recurrence.Pattern.Index != null)
            {
                // BYSETPOS is emitted only for RelativeMonthly, so an AbsoluteMonthly pattern
                // ignores Index even when it is set.
                if (sourceItem.Recurrence.Pattern.Type != Microsoft.Graph.RecurrencePatternType.AbsoluteMonthly)
                {
                    builder.Append(GetBySetPositionValue(sourceItem.Recurrence.Pattern.Index.Value));
                }

            }

            if (sourceItem.Recurrence.Pattern.DaysOfWeek != null && sourceItem.Recurrence.Pattern.DaysOfWeek.Count() > 0)
            {
                builder.Append(GetBYDAYValue(sourceItem.Recurrence.Pattern.DaysOfWeek.ToList()));
                builder.Append(";");
            }

            if (sourceItem.Recurrence.Pattern.Interval != null)
            {
                // An Interval of 0 is skipped like null, so the rule then carries no INTERVAL
                // part.
                if (sourceItem.Recurrence.Pattern.Interval != 0)
                {
                    builder.Append("INTERVAL=" + sourceItem.Recurrence.Pattern.Interval.ToString());
                    builder.Append(";");
                }

            }

            if (sourceItem.Recurrence.Range.Type == RecurrenceRangeType.EndDate)
            {
                var range = System.DateTime.Parse(sourceItem.End.DateTime, CultureInfo.InvariantCulture);
                builder.Append(GetUNTILDateRange(sourceItem.Recurrence.Range.EndDate, range));
            }


            if (sourceItem.Recurrence.Range.Type == RecurrenceRangeType.Numbered)
            {
                builder.Append("COUNT=" + sourceItem.Recurrence.Range.NumberOfOccurrences.ToString());
            }

            return builder.ToString();
        }

        /// <summary>
        /// Appends BYMONTH, BYMONTHDAY, BYSETPOS, INTERVAL, BYDAY and then UNTIL or COUNT. For
        /// example, an absolute pattern with Month 3, DayOfMonth 15, Interval 1, no weekdays, range
        /// end 2030-03-15 and event end 10:30 gives
        /// "RRULE:FREQ=YEARLY;BYMONTH=3;BYMONTHDAY=15;INTERVAL=1;UNTIL=20300315T103000Z".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string CreateYearlyRecurrence(Microsoft.Graph.Event sourceItem)
        {
            var builder = new StringBuilder("RRULE:FREQ=YEARLY;");

            if (sourceItem.Recurrence.Pattern.Month != null)
            {
                // A Month of 0 is treated like null and adds no BYMONTH.
                if (sourceItem.Recurrence.Pattern.Month != 0)
                {
                    builder.Append("BYMONTH=" + sourceItem.Recurrence.Pattern.Month.ToString() + ";");
                }

            }

            if (sourceItem.Recurrence.Pattern.DayOfMonth != null)
            {
                if (sourceItem.Recurrence.Pattern.DayOfMonth != 0)
                {
                    builder.Append("BYMONTHDAY=" + sourceItem.Recurrence.Pattern.DayOfMonth.ToString() + ";");
                }

            }

            if (sourceItem.Recurrence.Pattern.Index != null)
            {
                // As in the monthly builder, BYSETPOS is skipped for the absolute type even when
                // Index is set.
                if (sourceItem.Recurrence.Pattern.Type != Microsoft.Graph.RecurrencePatternType.AbsoluteYearly)
                {
                    builder.Append(GetBySetPositionValue(sourceItem.Recurrence.Pattern.Index.Value));
                }

            }

            if (sourceItem.Recurrence.Pattern.Interval != null)
            {
                if (sourceItem.Recurrence.Pattern.Interval != 0)
                {
                    builder.Append("INTERVAL=" + sourceItem.Recurrence.Pattern.Interval.ToString());
                    builder.Append(";");
                }

            }

            // Unlike the monthly builder, BYDAY comes after INTERVAL here.
            if (sourceItem.Recurrence.Pattern.DaysOfWeek != null && sourceItem.Recurrence.Pattern.DaysOfWeek.Count() > 0)
            {
                builder.Append(GetBYDAYValue(sourceItem.Recurrence.Pattern.DaysOfWeek.ToList()));
                builder.Append(";");
            }


            // The yearly rule ends with UNTIL or, for a Numbered range, COUNT.
            if (sourceItem.Recurrence.Range.Type == RecurrenceRangeType.EndDate)
            {
                var range = System.DateTime.Parse(sourceItem.End.DateTime, CultureInfo.InvariantCulture);
                builder.Append(GetUNTILDateRange(sourceItem.Recurrence.Range.EndDate, range));
            }

            if (sourceItem.Recurrence.Range.Type == RecurrenceRangeType.Numbered)
            {
                builder.Append("COUNT=" + sourceItem.Recurrence.Range.NumberOfOccurrences.ToString());
            }

            return builder.ToString();
        }

        /// <summary>
        /// Turns the week index into a BYSETPOS part that already ends in ';', so callers append it
        /// as is. Last becomes -1, which counts from the end of the period. An unlisted value
        /// returns null, which StringBuilder.Append adds as nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetBySetPositionValue(WeekIndex weekIndex)
        {
            string value = null;
            switch (weekIndex)
            {
                case WeekIndex.First:
                    value = "BYSETPOS=1;";
                    break;
                case WeekIndex.Second:
                    value = "BYSETPOS=2;";
                    break;
                case WeekIndex.Third:
                    value = "BYSETPOS=3;";
                    break;
                case WeekIndex.Fourth:
                    value = "BYSETPOS=4;";
                    break;
                case WeekIndex.Last:
                    value = "BYSETPOS=-1;";
                    break;
            }
            return value;
        }

        /// <summary>
        /// Appends the two-letter iCalendar code for each day in list order and trims the final
        /// comma, so [Monday, Friday] gives "BYDAY=MO,FR". An empty list yields "BYDAY=" alone. No
        /// ';' is added here, so callers append their own.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetBYDAYValue(List<DayOfWeek> DaysOfWeeks)
        {
            StringBuilder bydayValue = new StringBuilder(1024);
            bydayValue.Append("BYDAY=");
            foreach (DayOfWeek daysOfWeek in DaysOfWeeks)
            {
                switch (daysOfWeek)
                {
                    case DayOfWeek.Monday:
                        bydayValue.Append("MO,");
                        break;

                    case DayOfWeek.Tuesday:
                        bydayValue.Append("TU,");
                        break;

                    case DayOfWeek.Wednesday:
                        bydayValue.Append("WE,");
                        break;

                    case DayOfWeek.Thursday:
                        bydayValue.Append("TH,");
                        break;

                    case DayOfWeek.Friday:
                        bydayValue.Append("FR,");
                        break;

                    case DayOfWeek.Saturday:
                        bydayValue.Append("SA,");
                        break;

                    case DayOfWeek.Sunday:
                        bydayValue.Append("SU,");
                        break;
                }
            }
            return bydayValue.ToString().TrimEnd(',');
        }

        /// <summary>
        /// Joins the range end date with the event's end time of day and pads each part below ten
        /// to two digits. For example, 2024-06-30 with end 09:05:00 gives "UNTIL=20240630T090500Z".
        /// The time is written as parsed, with no zone conversion, and the year is appended as is.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetUNTILDateRange(Microsoft.Graph.Date rangeEndDate, System.DateTime eventEndDateTime)
        {
            StringBuilder builder = new StringBuilder(1024);
            builder.Append("UNTIL=");
            builder.Append(rangeEndDate.Year);
            if (rangeEndDate.Month < 10)
            {
                builder.Append("0" + rangeEndDate.Month.ToString());

            }
            else
            {
                builder.Append(rangeEndDate.Month);
            }
            if (rangeEndDate.Day < 10)
            {
                builder.Append("0" + rangeEndDate.Day.ToString());

            }
            else
            {
                builder.Append(rangeEndDate.Day);
            }
            builder.Append("T");
            if (eventEndDateTime.Hour < 10)
            {
                builder.Append("0" + eventEndDateTime.Hour.ToString());
            }
            else
            {
                builder.Append(eventEndDateTime.Hour);
            }
            if (eventEndDateTime.Minute < 10)
            {
                builder.Append("0" + eventEndDateTime.Minute.ToString());
            }
            else
            {
                builder.Append(eventEndDateTime.Minute);
            }
            if (eventEndDateTime.Second < 10)
            {
                builder.Append("0" + eventEndDateTime.Second.ToString());
            }
            else
            {
                builder.Append(eventEndDateTime.Second);
            }
            builder.Append("Z");
            return builder.ToString();
        }

        /// <summary>
        /// Builds a vCard 2.1 card from a Graph Contact. Fields with a card slot are copied
        /// directly. Extras without one, such as IM addresses, yomi names, further phones, the
        /// other address and the spouse, are gathered in notesBuilder under headed sections and
        /// appended after the personal notes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override PrinoVex.Web.Common.ContactItem Convert(PrinoVex.Web.Common.ContactItem SourceContactItem, ConverterParam ConverterParam)
        {
            PrinoVex.Web.Common.ContactItem destinationContactItem = null;
            // newLine is a bare LF, while AppendLine adds Environment.NewLine, so each section
            // header carries both kinds of line break.
            string newLine = "\n";
            try
            {
                Microsoft.Graph.Contact sourceContact = (Microsoft.Graph.Contact)SourceContactItem.Item;
                PrinoVex.Web.FileSystem.Documents.VCards.VCard destinationCard = new PrinoVex.Web.FileSystem.Documents.VCards.VCard(VCardVersion.V2_1);
                StringBuilder notesBuilder = new StringBuilder();
                destinationCard.Department = sourceContact.Department;
                destinationCard.Organization = sourceContact.CompanyName;
                destinationCard.JobTitle = sourceContact.JobTitle;
                destinationCard.Prefix = sourceContact.Title;
                destinationCard.Suffix = sourceContact.Generation;
                destinationCard.FirstName = sourceContact.GivenName;
                destinationCard.LastName = sourceContact.Surname;
                destinationCard.MiddleName = sourceContact.MiddleName;
                destinationCard.Note = sourceContact.PersonalNotes;
                destinationCard.FullName = sourceContact.DisplayName;
                destinationCard.NickName = sourceContact.NickName;
                destinationCard.WorkPage.Add(sourceContact.BusinessHomePage);

                if (sourceContact.Birthday != null)
                {
                    // Only the calendar date of the birthday is kept, for example "19800115".
                    destinationCard.BirthDate = sourceContact.Birthday.Value.ToString("yyyyMMdd");
                }

                // Every IM address goes on its own line beneath a single Chat header.
                if (sourceContact.ImAddresses.Count() > 0)
                {
                    notesBuilder.AppendLine(newLine + "------------------------ Chat ------------------------------------" + newLine);

                    for (int count = 0; count < sourceContact.ImAddresses.Count(); count++)
                    {
                        notesBuilder.AppendLine(sourceContact.ImAddresses.ElementAt(count));
                    }
                }

                if (!string.IsNullOrEmpty(sourceContact.YomiGivenName))
                {
                    notesBuilder.AppendLine(newLine + "------------------------ Yomi First Name ------------------------" + newLine);
                    notesBuilder.AppendLine(sourceContact.YomiGivenName);
                }

                if (!string.IsNullOrEmpty(sourceContact.YomiSurname))
                {
                    notesBuilder.AppendLine(newLine + "------------------------ Yomi Last Name ------------------------" + newLine);
                    notesBuilder.AppendLine(sourceContact.YomiSurname);
                }

                if (!string.IsNullOrEmpty(sourceContact.YomiCompanyName))
                {
                    notesBuilder.AppendLine(newLine + "------------------------ Yomi Company ------------------------" + newLine);
                    notesBuilder.AppendLine(sourceContact.YomiCompanyName);
                }

                if (sourceContact.EmailAddresses != null && sourceContact.EmailAddresses.Count() > 0)
                {
                    // Each email address is added in source order, and only the address text is
                    // kept, not the display name.
                    foreach (var emailAddress in sourceContact.EmailAddresses)
                    {
                        destinationCard.Email.Add(emailAddress.Address);
                    }
                }

                destinationCard.ContactNumber = new List<PrinoVex.Web.FileSystem.Documents.VCards.ContactNumber>();

                if (sourceContact.BusinessPhones != null && sourceContact.BusinessPhones.Count() > 0)
                {
                    // If WorkContact.Number starts null, the first pass stores the first business
                    // phone, and each later phone adds its own Work Number section to the notes.
                    // For example, ["111","222","333"] gives work number 111 plus two sections
                    // holding 222 and 333.
                    foreach (var businessPhone in sourceContact.BusinessPhones)
                    {
                        if (destinationCard.WorkContact.Number == null)
                        {
                            destinationCard.WorkContact.Number = sourceContact.BusinessPhones.First();

                        }
                        else
                        {
                            notesBuilder.AppendLine(newLine + "------------------------ Work Number ------------------------" + newLine);
                            notesBuilder.AppendLine(businessPhone);
                        }
                    }
                }

                if (sourceContact.HomePhones != null && sourceContact.HomePhones.Count() > 0)
                {
                    // Home phones follow the same rule: the first fills HomeContact.Number and
                    // each later one adds its own Home Number section.
                    foreach (var homePhone in sourceContact.HomePhones)
                    {
                        if (destinationCard.HomeContact.Number == null)
                        {
                            destinationCard.HomeContact.Number = sourceContact.HomePhones.First();

                        }
                        else
                        {
                            notesBuilder.AppendLine(newLine + "------------------------ Home Number ------------------------" + newLine);
                            notesBuilder.AppendLine(homePhone);
                        }
                    }
                }

                if (sourceContact.MobilePhone != null)
                {
                    // Only a null mobile number is skipped, so an empty string is still copied.
                    destinationCard.Mobile.Number = sourceContact.MobilePhone;
                }

                // The Address list is replaced with an empty one before WorkAddress and
                // HomeAddress are filled. From each source address, city, country, street, postal
                // code and state are copied.
                destinationCard.Address = new List<PrinoVex.Web.FileSystem.Documents.VCards.Address>();
                if (sourceContact.BusinessAddress != null)
                {
                    destinationCard.WorkAddress.City = sourceContact.BusinessAddress.City;
                    destinationCard.WorkAddress.Country = sourceContact.BusinessAddress.CountryOrRegion;
                    destinationCard.WorkAddress.StreetAddress = sourceContact.BusinessAddress.Street;
                    destinationCard.WorkAddress.PostalCode = sourceContact.BusinessAddress.PostalCode;
                    destinationCard.WorkAddress.State = sourceContact.BusinessAddress.State;
                }
                if (sourceContact.HomeAddress != null)
                {
                    destinationCard.HomeAddress.City = sourceContact.HomeAddress.City;
                    destinationCard.HomeAddress.Country = sourceContact.HomeAddress.CountryOrRegion;
                    destinationCard.HomeAddress.StreetAddress = sourceContact.HomeAddress.Street;
                    destinationCard.HomeAddress.PostalCode = sourceContact.HomeAddress.PostalCode;
                    destinationCard.HomeAddress.State = sourceContact.HomeAddress.State;
                }
                // The other address has no card slot, so each non-null part goes to the notes with
                // a label, such as "City : Springfield". An address whose parts are all null still
                // adds the header.
                if (sourceContact.OtherAddress != null)
                {
                    notesBuilder.AppendLine(newLine + "------------------------ Other Address ------------------------" + newLine);
                    if (sourceContact.OtherAddress.Street != null)
                    {
                        notesBuilder.AppendLine("Street : " + sourceContact.OtherAddress.Street);
                    }

                    if (sourceContact.OtherAddress.City != null)
                    {
                        notesBuilder.AppendLine("City : " + sourceContact.OtherAddress.City);
                    }

                    if (sourceContact.OtherAddress.State != null)
                    {
                        notesBuilder.AppendLine("State/Province : " + sourceContact.OtherAddress.State);
                    }

                    if (sourceContact.OtherAddress.PostalCode != null)
                    {
                        notesBuilder.AppendLine("Zip/PostalCode : " + sourceContact.OtherAddress.PostalCode);
                    }

                    if (sourceContact.OtherAddress.CountryOrRegion != null)
                    {
                        notesBuilder.AppendLine("Country/Region : " + sourceContact.OtherAddress.CountryOrRegion);
                    }
                }

                if (sourceContact.SpouseName != null)
                {
                    notesBuilder.AppendLine(newLine + "------------------------ Significant Other ------------------------" + newLine);
                    notesBuilder.AppendLine(sourceContact.SpouseName);
                }

                // noteSourceCard and noteTargetCard are the same card, so this joins the original
                // personal notes with the gathered extras. For example, notes "call first" with
                // one chat address give "call first", three LFs, a dashed line, " Other Properties
                // ", and then the Chat section.
                if (notesBuilder.Length > 0)
                {
                    var noteSourceCard = destinationCard;
                    var noteTargetCard = destinationCard;
                    noteTargetCard.Note = noteSourceCard.Note + newLine + newLine + newLine + "--------------------------------" + newLine + newLine + " Other Properties " + newLine + newLine + notesBuilder?.ToString();
                }

                // A null, empty or whitespace-only item name becomes "No Name". newName is passed
                // by ref to the parent lookup, which may change it before it becomes ItemName.
                string newName = !string.IsNullOrEmpty(SourceContactItem.ItemName) && !string.IsNullOrWhiteSpace(SourceContactItem.ItemName) ? SourceContactItem.ItemName : "No Name";
                PrinoVex.Web.DataProvider.Model.Resource.Folder folder = GetContactParentFolder(SourceContactItem, ConverterParam, ref newName);

                destinationCard.Photobytes = SourceContactItem.Photobytes;

                // With no parent folder, the contact is placed under "ROOT". Photobytes is copied
                // both onto the card and onto the item.
                destinationContactItem = new PrinoVex.Web.Common.ContactItem(ConverterParam.DestinationEmailID, destinationCard)
                {
                    IsPartialData = SourceContactItem.IsPartialData,
                    ItemDateTime = SourceContactItem.ItemDateTime,
                    ItemID = SourceContactItem.ItemID,
                    ItemName = newName,
                    ParentItemID = folder == null ? "ROOT" : folder.DestinationID,
                    Path = SourceContactItem.Path,
                    Photobytes = SourceContactItem.Photobytes
                };
            }
            catch (Exception ex)
            {
                // Any failure while building the card or resolving the folder is rethrown as
                // ConvertException with ConvertItemFailed, keeping the original exception.
                throw new ConvertException($"Error convert contact item", new PrinoVex.Web.Common.Error(ErrorCode.ConvertItemFailed, ex));
            }
            return destinationContactItem;
        }
    }
}
