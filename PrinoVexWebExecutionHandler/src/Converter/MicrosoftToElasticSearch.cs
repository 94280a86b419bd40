/*
 * Maps mailbox items read from a source account into indexer objects for the Elasticsearch
 * destination. The email path takes an EWS EmailMessage, fills a MailItem first from its MIME
 * content and then from any loaded EWS properties, resolves the destination folder through
 * GetFolder, and wraps the result in an EmailItem for the destination mailbox. The calendar path
 * takes a Microsoft Graph Event, copies its scalar fields onto an indexer CalendarItem and, for
 * recurring events, picks one of four private helpers by pattern type. Each helper fills the same
 * Recurrence instance passed by ref, which is attached to the appointment once the helper returns.
 */
#define RELEASE
using Newtonsoft.Json;
using System;
using PrinoVex.Web.Common;
using System.ComponentModel;
using TORTEZA.SysMessagingItems;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Forensic.IndexerItems;
using System.Linq;
using PrinoVex.Web.DataProvider;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Exchange.WebServices.Data;
using EwsImpersonatedUserId = Microsoft.Exchange.WebServices.Data.ImpersonatedUserId;
using EwsConnectingIdType = Microsoft.Exchange.WebServices.Data.ConnectingIdType;
using EmailItem = PrinoVex.Web.Common.EmailItem;
using CalendarItem = PrinoVex.Web.Common.CalendarItem;
using Recurrence = TORTEZA.SysMessagingItems.Recurrence;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    public class MicrosoftToElasticSearch : ProviderToElasticSearch
    {
        /// <summary>
        /// Builds the indexer mail record for one source message and returns it wrapped for
        /// ConverterParam.DestinationEmailID; ItemID is kept as the source ID throughout.
        /// </summary>
        public override EmailItem Convert(EmailItem SourceEmailItem, ConverterParam ConverterParam)
        {
            // Precondition: Item must hold an EWS EmailMessage whose MimeContent was loaded,
            // otherwise the cast or the next MIME read throws.
            EmailMessage SourceMessage = (EmailMessage) SourceEmailItem.Item;
            #region Make Json Object to store into elasticsearch
            MailItem _objMailItem = new MailItem();
            _objMailItem.ID = SourceEmailItem.ItemID;
            _objMailItem.UnRead = !SourceEmailItem.IsRead;
            _objMailItem.m_objMail_ID = new MailID() { m_strMailID = SourceEmailItem.ItemID };
            // Runs before the property reads below, so any field it also sets is overwritten by
            // the EWS value whenever that property is present.
            SetPropertiesFromMimeContent(_objMailItem, SourceMessage.MimeContent.Content);

            // TryGetProperty returns false when the property was not part of the loaded property
            // set, so each optional field keeps its default instead of throwing.
            if (SourceMessage.TryGetProperty(EmailMessageSchema.InternetMessageId, out string InternetMessageID))
            {
                _objMailItem.InternetMessageID = InternetMessageID;
            }

            if (SourceMessage.TryGetProperty(ItemSchema.Sensitivity, out Sensitivity Sensitivity))
            {
                _objMailItem.Sensitivity = (int) Sensitivity;
            }

            // An empty or null category list is skipped; e.g. ["Red","Work"] becomes "Red,Work".
            if (SourceMessage.TryGetProperty(ItemSchema.Categories, out StringList _Categories) && _Categories?.Count > 0)
            {
                _objMailItem.Categories = string.Join(",", _Categories);
            }

            if (SourceMessage.TryGetProperty(ItemSchema.ConversationId, out ConversationId _ConversationId))
            {
                // Uses ConversationId's string conversion, so the stored index is the
                // conversation's ID text.
                _objMailItem.ConversationIndex = (string) _ConversationId;
            }

            if (SourceMessage.TryGetProperty(ItemSchema.DateTimeReceived, out DateTime DateTimeReceived))
            {
                _objMailItem.ReceivedDateTime = DateTimeReceived;
            }

            if (SourceMessage.TryGetProperty(ItemSchema.DateTimeSent, out DateTime DateTimeSent))
            {
                _objMailItem.SentOn = DateTimeSent;
            }
            // Reading IsDirty is wrapped so that any exception leaves IsDeleted at its default and
            // the conversion carries on.
            try
            {
                _objMailItem.IsDeleted = SourceMessage.IsDirty;
            }
            catch
            {
            }

            if (SourceMessage.TryGetProperty(ItemSchema.LastModifiedTime, out DateTime LastModifiedTime))
            {
                _objMailItem.LastModificationTime = LastModifiedTime;
            }
            _objMailItem.Parent = SourceEmailItem.ParentItemID;
            // When no folder is found, FolderID, FolderPath and m_strFolderPath keep their
            // defaults, yet the MailboxID below is still built from that default FolderID.
            var FolderObject = GetFolder(SourceEmailItem.ParentItemID, ConverterParam);
            if (FolderObject !=null)
            {
                _objMailItem.FolderID = FolderObject.DestinationID;
                // The source path is normalized against the destination address, and the same
                // value is copied into m_strFolderPath so both fields agree.
                _objMailItem.FolderPath = NormalizeFolderPath(FolderObject.SourcePath, ConverterParam.DestinationEmailID);
                _objMailItem.m_strFolderPath = _objMailItem.FolderPath;
            }
            _objMailItem.m_objMail_ID.m_objFolderID = new FolderID()
            {
                m_objMailboxId = new MailboxID(ConverterParam.DestinationEmailID, _objMailItem.FolderID)
            };
            _objMailItem.Size = SourceMessage.Size;
            if (SourceMessage.TryGetProperty(ItemSchema.ReminderDueBy, out DateTime ReminderDueBy))
            {
                _objMailItem.ReminderTime = ReminderDueBy;
            }
            #endregion
            // ParentItemID switches from the source parent to the resolved destination folder ID,
            // while ItemID, ItemName and SizeEstimate are copied from the source item.
            return new EmailItem(ConverterParam.DestinationEmailID, _objMailItem)
            {
                ItemID = SourceEmailItem.ItemID,
                ItemName = SourceEmailItem.ItemName,
                ParentItemID = _objMailItem.FolderID,
                SizeEstimate = SourceEmailItem.SizeEstimate
            };
        }
        /// <summary>
        /// Builds an indexer appointment from a Graph Event; the folder and generic IDs come from
        /// the wrapper, every other field from the event itself.
        /// </summary>
        public override CalendarItem Convert(CalendarItem CalendarItem, ConverterParam ConverterParam)
        {
            // Precondition: Item must hold a Microsoft.Graph.Event, otherwise the cast throws.
            var SourceAppItem = (Microsoft.Graph.Event)CalendarItem.Item;
            var destinationAppointment = new PrinoVex.Forensic.IndexerItems.CalendarItem();
            destinationAppointment.m_objIPMClassType = IPMClassType.Appointment;
            destinationAppointment.Appointment_ID = new AppointmentID()
            {
                m_objFolderID = new FolderID { m_strFolderID = CalendarItem.ParentItemID },
                m_strGenericID = CalendarItem.ItemID
            };
            var Uniqid = destinationAppointment.ID;
            destinationAppointment.Subject = SourceAppItem.Subject;
            destinationAppointment.Location = SourceAppItem.Location.DisplayName;
            // Graph sends Start and End as local date-time strings with the zone carried
            // separately, so these are parsed with the current culture and the zone names are
            // stored in the fields below.
            destinationAppointment.Start =
                System.Convert.ToDateTime(SourceAppItem.Start.DateTime);
            destinationAppointment.End =
                System.Convert.ToDateTime(SourceAppItem.End.DateTime);
            // TimeZone and StartTimeZone both take the original start zone; only EndTimeZone uses
            // the end zone.
            destinationAppointment.TimeZone = SourceAppItem.OriginalStartTimeZone;

            destinationAppointment.StartTimeZone = SourceAppItem.OriginalStartTimeZone;
            destinationAppointment.EndTimeZone = SourceAppItem.OriginalEndTimeZone;

            // Taking .DateTime from the DateTimeOffset drops the offset and keeps the clock time
            // as recorded.
            destinationAppointment.CreationTime = SourceAppItem.CreatedDateTime.Value.DateTime;
            destinationAppointment.LastModificationTime = SourceAppItem.LastModifiedDateTime.Value.DateTime;

            // Body receives the plain preview text, while HTMLBody receives the full body content.
            destinationAppointment.Body = SourceAppItem.BodyPreview;
            destinationAppointment.HTMLBody = SourceAppItem.Body.Content;            

            destinationAppointment.Organizer = SourceAppItem.Organizer?.EmailAddress?.Address;


            // Attendees are split by type: Required goes to RequiredAttendees and every other type
            // to OptionalAttendees. Each address is appended with " ;" after the field's current
            // value, e.g. a@x then b@y gives "a@x ;b@y ;". A missing address still adds " ;".
            if (SourceAppItem.Attendees != null)
            {
                foreach (var attendee in SourceAppItem.Attendees)
                {
                    if (attendee.Type == Microsoft.Graph.AttendeeType.Required)
                    {
                        destinationAppointment.RequiredAttendees += attendee.EmailAddress?.Address + " ;";
                    }
                    else
                    {
                        destinationAppointment.OptionalAttendees += attendee.EmailAddress?.Address + " ;";
                    }
                }
            }

            // ShowAs, Response and Sensitivity are stored as the integer value of their Graph
            // enums and only when present, otherwise the destination defaults stay.
            if (SourceAppItem.ShowAs.HasValue)
            {
                destinationAppointment.BusyStatus = (int)SourceAppItem.ShowAs.Value;
            }

            if ((SourceAppItem.ResponseStatus is not null) && SourceAppItem.ResponseStatus.Response.HasValue)
            {
                destinationAppointment.ResponseStatus = (int)SourceAppItem.ResponseStatus.Response.Value;
            }

            if (SourceAppItem.Sensitivity.HasValue)
            {
                destinationAppointment.Sensitivity = (int)SourceAppItem.Sensitivity.Value;
            }

            // ReminderSet becomes true only when the reminder is on and a minutes value exists;
            // either one missing leaves both reminder fields untouched.
            if (SourceAppItem.IsReminderOn == true)
            {
                if (SourceAppItem.ReminderMinutesBeforeStart.HasValue)
                {
                    destinationAppointment.ReminderSet = true;
                    destinationAppointment.ReminderMinutesBeforeStart = (int)SourceAppItem.ReminderMinutesBeforeStart.Value;
                }
            }

            // A null IsAllDay is treated as a timed event.
            destinationAppointment.AllDayEvent = SourceAppItem.IsAllDay ?? false;

            destinationAppointment.MeetingWorkspaceURL = SourceAppItem.OnlineMeetingUrl;

            destinationAppointment.Importance = (int)SourceAppItem.Importance.Value;
            // Each category is appended with a trailing comma and the commas at the ends are
            // trimmed, e.g. ["A","B"] gives "A,B," then "A,B".
            if (SourceAppItem.Categories?.Count() > 0)
            {
                foreach (var categoryItem in SourceAppItem.Categories)
                {
                    destinationAppointment.Categories += categoryItem + ",";
                }
                destinationAppointment.Categories = destinationAppointment.Categories.Trim(',');
            }
            // IsRecurring is set for any recurrence. A pattern type outside the six cases falls to
            // default, so the attached Recurrence has no pattern and RecurrenceType stays at its
            // default.
            if (SourceAppItem.Recurrence != null)
            {
                // currentRecurrence is filled by the helpers and attached to destinationAppointment's
                // RecurrenceObject after the switch.
                Recurrence currentRecurrence = new Recurrence();
                var CurrentDate = destinationAppointment.Start;
                destinationAppointment.IsRecurring = true;
                // Absolute and relative monthly or yearly patterns share one helper each, told
                // apart by RecSubType: DayOfMonth for absolute, WeekDay for relative.
                switch (SourceAppItem.Recurrence.Pattern.Type)
                {
                    case Microsoft.Graph.RecurrencePatternType.Daily:
                        Recuurance_DAILY(SourceAppItem.Recurrence, ref currentRecurrence);
                        destinationAppointment.RecurrenceType = (int)RecType.Daily;
                        break;
                    case Microsoft.Graph.RecurrencePatternType.Weekly:
                        Recuurance_WEEKLY(SourceAppItem.Recurrence, ref currentRecurrence);
                        destinationAppointment.RecurrenceType = (int)RecType.Weekly;
                        break;
                    case Microsoft.Graph.RecurrencePatternType.AbsoluteMonthly:
                        Recuurance_MONTHLY(SourceAppItem.Recurrence, ref currentRecurrence, RecSubType.DayOfMonth);
                        destinationAppointment.RecurrenceType = (int)RecType.Monthly;
                        break;
                    case Microsoft.Graph.RecurrencePatternType.RelativeMonthly:
                        Recuurance_MONTHLY(SourceAppItem.Recurrence, ref currentRecurrence, RecSubType.WeekDay);
                        destinationAppointment.RecurrenceType = (int)RecType.Monthly;
                        break;
                    case Microsoft.Graph.RecurrencePatternType.AbsoluteYearly:
                        Recuurance_YEARLY(SourceAppItem.Recurrence, ref currentRecurrence,RecSubType.DayOfMonth);
                        destinationAppointment.RecurrenceType = (int)RecType.Yearly;
                        break;
                    case Microsoft.Graph.RecurrencePatternType.RelativeYearly:
                        Recuurance_YEARLY(SourceAppItem.Recurrence, ref currentRecurrence, RecSubType.WeekDay);
                        destinationAppointment.RecurrenceType = (int)RecType.Yearly;
                        break;
                    default:
                        break;
                }
                destinationAppointment.RecurrenceObject = currentRecurrence;
            }
            return new CalendarItem(ConverterParam.DestinationEmailID, destinationAppointment);            
        }

        /// <summary>
        /// Fills the daily part of the shared Recurrence. The range dates are read before the try
        /// block, so a failure there propagates out of Convert, whereas a failure inside it is
        /// swallowed and a partly filled Daily is still attached.
        /// </summary>
        private void Recuurance_DAILY(Microsoft.Graph.PatternedRecurrence SourceRecurrence, ref Recurrence DestinationRecurrence)
        {
            DestinationRecurrence.RecurrencePattern = RecType.Daily;
            // Graph's range date is rendered with ToString and parsed back, so the result depends
            // on the current culture reading that text.
            DestinationRecurrence.RecurrenceStartDate = DateTime.Parse(SourceRecurrence.Range.StartDate.ToString());
            if (SourceRecurrence.Range.EndDate != null)
            {
                DestinationRecurrence.RecurrenceEndDate = DateTime.Parse(SourceRecurrence.Range.EndDate.ToString());
            }
            Daily dailyRecurrence = new Daily();
            try
            {
                if (SourceRecurrence != null)
                {
                    // Interval.Value throws on a null interval; the catch then leaves Interval and
                    // the end-kind flags unset.
                    dailyRecurrence.Interval = SourceRecurrence.Pattern.Interval.Value;
                    if (SourceRecurrence.Range.NumberOfOccurrences.HasValue)
                    {
                        dailyRecurrence.Occurrence = SourceRecurrence.Range.NumberOfOccurrences.Value;
                    }
                    // Exactly one end kind is set, by priority: an end date wins over a count, and
                    // neither means no end. A count is still copied into Occurrence even when
                    // EndBy wins.
                    if (SourceRecurrence.Range.EndDate != null)
                    {
                        dailyRecurrence.EndBy = true;
                    }
                    else if (SourceRecurrence.Range.NumberOfOccurrences.HasValue)
                    {
                        dailyRecurrence.EndAfter = true;
                    }
                    else
                    {
                        dailyRecurrence.NoEndDate = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            DestinationRecurrence.DailyRecurrence = dailyRecurrence;
        }

        /// <summary>
        /// Same range and end-kind rules as the daily helper, plus the selected weekdays.
        /// </summary>
        private void Recuurance_WEEKLY(Microsoft.Graph.PatternedRecurrence SourceRecurrence, ref Recurrence DestinationRecurrence)
        {
            DestinationRecurrence.RecurrencePattern = RecType.Weekly;
            DestinationRecurrence.RecurrenceStartDate = DateTime.Parse(SourceRecurrence.Range.StartDate.ToString());
            if (SourceRecurrence.Range.EndDate != null)
            {
                DestinationRecurrence.RecurrenceEndDate = DateTime.Parse(SourceRecurrence.Range.EndDate.ToString());
            }
            Weekly weeklyRecurrence = new Weekly();
            try
            {
                if (SourceRecurrence != null)
                {
                    weeklyRecurrence.Interval = SourceRecurrence.Pattern.Interval.Value;
                    if (SourceRecurrence.Range.NumberOfOccurrences.HasValue)
                    {
                        weeklyRecurrence.Occurrence = SourceRecurrence.Range.NumberOfOccurrences.Value;
                    }
                    if (SourceRecurrence.Range.EndDate != null)
                    {
                        weeklyRecurrence.EndBy = true;
                    }
                    else if (SourceRecurrence.Range.NumberOfOccurrences.HasValue)
                    {
                        weeklyRecurrence.EndAfter = true;
                    }
                    else
                    {
                        weeklyRecurrence.NoEndDate = true;
                    }
                    // Day names are appended after any existing WeekDays text with a trailing ";",
                    // e.g. Monday and Wednesday give "Monday;Wednesday;".
                    if (SourceRecurrence.Pattern.DaysOfWeek != null && SourceRecurrence.Pattern.DaysOfWeek.Count() > 0)
                    {
                        foreach (Microsoft.Graph.DayOfWeek dayOfWeek in SourceRecurrence.Pattern.DaysOfWeek)
                        {
                            weeklyRecurrence.WeekDays = weeklyRecurrence.WeekDays + dayOfWeek.ToString() + ";";
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            DestinationRecurrence.WeeklyRecurrence = weeklyRecurrence;
        }

        /// <summary>
        /// Fills the monthly part; the subtype passed by Convert chooses between day-of-month and
        /// weekday-plus-week fields.
        /// </summary>
        private void Recuurance_MONTHLY(Microsoft.Graph.PatternedRecurrence SourceRecurrence, ref Recurrence DestinationRecurrence, RecSubType RecSubType)
        {
            DestinationRecurrence.RecurrencePattern = RecType.Monthly;
            DestinationRecurrence.RecurrenceStartDate = DateTime.Parse(SourceRecurrence.Range.StartDate.ToString());
            if (SourceRecurrence.Range.EndDate != null)
            {
                DestinationRecurrence.RecurrenceEndDate = DateTime.Parse(SourceRecurrence.Range.EndDate.ToString());
            }
            Monthly monthlyRecurrence = new Monthly();
            try
            {
                if (SourceRecurrence != null)
                {
                    monthlyRecurrence.Interval = SourceRecurrence.Pattern.Interval.Value;
                    // Unlike the daily and weekly helpers, EndAfter is set on its own here and
                    // EndBy or NoEndDate is then set as well, so a count with no end date yields
                    // both EndAfter and NoEndDate.
                    if (SourceRecurrence.Range.NumberOfOccurrences.HasValue)
                    {
                        monthlyRecurrence.Occurrence = SourceRecurrence.Range.NumberOfOccurrences.Value;
                        monthlyRecurrence.EndAfter = true;
                    }
                    if (SourceRecurrence.Range.EndDate != null)
                    {
                        monthlyRecurrence.EndBy = true;
                    }
                    else
                    {
                        monthlyRecurrence.NoEndDate = true;
                    }
                    monthlyRecurrence.RecSubType = RecSubType;
                    if (RecSubType == RecSubType.DayOfMonth)
                    {
                        // Pattern.DayOfMonth is a nullable int, so e.g. 15 becomes "15" and a
                        // missing value becomes an empty string.
                        monthlyRecurrence.DayOfMonth = SourceRecurrence.Pattern.DayOfMonth.ToString();
                    }
                    else
                    {
                        monthlyRecurrence.Week_Day = SourceRecurrence.Pattern.DaysOfWeek.ToString();
                        // Week holds the integer value of Graph's week index enum; a null Index
                        // throws, and the catch keeps what was set so far.
                        monthlyRecurrence.Week = (int)SourceRecurrence.Pattern.Index.Value;
                    }
                }
            }
            catch (Exception)
            {
            }
            DestinationRecurrence.MonthlyRecurrence = monthlyRecurrence;
        }

        /// <summary>
        /// Fills the yearly part with the same end-kind rules as the monthly helper; unlike the
        /// other three helpers it never sets Interval.
        /// </summary>
        private void Recuurance_YEARLY(Microsoft.Graph.PatternedRecurrence SourceRecurrence, ref Recurrence DestinationRecurrence, RecSubType RecSubType)
        {
            DestinationRecurrence.RecurrencePattern = RecType.Yearly;
            DestinationRecurrence.RecurrenceStartDate = DateTime.Parse(SourceRecurrence.Range.StartDate.ToString());
            if (SourceRecurrence.Range.EndDate != null)
            {
                DestinationRecurrence.RecurrenceEndDate = DateTime.Parse(SourceRecurrence.Range.EndDate.ToString());
            }
            Yearly yearlyRecurrence = new Yearly();
            try
            {
                if (SourceRecurrence != null)
                {
                    if (SourceRecurrence.Range.NumberOfOccurrences.HasValue)
                    {
                        yearlyRecurrence.Occurrence = SourceRecurrence.Range.NumberOfOccurrences.Value;
                        yearlyRecurrence.EndAfter = true;
                    }
                    if (SourceRecurrence.Range.EndDate != null)
                    {
                        yearlyRecurrence.EndBy = true;
                    }
                    else
                    {
                        yearlyRecurrence.NoEndDate = true;
                    }
                    // DayOfMonth is filled before the subtype check, so the WeekDay branch also
                    // carries it.
                    yearlyRecurrence.DayOfMonth = SourceRecurrence.Pattern.DayOfMonth.ToString();
                    // Graph months are numbered 1 to 12 and are cast to Months by that number; a
                    // null Month throws into the catch, leaving the subtype and weekday fields
                    // unset.
                    yearlyRecurrence.MonthOfYearEnum = (Months)SourceRecurrence.Pattern.Month.Value;
                    yearlyRecurrence.RecSubType = RecSubType;
                    if (RecSubType == RecSubType.DayOfMonth)
                    {
                        yearlyRecurrence.DayOfMonth = SourceRecurrence.Pattern.DayOfMonth.ToString();
                    }
                    else
                    {
                        // Only the first listed weekday is kept, and an empty list gives the
                        // enum's default value.
                        yearlyRecurrence.WeekDaysEnum = SourceRecurrence.Pattern.DaysOfWeek.FirstOrDefault();
                        yearlyRecurrence.WeekEnum = SourceRecurrence.Pattern.Index.Value;
                    }
                    yearlyRecurrence.MonthOfYearEnum = (Months)SourceRecurrence.Pattern.Month.Value;
                }
            }
            catch (Exception)
            {
            }
            DestinationRecurrence.YearlyRecurrence = yearlyRecurrence;
        }
    }
}
