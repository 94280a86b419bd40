/*
 * Reads calendar entries out of PST files into Microsoft Graph Event objects, and writes
 * MapiCalendar items and calendar folders into a PST. A read starts from a repository record
 * (FilesystemFile or FilesystemFolder) that points at a PST message or folder. Read extracts the
 * MapiCalendar and copies its plain fields. It then calls SetDateTimezone before SetRecurrence,
 * because the recurrence range is built from the converted Start and End. Small helpers translate
 * recurrence enums to Graph values by matching their text, including numeric text. The open PST
 * handle and FilePath are shared state: reads guard them with a static lock, writes with
 * LockCurrentPST.
 */
using Microsoft.Graph;

using PrinoVex.Web.Common;
using PrinoVex.Web.PST.DataProvider.Model;

using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System;
using TimeZoneConverter;
using Aspose.Email;
using Error = PrinoVex.Web.Common.Error;


namespace PrinoVex.Web.PST
{
    /// <summary>
    /// Holds no per-item state of its own. It works through personalStorage, FilePath,
    /// PSTRepository and DestinationFolderList, so any public method may open or switch the PST
    /// before touching it.
    /// </summary>
    public class CalendarProvider : PSTBaseProvider<CalendarItem>, ICalendarProvider<CalendarItem>, IProvider<CalendarItem>, IProviderAuthenticator
    {
        /// <summary>
        /// Static, so one lock is shared by every CalendarProvider instance. Read holds it while it
        /// checks or switches the open PST and extracts a message, so one read cannot swap the
        /// store while another is extracting.
        /// </summary>
        private static readonly object lockObject = new object();
        /// <summary>
        /// Converts a DataProvider FileEntity obj to FolderItem or CalendarItem depending on actual data
        /// </summary>
        public override TItem ConvertToItem<TItem>(DataProvider.Model.FileEntity Item, bool IsPartialData = true)
        {
            // Stays null for any entity that is neither a FilesystemFolder nor a FilesystemFile,
            // so the method then returns null.
            object returnItem = null;
            // The exact runtime type is compared, not an is-check, so a subclass of either type
            // matches neither branch.
            if (typeof(FilesystemFolder) == Item.GetType())
            {
                returnItem = ConvertFolderItem(Item);
            }
            else if (typeof(FilesystemFile) == Item.GetType())
            {
                // File records become a lightweight Event carrying only the subject. Full event
                // data comes from Read(ProviderSelect), which opens the PST.
                Microsoft.Graph.Event outlookCalendar = new Microsoft.Graph.Event();
                outlookCalendar.Subject = Item.Name;
                // ParentID is the repository key of the parent folder. The item instead reports
                // that folder's SourceID so its parent ID uses the same ID space as ItemID.
                FilesystemFolder folder = PSTRepository.FolderRepo.GetByID(Item.ParentID);
                string parentItemId = folder.SourceID;
                // SizeEstimate is fixed at 0 because the PST message is not opened here.
                returnItem = new CalendarItem(base.UserEmailID, outlookCalendar) { ItemID = Item.SourceID, ParentItemID = parentItemId, SizeEstimate = 0, ItemName = Item.Name};
            }

            // The as-cast yields null when the built object is not a TItem, for example asking for
            // a FolderItem from a file record.
            return returnItem as TItem;
        }
        /// <summary>
        /// Gets the type of the item supported by PST Provider Calendar
        /// </summary>
        public override DataProvider.Model.ItemType GetPSTDocumentType()
        {
            return ItemType.Calendar;
        }
        /// <summary>
        /// Reads a specific Calendar item for the selection.
        /// </summary>
        public override CalendarItem Read(ProviderSelect ProviderSelect)
        {
            CalendarItem calendarItem = null;
            // Collects recurrence translation failures so SetRecurrence can report them without
            // throwing and aborting the whole read.
            List<Error> RecuuranceError = new List<Error>();
            Microsoft.Graph.Event NewEvent = null;
            MapiCalendar CalendarEvent = null;
            try
            {
                // Rejected before any repository or PST access. The exception is wrapped by the
                // outer catch into a ProviderException like every other failure.
                if (string.IsNullOrEmpty(ProviderSelect.ItemID))
                    throw new InvalidArguementException("The ItemID for the invocation is either Null or Empty");

                // Looks up by SourceID. An unknown ID leaves calendarItem null, so the method
                // returns null rather than throwing.
                FilesystemFile file = PSTRepository.FileRepo.GetBySourceID(ProviderSelect.ItemID);
                if (file != null)
                {
                    lock (lockObject)
                    {
                        // The store is opened on first use, and reopened when the record belongs
                        // to a different PST than the one currently open. That way a single
                        // provider can read entries spread across several PST files.
                        if (personalStorage == null)
                            LogOnPSTStore(file.PSTFile);
                        else if (FilePath != file.PSTFile)
                            LogOnPSTStore(file.PSTFile);

                        // The extracted message is cast to MapiCalendar. A non-calendar message
                        // throws here and surfaces as the wrapped "Error reading Calendar"
                        // exception.
                        CalendarEvent = (MapiCalendar)personalStorage.ExtractMessage(file.SourceID).ToMapiMessageItem();
                    }
                    NewEvent = new Microsoft.Graph.Event();
                    NewEvent.Subject = CalendarEvent.Subject;
                    // Location is only created when the MAPI location is non-null, so events
                    // without one keep a null Graph Location.
                    if (CalendarEvent.Location != null)
                    {
                        NewEvent.Location = new Microsoft.Graph.Location();
                        NewEvent.Location.DisplayName = CalendarEvent.Location;
                    }

                    // The organizer comes from the sent-representing properties. It is only filled
                    // in, and IsOrganizer set, when that email address is non-null; the display
                    // name may still be null.
                    string SentRepEmailAddr = (CalendarEvent).Properties[MapiPropertyTag.PR_SENT_REPRESENTING_EMAIL_ADDRESS_W]?.GetString();
                    if (SentRepEmailAddr != null)
                    {
                        NewEvent.Organizer = new Microsoft.Graph.Recipient();
                        NewEvent.Organizer.EmailAddress = new Microsoft.Graph.EmailAddress();
                        NewEvent.Organizer.EmailAddress.Name = (CalendarEvent).Properties[MapiPropertyTag.PR_SENT_REPRESENTING_NAME_W]?.GetString();
                        NewEvent.Organizer.EmailAddress.Address = SentRepEmailAddr;
                        NewEvent.IsOrganizer = true;
                    }

                    #region Set Date
                    NewEvent.IsAllDay = CalendarEvent.IsAllDay;
                    #endregion

                    #region Set Attendees
                    NewEvent.Attendees = GetAttendees(CalendarEvent);
                    #endregion



                    #region Body Type Content
                    // A Body is created only if at least one of the three body forms is non-empty.
                    // BodyType then decides which one is copied. A BodyType outside the three
                    // cases leaves an empty ItemBody.
                    if (!string.IsNullOrEmpty(CalendarEvent.Body) || !string.IsNullOrEmpty(CalendarEvent.BodyHtml) || !string.IsNullOrEmpty(CalendarEvent.BodyRtf))
                    {
                        NewEvent.Body = new ItemBody();
                        switch (CalendarEvent.BodyType)
                        {
                            case BodyContentType.PlainText:
                                NewEvent.Body.ContentType = BodyType.Text;
                                NewEvent.Body.Content = CalendarEvent.Body;
                                break;
                            case BodyContentType.Html:
                                NewEvent.Body.ContentType = BodyType.Html;
                                NewEvent.Body.Content = CalendarEvent.BodyHtml;
                                break;
                            case BodyContentType.Rtf:
                                NewEvent.Body.ContentType = BodyType.Html; // setting to HTML because as of now Microsoft Graph doesn't have an Rtf type corresponding to Aspose's MapiCalendar's Rtf
                                NewEvent.Body.Content = CalendarEvent.BodyRtf;
                                break;
                        }
                    }
                    #endregion
                    // Building a DateTimeOffset from a DateTime can throw for values near the ends
                    // of the date range. Such a failure only leaves the created and modified times
                    // unset instead of failing the read.
                    try
                    {
                        NewEvent.CreatedDateTime = new DateTimeOffset(file.CreatedOn);
                        NewEvent.LastModifiedDateTime = new DateTimeOffset(file.ModifiedOn);
                    }
                    catch {; }
                    // Must run before SetRecurrence, which reads Start.DateTime, Start.TimeZone
                    // and End.TimeZone from NewEvent. It also rewrites the zones on CalendarEvent
                    // when they are missing.
                    SetDateTimezone(CalendarEvent, ref NewEvent);
                    #region Set Categories
                    if (CalendarEvent.Categories != null)
                    {
                        NewEvent.Categories = CalendarEvent.Categories;
                    }
                    #endregion

                    #region Sensitivity
                    // Each named MapiSensitivity maps to its Graph counterpart, with None becoming
                    // Normal. Any other value leaves Sensitivity unset.
                    switch (CalendarEvent.Sensitivity)
                    {
                        case MapiSensitivity.Confidential:
                            NewEvent.Sensitivity = Sensitivity.Confidential;
                            break;
                        case MapiSensitivity.Personal:
                            NewEvent.Sensitivity = Sensitivity.Personal;
                            break;
                        case MapiSensitivity.None:
                            NewEvent.Sensitivity = Sensitivity.Normal;
                            break;
                        case MapiSensitivity.Private:
                            NewEvent.Sensitivity = Sensitivity.Private;
                            break;
                    }
                    #endregion
                    #region ShowAs

                    switch (CalendarEvent.BusyStatus)
                    {
                        case MapiCalendarBusyStatus.Busy:
                            NewEvent.ShowAs = FreeBusyStatus.Busy;
                            break;
                        case MapiCalendarBusyStatus.Free:
                            NewEvent.ShowAs = FreeBusyStatus.Free;
                            break;
                        case MapiCalendarBusyStatus.OutOfOffice:
                            NewEvent.ShowAs = FreeBusyStatus.Oof;
                            break;
                        case MapiCalendarBusyStatus.Tentative:
                            NewEvent.ShowAs = FreeBusyStatus.Tentative;
                            break;

                        default:
                            // A busy status with no named member prints as its number. The raw
                            // value 4 is matched as text and mapped to WorkingElsewhere; other
                            // unnamed values leave ShowAs unset.
                            if (CalendarEvent.BusyStatus.ToString() == "4")
                                NewEvent.ShowAs = FreeBusyStatus.WorkingElsewhere;
                            break;
                    }
                    #endregion

                    #region Reminders
                    NewEvent.IsReminderOn = CalendarEvent.ReminderSet;
                    // The minutes are copied when the reminder is on or a positive delta exists.
                    // For example, ReminderSet false with ReminderDelta 15 gives IsReminderOn
                    // false but ReminderMinutesBeforeStart 15.
                    if (CalendarEvent.ReminderSet || CalendarEvent.ReminderDelta > 0)
                    {
                        NewEvent.ReminderMinutesBeforeStart = CalendarEvent.ReminderDelta;
                    }
                    #endregion

                    #region ContainsAttachments
                    if (CalendarEvent.Attachments != null && CalendarEvent.Attachments.Count > 0)
                    {
                        NewEvent.HasAttachments = true;
                    }
                    #endregion
                    // Null when the event has no attendee collection.
                    NewEvent.ResponseRequested = CalendarEvent.Attendees?.ResponseRequested;
                    #region Recurrence
                    // Errors are appended to RecuuranceError rather than thrown, so an
                    // untranslatable pattern still yields an event, just without Recurrence.
                    SetRecurrence(CalendarEvent, ref NewEvent, RecuuranceError);

                    #endregion
                    // ParentItemID is taken from the selection, not from the file record.
                    // ItemDateTime is normalised to UTC.
                    calendarItem = new CalendarItem(UserEmailID, NewEvent) { ItemID = file.SourceID, ParentItemID = ProviderSelect.ParentID, ItemName = NewEvent.Subject, ItemDateTime = file.ItemDateTime.ToUniversalTime() };
                    #region Attachments
                    if (CalendarEvent.Attachments != null && CalendarEvent.Attachments.Count > 0)
                    {
                        calendarItem.Attachments = new List<DocumentItem>();
                        calendarItem.HasAttachments = true;
                        // GetAttachments fills calendarItem.Attachments. It may add fewer entries
                        // than the event has, since it skips some attachments.
                        GetAttachments(ref calendarItem, CalendarEvent);
                    }
                    #endregion
                }
            }
            catch (Exception e)
            {
                throw new ProviderException("Error reading Calendar", new Error(ErrorCode.UnknownError, e));
            }
            return calendarItem;
        }
        /// <summary>
        /// Fills Start, End and the original zone names on calEvent. Any failure, including an
        /// unknown zone ID, is rethrown as a ProviderException, which Read wraps again.
        /// </summary>
        private void SetDateTimezone(MapiCalendar CalendarEvent, ref Microsoft.Graph.Event calEvent)
        {
            try
            {
                // A missing start zone is replaced with UTC directly on the source MapiCalendar,
                // so the change stays on that object after the call.
                if (CalendarEvent.StartDateTimeZone == null)
                {
                    CalendarEvent.StartDateTimeZone = new MapiCalendarTimeZone() { KeyName = "UTC" };
                }
                // All-day events always get UTC as their end zone, even when one was stored.
                if (CalendarEvent.EndDateTimeZone == null || CalendarEvent.IsAllDay)
                {
                    CalendarEvent.EndDateTimeZone = new MapiCalendarTimeZone() { KeyName = "UTC" };
                }

                // A key containing "/" is treated as an IANA name (such as Europe/Berlin) and
                // converted by TZConvert to a Windows ID. Keys without "/", including the UTC
                // default, are used as they are.
                string startTimeZone = CalendarEvent.StartDateTimeZone.KeyName.Contains("/") ? TZConvert.IanaToWindows(CalendarEvent.StartDateTimeZone.KeyName) : CalendarEvent.StartDateTimeZone.KeyName;
                string endTimeZone = CalendarEvent.EndDateTimeZone.KeyName.Contains("/") ? TZConvert.IanaToWindows(CalendarEvent.EndDateTimeZone.KeyName) : CalendarEvent.EndDateTimeZone.KeyName;

                // ConvertTimeBySystemTimeZoneId converts from UTC or local time depending on the
                // DateTime's Kind. The converted wall-clock time is then labelled with
                // startTimeZone on the next lines.
                calEvent.Start = DateTimeTimeZone.FromDateTime(TimeZoneInfo.ConvertTimeBySystemTimeZoneId(CalendarEvent.StartDate, startTimeZone));
                calEvent.OriginalStartTimeZone = startTimeZone;
                calEvent.Start.TimeZone = startTimeZone;

                calEvent.End = DateTimeTimeZone.FromDateTime(TimeZoneInfo.ConvertTimeBySystemTimeZoneId(CalendarEvent.EndDate, endTimeZone));
                calEvent.OriginalEndTimeZone = endTimeZone;
                calEvent.End.TimeZone = endTimeZone;

                if (CalendarEvent.IsAllDay)
                {
                    // All-day start is read in the event's start zone and labelled with it;
                    // the end is pushed 24 hours later so
                    // the last day is included, e.g. a one-day event dated on the 5th ends at
                    // midnight on the 6th.
                    calEvent.Start = DateTimeTimeZone.FromDateTime(TimeZoneInfo.ConvertTimeBySystemTimeZoneId(CalendarEvent.StartDate, startTimeZone));
                    calEvent.Start.TimeZone = startTimeZone;
                    calEvent.End = DateTimeTimeZone.FromDateTime(TimeZoneInfo.ConvertTimeBySystemTimeZoneId(CalendarEvent.EndDate.AddHours(24), endTimeZone));
                    calEvent.End.TimeZone = endTimeZone;
                }
            }
            catch (Exception ex)
            {
                throw new ProviderException("Timezone null while reading Calendar", new Error(ErrorCode.UnknownError, ex));
            }
        }
        /// <summary>
        /// Gets the attendees of the calendar event.
        /// </summary>
        /// <param name="CalendarEvent"></param>
        /// <returns>The list of items</returns>

        private List<Attendee> GetAttendees(MapiCalendar CalendarEvent)
        {
            // Returned empty, never null, when the event has no attendees.
            List<Attendee> attendeesList = new List<Attendee>();
            try
            {
                if (CalendarEvent.Attendees != null)
                {
                    foreach (MapiRecipient attendee in CalendarEvent.Attendees.AppointmentRecipients)
                    {
                        Attendee TempAttendee = new Attendee();
                        TempAttendee.EmailAddress = new Microsoft.Graph.EmailAddress();
                        TempAttendee.EmailAddress.Address = attendee.EmailAddress;
                        // Only MAPI_TO recipients count as Required. Every other recipient type,
                        // such as CC or BCC, becomes Optional.
                        if (attendee.RecipientType == MapiRecipientType.MAPI_TO)
                        {
                            TempAttendee.Type = AttendeeType.Required;
                        }
                        else
                        {
                            TempAttendee.Type = AttendeeType.Optional;
                        }
                        ResponseStatus attendeeStatus = null;
                        // Accepted, Declined and Tentative map directly. Every other track status
                        // becomes ResponseType.None, so attendeeStatus is never null after the
                        // switch.
                        switch (attendee.RecipientTrackStatus)
                        {
                            case MapiRecipientTrackStatus.Accepted:
                                attendeeStatus = new ResponseStatus
                                {
                                    Response = ResponseType.Accepted
                                };
                                break;
                            case MapiRecipientTrackStatus.Declined:
                                attendeeStatus = new ResponseStatus
                                {
                                    Response = ResponseType.Declined
                                };
                                break;
                            case MapiRecipientTrackStatus.Tentative:
                                attendeeStatus = new ResponseStatus
                                {
                                    Response = ResponseType.TentativelyAccepted
                                };
                                break;
                            default:
                                attendeeStatus = new ResponseStatus
                                {
                                    Response = ResponseType.None
                                };
                                break;
                        }
                        if (attendeeStatus != null)
                            TempAttendee.Status = attendeeStatus;
                        attendeesList.Add(TempAttendee);
                    }
                }
            }
            catch (Exception ex)
            {
                // Wrapped so that Read reports it through its own catch as "Error reading
                // Calendar".
                throw new ProviderException("Error reading attendees", new Error(ErrorCode.UnknownError, ex));
            }
            return attendeesList;
        }

        private void GetAttachments(ref CalendarItem CalendarItemObj, MapiCalendar CalendarEvent)
        {
            try
            {
                // Starts from a fresh list, replacing whatever the caller assigned beforehand.
                CalendarItemObj.Attachments = new List<DocumentItem>();
                foreach (MapiAttachment att in CalendarEvent.Attachments)
                {
                    FileAttachment docItem = new FileAttachment();
                    // Attachments that are null, have no Content or have no DisplayName are
                    // skipped silently.
                    if (att != null && att.Content != null && att.DisplayName != null)
                    {
                        // Only attachments smaller than 4194304 bytes are copied. When BinaryData
                        // is null the lifted comparison is false, so that attachment is skipped
                        // too.
                        if (att.BinaryData?.Length < 4194304)
                        {
                            docItem.Name = att.DisplayName;
                            docItem.ContentBytes = att.BinaryData;
                            docItem.IsInline = false;
                            // The FileAttachment is wrapped in a DocumentItem with a null first
                            // argument, and added as a non-inline attachment.
                            DocumentItem docItem2 = new DocumentItem(null, docItem);
                            CalendarItemObj.Attachments.Add(docItem2);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error reading Calendar Attachment", new Error(ErrorCode.UnknownError, ex));
            }
        }

        /// <summary>
        /// Builds a PatternedRecurrence from the MAPI recurrence. It relies on
        /// DestinationEvent.Start and End already holding converted times and Windows zone IDs. A
        /// null Recurrence or any conversion error goes into RecuuranceError.
        /// </summary>
        private void SetRecurrence(MapiCalendar SourceEvent, ref Microsoft.Graph.Event DestinationEvent, List<Error> RecuuranceError)
        {
            try
            {
                // Events with no recurrence pattern keep a null Recurrence.
                if (SourceEvent.Recurrence.RecurrencePattern != null)
                {
                    DateTime startDate = DateTime.MinValue;
                    DateTime endDate = DateTime.MinValue;
                    DestinationEvent.Recurrence = new PatternedRecurrence();
                    DestinationEvent.Recurrence.Pattern = new RecurrencePattern();
                    DestinationEvent.Recurrence.Range = new RecurrenceRange();
                    // A ClipStart whose date is DateTime.MinValue is treated as absent, and the
                    // range starts on the event's already converted start date instead.
                    if (SourceEvent.Recurrence.ClipStart.Date == DateTime.MinValue)
                    {
                        startDate = Convert.ToDateTime(DestinationEvent.Start.DateTime);
                    }
                    else
                    {
                        // ClipStart is treated as UTC and moved into the start zone. For example,
                        // 2024-03-10 23:30 UTC in a zone at UTC+2 gives a range start of 11 March.
                        startDate = TimeZoneInfo.ConvertTimeFromUtc(SourceEvent.Recurrence.ClipStart, TimeZoneInfo.FindSystemTimeZoneById(DestinationEvent.Start.TimeZone));
                    }
                    DestinationEvent.Recurrence.Range.StartDate = new Date(startDate.Year, startDate.Month, startDate.Day);
                    // The range uses the event's start zone so the range dates and the event times
                    // agree.
                    DestinationEvent.Recurrence.Range.RecurrenceTimeZone = DestinationEvent.Start.TimeZone;

                    if (SourceEvent.Recurrence.ClipEnd.Date != DateTime.MinValue)
                    {
                        // ClipEnd is converted into the end zone. When it is absent, the pattern's
                        // own EndDate is used.
                        endDate = TimeZoneInfo.ConvertTimeFromUtc(SourceEvent.Recurrence.ClipEnd, TimeZoneInfo.FindSystemTimeZoneById(DestinationEvent.End.TimeZone));
                    }
                    else
                    {
                        endDate = Convert.ToDateTime(SourceEvent.Recurrence.RecurrencePattern.EndDate);
                    }
                    DestinationEvent.Recurrence.Range.EndDate = new Date(endDate.Year, endDate.Month, endDate.Day);


                    #region Pattern
                    switch (SourceEvent.Recurrence.RecurrencePattern.Frequency)
                    {
                        case MapiCalendarRecurrenceFrequency.Daily:
                            DestinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.Daily;
                            // A Period of 0 becomes an interval of 1 for daily patterns. Other
                            // frequencies copy Period unchanged or scaled.
                            DestinationEvent.Recurrence.Pattern.Interval = SourceEvent.Recurrence.RecurrencePattern.Period != 0 ? Convert.ToInt32(SourceEvent.Recurrence.RecurrencePattern.Period) : 1;
                            MapiCalendarDailyRecurrencePattern DailyPattern = ((MapiCalendarDailyRecurrencePattern)SourceEvent.Recurrence.RecurrencePattern);
                            // Daily patterns carry a DayOfWeek mask too, and it is copied to
                            // DaysOfWeek along with the week start day.
                            SetMonthlyDaysOfTheWeek(DailyPattern.DayOfWeek, DestinationEvent);
                            SetFirstDayOfWeek(SourceEvent.Recurrence.RecurrencePattern.WeekStartDay, DestinationEvent);

                            break;
                        case MapiCalendarRecurrenceFrequency.Weekly:
                            DestinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.Weekly;
                            DestinationEvent.Recurrence.Pattern.Interval = Convert.ToInt32(SourceEvent.Recurrence.RecurrencePattern.Period);
                            MapiCalendarWeeklyRecurrencePattern WeeklyPattern = ((MapiCalendarWeeklyRecurrencePattern)SourceEvent.Recurrence.RecurrencePattern);
                            SetMonthlyDaysOfTheWeek(WeeklyPattern.DayOfWeek, DestinationEvent);
                            SetFirstDayOfWeek(SourceEvent.Recurrence.RecurrencePattern.WeekStartDay, DestinationEvent);
                            break;
                        case MapiCalendarRecurrenceFrequency.Monthly:
                            // PatternType decides between a fixed day of the month (Month) and an
                            // nth-weekday rule (MonthNth). Any other type leaves the pattern with
                            // no Type.
                            if (SourceEvent.Recurrence.RecurrencePattern.PatternType == MapiCalendarRecurrencePatternType.Month)
                            {
                                DestinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.AbsoluteMonthly;
                                DestinationEvent.Recurrence.Pattern.Interval = Convert.ToInt32(SourceEvent.Recurrence.RecurrencePattern.Period);
                                MapiCalendarYearlyAndMonthlyRecurrencePattern MontlyPattern = ((MapiCalendarYearlyAndMonthlyRecurrencePattern)SourceEvent.Recurrence.RecurrencePattern);
                                // The absolute monthly day comes from the pattern's Day field.
                                DestinationEvent.Recurrence.Pattern.DayOfMonth = Convert.ToInt32(MontlyPattern.Day);
                            }
                            else if (SourceEvent.Recurrence.RecurrencePattern.PatternType == MapiCalendarRecurrencePatternType.MonthNth)
                            {
                                DestinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.RelativeMonthly;
                                DestinationEvent.Recurrence.Pattern.Interval = Convert.ToInt32(SourceEvent.Recurrence.RecurrencePattern.Period);
                                MapiCalendarYearlyAndMonthlyRecurrencePattern RelativePattern = ((MapiCalendarYearlyAndMonthlyRecurrencePattern)SourceEvent.Recurrence.RecurrencePattern);
                                SetMonthlyDaysOfTheWeek(RelativePattern.DayOfWeek, DestinationEvent);
                                // Position is passed as its text form so SetWeekIndex can match
                                // either a member name or a number.
                                SetWeekIndex(RelativePattern.Position.ToString(), DestinationEvent);
                            }
                            break;
                        case MapiCalendarRecurrenceFrequency.Yearly:
                            if (SourceEvent.Recurrence.RecurrencePattern.PatternType == MapiCalendarRecurrencePatternType.Month)
                            {
                                DestinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.AbsoluteYearly;
                                // The yearly period is divided by 12 to get a year interval. For
                                // example, Period 12 gives Interval 1 and Period 24 gives Interval
                                // 2, using integer division.
                                DestinationEvent.Recurrence.Pattern.Interval = Convert.ToInt32(SourceEvent.Recurrence.RecurrencePattern.Period) / 12;
                                MapiCalendarYearlyAndMonthlyRecurrencePattern YearlyPattern = ((MapiCalendarYearlyAndMonthlyRecurrencePattern)SourceEvent.Recurrence.RecurrencePattern);
                                // Day and month come from the range start computed above, not from
                                // the pattern. A range starting 14 March gives DayOfMonth 14 and
                                // Month 3.
                                DestinationEvent.Recurrence.Pattern.DayOfMonth = startDate.Day;
                                DestinationEvent.Recurrence.Pattern.Month = startDate.Month;
                            }
                            else if (SourceEvent.Recurrence.RecurrencePattern.PatternType == MapiCalendarRecurrencePatternType.MonthNth)
                            {
                                DestinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.RelativeYearly;
                                DestinationEvent.Recurrence.Pattern.Interval = Convert.ToInt32(SourceEvent.Recurrence.RecurrencePattern.Period) / 12;
                                MapiCalendarYearlyAndMonthlyRecurrencePattern YearlyPattern = ((MapiCalendarYearlyAndMonthlyRecurrencePattern)SourceEvent.Recurrence.RecurrencePattern);
                                SetMonthlyDaysOfTheWeek(YearlyPattern.DayOfWeek, DestinationEvent);
                                SetWeekIndex(YearlyPattern.Position.ToString(), DestinationEvent);
                                // The relative yearly month is also taken from the range start
                                // date.
                                DestinationEvent.Recurrence.Pattern.Month = startDate.Month;
                            }
                            break;
                    }
                    #endregion

                    #region Patterned end
                    // EndAfterDate needs nothing more here because Range.EndDate was already set
                    // above. Any other end type leaves Range.Type unset.
                    switch (SourceEvent.Recurrence.RecurrencePattern.EndType)
                    {
                        case MapiCalendarRecurrenceEndType.EndAfterDate:
                            DestinationEvent.Recurrence.Range.Type = RecurrenceRangeType.EndDate;

                            break;
                        case MapiCalendarRecurrenceEndType.EndAfterNOccurrences:
                            DestinationEvent.Recurrence.Range.Type = RecurrenceRangeType.Numbered;
                            // The occurrence count is copied only for the numbered range type.
                            DestinationEvent.Recurrence.Range.NumberOfOccurrences = Convert.ToInt32(SourceEvent.Recurrence.RecurrencePattern.OccurrenceCount);
                            break;
                        case MapiCalendarRecurrenceEndType.NeverEnd:
                            DestinationEvent.Recurrence.Range.Type = RecurrenceRangeType.NoEnd;
                            break;
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                RecuuranceError.Add(new Error(ErrorCode.UnknownError, new ProviderException("Error in Recuurance ", new Error(ErrorCode.UnknownError, ex))));
            }
        }

        /// <summary>
        /// Maps a week position given as a name or a digit to a Graph WeekIndex. Unmatched text
        /// leaves Index unchanged.
        /// </summary>
        private void SetWeekIndex(string dayOfTheWeekIndex, Microsoft.Graph.Event DestinationEvent)
        {
            string weekIndex = dayOfTheWeekIndex.ToString();
            switch (weekIndex)
            {
                case "First":
                case "1":
                    DestinationEvent.Recurrence.Pattern.Index = WeekIndex.First;
                    break;
                case "Second":
                case "2":
                    DestinationEvent.Recurrence.Pattern.Index = WeekIndex.Second;
                    break;
                case "Third":
                case "3":
                    DestinationEvent.Recurrence.Pattern.Index = WeekIndex.Third;
                    break;
                case "Fourth":
                case "4":
                    DestinationEvent.Recurrence.Pattern.Index = WeekIndex.Fourth;
                    break;
                // "Last", "Fifth" and "5" all map to WeekIndex.Last, since Graph's index stops at
                // Last.
                case "Last":
                case "Fifth":
                case "5":
                    DestinationEvent.Recurrence.Pattern.Index = WeekIndex.Last;
                    break;
            }
        }
        /// <summary>
        /// Sets the days in monthly pattern
        /// </summary>
        private void SetMonthlyDaysOfTheWeek(MapiCalendarDayOfWeek dayOfTheWeek, Microsoft.Graph.Event destinationEvent)
        {
            List<Microsoft.Graph.DayOfWeek> daysOfTheWeekList = new List<Microsoft.Graph.DayOfWeek>();
            // A flags value prints as comma-separated names, for example "Monday, Friday".
            // Splitting on commas and trimming the leading space yields "Monday" and "Friday".
            foreach (string day in dayOfTheWeek.ToString().Split(','))
            {
                string dayBefTrimming = day.TrimStart(' ');
                switch (dayBefTrimming)
                {
                    case "Monday":
                    // Each day also matches its numeric text, which covers values that print as a
                    // number rather than as names.
                    case "2":
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Monday);
                        break;
                    case "Tuesday":
                    case "4":
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Tuesday);
                        break;
                    case "Wednesday":
                    case "8":
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Wednesday);
                        break;
                    case "Thursday":
                    case "16":
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Thursday);
                        break;
                    case "Friday":
                    case "32":
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Friday);
                        break;
                    case "Saturday":
                    case "64":
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Saturday);
                        break;
                    case "Sunday":
                    case "1":
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Sunday);
                        break;
                    // "Day" and 127 add all seven days; 127 is the sum of the seven single-day
                    // values listed above.
                    case "Day":
                    case "127":
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Monday);
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Tuesday);
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Wednesday);
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Thursday);
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Friday);
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Saturday);
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Sunday);
                        break;
                    // 62 is the sum of the Monday to Friday values above (2+4+8+16+32). 65 below
                    // is Saturday plus Sunday (64+1).
                    case "Weekday":
                    case "62":
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Monday);
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Friday);
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Thursday);
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Tuesday);
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Wednesday);
                        break;
                    case "WeekendDay":
                    case "65":
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Saturday);
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Sunday);
                        break;
                }
            }
            // DaysOfWeek is always replaced, and becomes an empty list when no token matched.
            destinationEvent.Recurrence.Pattern.DaysOfWeek = daysOfTheWeekList;
        }

        /// <summary>
        /// System.DayOfWeek prints member names for defined values. The digit cases follow its
        /// numbering, where Sunday is 0. An unmatched value leaves FirstDayOfWeek unchanged.
        /// </summary>
        private void SetFirstDayOfWeek(System.DayOfWeek firstDayOfWeek, Microsoft.Graph.Event DestinationEvent)
        {
            string FirstDayOfWeek = firstDayOfWeek.ToString();
            switch (FirstDayOfWeek)
            {
                case "Monday":
                case "1":
                    DestinationEvent.Recurrence.Pattern.FirstDayOfWeek = Microsoft.Graph.DayOfWeek.Monday;
                    break;
                case "Tuesday":
                case "2":
                    DestinationEvent.Recurrence.Pattern.FirstDayOfWeek = Microsoft.Graph.DayOfWeek.Tuesday;
                    break;
                case "Wednesday":
                case "3":
                    DestinationEvent.Recurrence.Pattern.FirstDayOfWeek = Microsoft.Graph.DayOfWeek.Wednesday;
                    break;
                case "Thursday":
                case "4":
                    DestinationEvent.Recurrence.Pattern.FirstDayOfWeek = Microsoft.Graph.DayOfWeek.Thursday;
                    break;
                case "Friday":
                case "5":
                    DestinationEvent.Recurrence.Pattern.FirstDayOfWeek = Microsoft.Graph.DayOfWeek.Friday;
                    break;
                case "Saturday":
                case "6":
                    DestinationEvent.Recurrence.Pattern.FirstDayOfWeek = Microsoft.Graph.DayOfWeek.Saturday;
                    break;
                case "Sunday":
                case "0":
                    DestinationEvent.Recurrence.Pattern.FirstDayOfWeek = Microsoft.Graph.DayOfWeek.Sunday;
                    break;
            }
        }

        /// <summary>
        /// Same split-and-trim scheme as SetMonthlyDaysOfTheWeek, but it matches only day names and
        /// takes a string instead of a MAPI mask.
        /// </summary>
        private void SetDaysOfTheWeek(string daysOfTheWeek, Microsoft.Graph.Event DestinationEvent)
        {
            List<Microsoft.Graph.DayOfWeek> daysOfTheWeekList = new List<Microsoft.Graph.DayOfWeek>();
            foreach (string day in daysOfTheWeek.Split(',').ToList())
            {
                string x = day.TrimStart(' ');
                switch (x)
                {
                    case "Monday":
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Monday);
                        break;
                    case "Tuesday":
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Tuesday);
                        break;
                    case "Wednesday":
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Wednesday);
                        break;
                    case "Thursday":
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Thursday);
                        break;
                    case "Friday":
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Friday);
                        break;
                    case "Saturday":
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Saturday);
                        break;
                    case "Sunday":
                        daysOfTheWeekList.Add(Microsoft.Graph.DayOfWeek.Sunday);
                        break;
                }
            }
            DestinationEvent.Recurrence.Pattern.DaysOfWeek = daysOfTheWeekList;
        }

        /// <summary>
        /// Reads the Calendar items from the PST for the supplied query.
        /// </summary>
        public override IPageIterator<CalendarItem> Read(ProviderQuery ProviderQuery)
        {
            // The iterator is bound to this provider and initialised with the query before it is
            // returned. The caller draws pages of CalendarItem from it.
            ItemIterator ItemItr = new ItemIterator(this);
            ItemItr.Initialize(ProviderQuery);
            return ItemItr;

        }

        /// <summary>
        /// Gets a folder item from the PST based on the selection
        /// </summary>
        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            MailFolder Folder = new MailFolder();
            FolderItem folderItem = null;
            if (string.IsNullOrEmpty(ProviderSelect.ItemID))
                throw new InvalidArguementException("The ItemID for the invocation is either Null or Empty");

            // Unlike Read, the folder is found by its repository ID rather than by SourceID. A
            // missing folder makes the method return null.
            FilesystemFolder folder = PSTRepository.FolderRepo.GetByID(ProviderSelect.ItemID);
            if (folder != null)
            {
                Folder.Id = folder.SourceID;
                // The parent ID is the repository's numeric ParentID as text, not a source ID.
                Folder.ParentFolderId = folder.ParentID.ToString();
                Folder.DisplayName = folder.Name;
                folderItem = new FolderItem(UserEmailID, Folder) { ItemID = Folder.Id, ParentItemID = Folder.ParentFolderId, ItemName = Folder.DisplayName, FolderType = FolderType.Calendar };
            }
            return folderItem;

        }
        /// <summary>
        /// Reads all the folders for the query
        /// </summary>
        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            // Same pattern as the item iterator: bind to this provider, initialise with the query,
            // return.
            FolderIterator ItemItr = new FolderIterator(this);
            ItemItr.Initialize(ProviderQuery);
            return ItemItr;
        }
        /// <summary>
        /// Writes an item into a PST file
        /// </summary>
        public override CalendarItem Write(CalendarItem Item)
        {
            FolderInfo parentPSTFolder = null;
            string addedSubItemEntryId = null;
            CalendarItem outEvent = null;
            try
            {
                // Writes target the provider's own FilePath, not a per-item PST as Read does, and
                // only open it when no store is open yet.
                if (personalStorage == null)
                    LogOnPSTStore(FilePath);
                ValidateWriteItem(Item);
                // The payload must already be a MapiCalendar. Any other type fails the cast and is
                // reported as "Error creating calendar event".
                MapiCalendar mapiCalendar = (MapiCalendar)Item.Item;
                lock (LockCurrentPST)
                {
                    // The size check, counter increment, folder choice and insert all run under
                    // LockCurrentPST, so concurrent writes cannot interleave between the check and
                    // the insert.
                    this.ValidatePSTSizeBeforeWrite(Item.SizeEstimate);
                    ItemCounter++;

                    if (Item.ParentItemID == null)
                    {
                        // Items without a parent go to the root subfolder named "Calender",
                        // exactly as spelled here.
                        parentPSTFolder = personalStorage.RootFolder.GetSubFolder("Calender");
                    }
                    else
                    {
                        // A parent is resolved through the repository: its SourceID leads to the
                        // DestinationID recorded by WriteFolder, which is the PST entry ID of the
                        // folder.
                        FilesystemFolder currentFolder = PSTRepository.FolderRepo.GetBySourceID(Item.ParentItemID);
                        parentPSTFolder = personalStorage.GetFolderById(currentFolder.DestinationID);
                    }
                    // The container class is set on every write, so the target folder is marked as
                    // an appointment folder even if it was created for something else.
                    parentPSTFolder.ChangeContainerClass("IPF.Appointment");
                    addedSubItemEntryId = parentPSTFolder.AddMapiMessageItem(mapiCalendar);
                }
                if (addedSubItemEntryId != null)
                {
                    // The returned item carries the new PST entry ID and the folder's entry ID,
                    // not the source IDs that were passed in.
                    outEvent = new CalendarItem(UserEmailID, mapiCalendar) { ItemDateTime = Item.ItemDateTime, ItemName = mapiCalendar.Subject, ParentItemID = parentPSTFolder.EntryIdString, ItemID = addedSubItemEntryId };

                }
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error creating calendar event", new Error(ErrorCode.UnknownError, ex));
            }
            return outEvent;
        }
        /// <summary>
        /// Write a folder item object to the PST
        /// </summary>
        public override FolderItem WriteFolder(FolderItem Item)
        {
            FolderItem folderItem = null;
            FolderInfo folder = null;
            string folderName = null;
            string RelativeFolderPath = null;
            try
            {
                if (personalStorage == null)
                    LogOnPSTStore(FilePath);
                // Refreshes DestinationFolderList, which the duplicate-name count below depends
                // on.
                this.GetExistingPSTFoldersList();

                // Only root-level folders (ParentID 0) with the same name are counted. The helper
                // turns that count into a distinct folder name.
                var sameNamedFoldersAtRoot = DestinationFolderList.Where(f => f.Name == Item.ItemName && f.ParentID == 0).Count();

                if (sameNamedFoldersAtRoot > 0)
                {
                    folderName = Common.Helper.PrepareFileFolderNameWithCounter(Item.ItemName, sameNamedFoldersAtRoot);
                }
                else
                {
                    folderName = Item.ItemName;
                }
                // Folders are always created at the PST root, whatever Item.ParentItemID says. An
                // existing folder with the final name is reused, not duplicated.
                if (personalStorage.RootFolder.GetSubFolder(folderName) == null)
                    folder = personalStorage.RootFolder.AddSubFolder(folderName, "IPF.Appointment");
                else
                    folder = personalStorage.RootFolder.GetSubFolder(folderName);
                RelativeFolderPath = folder?.RetrieveFullPath();
                // Drops everything up to the first backslash, so "A\B\C" becomes "B\C". With no
                // backslash IndexOf returns -1, +1 gives 0, and the whole path is kept.
                RelativeFolderPath = RelativeFolderPath?.Substring(RelativeFolderPath.IndexOf('\\') + 1);

                if (folder != null)
                {
                    folderItem = new FolderItem(UserEmailID, folder) { ItemID = folder.EntryIdString, ItemName = folder.DisplayName, Path = RelativeFolderPath, ParentItemID = Item.ParentItemID, FolderType = FolderType.Folder };

                    // Records the source-to-PST mapping that Write later uses. DestinationID holds
                    // the new folder's entry ID.
                    FilesystemFolder filesystemFolder = new FilesystemFolder() { SourceID = Item.ItemID, Name = folderName, Path = RelativeFolderPath, ItemType = DataProvider.Model.ItemType.Calendar, DestinationID = folder.EntryIdString };
                    // Upsert keyed on SourceID, so writing the same source folder again updates
                    // its mapping instead of adding a second row.
                    if (!PSTRepository.FolderRepo.GetExists(file => file.SourceID == filesystemFolder.SourceID))
                        PSTRepository.FolderRepo.Insert(filesystemFolder);
                    else
                        PSTRepository.FolderRepo.Update(filesystemFolder);
                    if (DestinationFolderList.FirstOrDefault(f => f.SourceID == Item.ItemID) != null)
                    {
                        _ = DestinationFolderList.Where(f => f.SourceID == Item.ItemID).Select(f => f = filesystemFolder);
                    }
                    else
                    {
                        // A folder not yet in the cached list is appended, so later duplicate-name
                        // counts in this provider include it.
                        DestinationFolderList.Add(filesystemFolder);

                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including opening the store or the repository upsert, is reported
                // as "Error creating folder".
                throw new ProviderException("Error creating folder", new Error(ErrorCode.UnknownError, ex));
            }
            return folderItem;
        }
    }
}
