/*
 * Reads and writes Exchange calendar appointments and calendar folders for one user through EWS.
 * Each service call is wrapped in ExchangeHelper.InvokeApiCall, and most failures are rethrown as
 * a ProviderException. Single reads bind one appointment or folder by id with a chosen property
 * set and wrap it in a CalendarItem or FolderItem, while query reads return a CalendarIterator or
 * FolderIterator initialized with the query. Writes save an appointment into the default calendar
 * or a given folder, and folder writes bind an existing calendar with the same display name, found
 * through a lazily filled cache, before creating a new one. Initialize sets UserServiceEWS, which
 * WriteFolder uses to construct its new folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrinoVex.Web.Common;
using Microsoft.Exchange.WebServices.Data;
using System.Threading.Tasks;

namespace PrinoVex.Web.MicrosoftExchange
{
    /// <summary>
    /// Provider to manipulate Microsoft Exchange Calendar
    /// </summary>
    public class CalendarProvider : ExchangeBaseProvider<CalendarItem>, ICalendarProvider<CalendarItem>
    {
        /// <summary>
        /// Cache of the user's calendar folders, filled by WriteFolder when null or empty and
        /// otherwise left as is; nothing in this class adds a folder created by WriteFolder to it.
        /// </summary>
        List<FolderItem> DestinationCalendarsList;
        /// <summary>
        /// Set by Initialize; WriteFolder builds its new folder against this field, while the other
        /// methods call InitializeUserServiceEWS themselves.
        /// </summary>
        public ExchangeService UserServiceEWS;
        /// <summary>
        /// Read a Calendar
        /// </summary>
        /// <param name="ProviderSelect">Provider select options for the reader</param>
        /// <returns>CalendarItem from exchange</returns>
        public override CalendarItem Read(ProviderSelect ProviderSelect)
        {
            CalendarItem MailItem = null;
            PropertySet propertySet = null;
            List<Error> AttachmentError = null;
            try
            {
                // This check runs before any call to Exchange; its exception is caught below and
                // rethrown inside a ProviderException, so callers never see
                // InvalidArguementException directly.
                if (string.IsNullOrEmpty(ProviderSelect.ItemID))
                {
                    throw new InvalidArguementException("The ItemID for the invocation is either Null or Empty");
                }
                // Requests recurrence, attendees, time zones, internet headers, attachments and
                // similar properties alongside the first-class set, so they are present on the
                // bound appointment.
                propertySet = new PropertySet(BasePropertySet.FirstClassProperties,
                   ItemSchema.Subject,
                   AppointmentSchema.AppointmentState,
                   AppointmentSchema.AppointmentType,
                   AppointmentSchema.FirstOccurrence,
                   ItemSchema.IsResend,
                   AppointmentSchema.LastOccurrence,
                   AppointmentSchema.Recurrence,
                   ItemSchema.Attachments,
                   ItemSchema.Categories,
                   ItemSchema.Body,
                   ItemSchema.DateTimeCreated,
                ItemSchema.DateTimeReceived,
                ItemSchema.DateTimeSent,
                AppointmentSchema.End,
                AppointmentSchema.LegacyFreeBusyStatus,
                ItemSchema.HasAttachments,
                AppointmentSchema.ICalRecurrenceId,
                ItemSchema.Id,
                ItemSchema.Importance,
                ItemSchema.InternetMessageHeaders,
                AppointmentSchema.IsAllDayEvent,
                AppointmentSchema.IsCancelled,
                AppointmentSchema.IsMeeting,
                AppointmentSchema.IsRecurring,
                AppointmentSchema.Location,
                AppointmentSchema.ModifiedOccurrences,
                AppointmentSchema.OptionalAttendees,
                AppointmentSchema.OriginalStart,
                ItemSchema.ReminderDueBy,
                AppointmentSchema.RequiredAttendees,
                ItemSchema.Sensitivity,
                AppointmentSchema.Start,
                ItemSchema.IsReminderSet,
                ItemSchema.ReminderMinutesBeforeStart,
                AppointmentSchema.StartTimeZone,
                AppointmentSchema.EndTimeZone,
                AppointmentSchema.TimeZone);

                // Blocks on the asynchronous bind through Result; if the call yields null, the
                // method returns null instead of throwing.
                var item = ExchangeHelper.InvokeApiCall(() => Appointment.Bind(InitializeUserServiceEWS(), new ItemId(ProviderSelect.ItemID), propertySet).Result, this);
                if (item == null)
                {
                    return null;
                }
                 // Attachment contents are loaded before wrapping, and failures for single
                 // attachments are collected rather than thrown, so one unreadable attachment does
                 // not fail the whole read.
                 LoadAttachment(item,out AttachmentError);
                // ItemDateTime is the appointment start converted to UTC.
                MailItem = new CalendarItem(UserEmailID, item)
                {
                    ItemID = item.Id.UniqueId,
                    ParentItemID = item.ParentFolderId.UniqueId,
                    ItemName = item.Subject,
                    ItemDateTime = item.Start.ToUniversalTime()
                };
              // Collected attachment failures are recorded on the item, so a read that returns
              // normally may still carry errors.
              Helper.AddWarningErrortoItem(MailItem, AttachmentError);
            }
            catch (Exception ex)
            {
                // Every failure, including the empty ItemID case, is reported with the general
                // read error code.
                throw new ProviderException("Error reading event", new Error(ErrorCode.PROVIDER_READ_GENERAL_ERROR, ex));
            }
            return MailItem;
        }

        /// <summary>
        /// Loads each attachment's content in place on the appointment. The out list is always
        /// created and stays empty when there are no attachments or none fail.
        /// </summary>
        private void LoadAttachment(Appointment sourceCalendar,out List<Error> AttachmentError)
        {
            AttachmentError = new List<Error>();
            if (sourceCalendar.HasAttachments)
            {
                for (int cnt = 0; cnt < sourceCalendar.Attachments.Count; cnt++)
                {
                    try
                    {
                        ServiceResponseCollection<GetAttachmentResponse> load_response = ExchangeHelper.InvokeApiCall(() => sourceCalendar.Attachments[cnt].Load().Result, this);
                    }
                    catch(Exception ex)
                    {
                        // Records the failure, wrapped as a ProviderException inside an Error, and
                        // continues with the remaining attachments.
                        AttachmentError.Add(new Error(ErrorCode.PROVIDER_READ_GENERAL_ERROR, new ProviderException("Error Reading Attachments", new Error(ErrorCode.PROVIDER_READ_GENERAL_ERROR, ex))));
                    }
                }
            }
        }

        /// <summary>
        /// Read Calendars for all days
        /// </summary>
        /// <param name="ProviderQuery">Provider Select options for the reader</param>
        /// <returns>CalendarItem Iterator from exchange</returns>
        public override IPageIterator<CalendarItem> Read(ProviderQuery ProviderQuery)
        {
            // Paging and query handling are left to CalendarIterator, which is initialized with
            // the query before being returned.
            CalendarIterator CalendariIterator = new CalendarIterator(this);
            CalendariIterator.Initialize(ProviderQuery);
            return CalendariIterator;
        }

        /// <summary>
        /// Read calendar folders
        /// </summary>
        /// <param name="ProviderSelect">Provider Select options for the reader</param>
        /// <returns>Folder items containt calendars</returns>
        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            FolderItem CalendarFolder = null;
            try
            {
                if (string.IsNullOrEmpty(ProviderSelect.ItemID))
                {
                    throw new InvalidArguementException("The ItemID for the invocation is either Null or Empty");
                }

                // Only id, display name and parent id are fetched, which are the fields copied
                // into the FolderItem.
                PropertySet propertySet = new PropertySet();
                propertySet.Add(FolderSchema.Id);
                propertySet.Add(FolderSchema.DisplayName);
                propertySet.Add(FolderSchema.ParentFolderId);

                Folder folder = ExchangeHelper.InvokeApiCall(() => Folder.Bind(InitializeUserServiceEWS(), new FolderId(ProviderSelect.ItemID), propertySet).Result, this);
                if (folder == null)
                {
                    return null;
                }
                // The folder is reported as the well-known calendar type whatever folder the id
                // points to, whereas WriteFolder reports USERFOLDER_CALENDAR.
                CalendarFolder = new FolderItem(UserEmailID, folder)
                {
                    ItemID = folder.Id.UniqueId,
                    ItemName = folder.DisplayName,
                    ParentItemID = folder.ParentFolderId.UniqueId,
                    FolderType = FolderType.WELLKNOWNFOLDER_CALENDAR
                };
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error reading Calender Folder", new Error(ErrorCode.PROVIDER_READ_GENERAL_ERROR, ex));
            }
            return CalendarFolder;
        }

        /// <summary>
        /// Read Calendar folders with search options
        /// </summary>
        /// <param name="ProviderQuery">Provider Select options for the reader</param>
        /// <returns>Folder item iterator reading calendar folders of user</returns>
        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            // Paging and query handling are left to FolderIterator, which is initialized before
            // being returned.
            FolderIterator folderIterator = new FolderIterator(this);
            folderIterator.Initialize(ProviderQuery);
            return folderIterator;
        }

        /// <summary>
        /// Write a Calendar item to exchange
        /// </summary>
        /// <param name="Item">CalendarItem to be written</param>
        /// <returns>CalendarItem after writing</returns>
        public override CalendarItem Write(CalendarItem Item)
        {
            Appointment sourceAppointment = null;
            CalendarItem CalendarItem = null;
            System.Threading.Tasks.Task task = null;
            try
            {
                // Validation runs before the cast; the cast throws if Item.Item is some other
                // type, and that exception is wrapped below.
                ValidateWriteItem(Item);
                sourceAppointment = (Appointment)Item.Item;
                // A null Item.Item passes the cast as null and is rejected here.
                if (string.IsNullOrEmpty(Item.ParentItemID) || Item.Item == null)
                {
                    throw new InvalidArguementException("The ItemID for the invocation is either Null or Empty");
                }
                var UserServiceEWS = InitializeUserServiceEWS();
                // Copies the endpoint, impersonation and credentials of this provider's user
                // service onto the appointment's own service, so the save targets this user's
                // mailbox.
                sourceAppointment.Service.Url = UserServiceEWS.Url;
                sourceAppointment.Service.ImpersonatedUserId = UserServiceEWS.ImpersonatedUserId;
                sourceAppointment.Service.Credentials = UserServiceEWS.Credentials;
                if (ExchangeHelper.InvokeApiCall(() =>
                {
                    // "ROOT" selects the default Calendar folder; any other value is treated as an
                    // Exchange folder id. Invitations are never sent to attendees.
                    if (Item.ParentItemID == "ROOT")
                    {
                        task = sourceAppointment.Save(WellKnownFolderName.Calendar, SendInvitationsMode.SendToNone);
                    }
                    else
                    {
                        task = sourceAppointment.Save(new FolderId(Item.ParentItemID), SendInvitationsMode.SendToNone);
                    }
                    // Wait blocks until the save ends and rethrows its failure, so reaching the
                    // return means the task completed. If InvokeApiCall yields false, the method
                    // returns null.
                    task.Wait();
                    return task.IsCompleted;

                }, this) == false)
                {
                    return null;
                }
                // The id comes from the saved appointment; size estimate and date are copied from
                // the input item rather than read back.
                CalendarItem = new CalendarItem(UserEmailID, sourceAppointment)
                {
                    ItemID = sourceAppointment.Id.UniqueId,
                    ParentItemID = Item.ParentItemID,
                    SizeEstimate = Item.SizeEstimate,
                    ItemDateTime = Item.ItemDateTime
                };
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error writing Calendar", new Error(ErrorCode.PROVIDER_READ_GENERAL_ERROR, ex));
            }
            return CalendarItem;
        }

        /// <summary>
        /// Write a calendar folder
        /// </summary>
        /// <param name="Item">Folder Item</param>
        /// <returns>Folder item created</returns>
        public override FolderItem WriteFolder(FolderItem Item)
        {
            CalendarFolder Destinationfolder = new CalendarFolder(UserServiceEWS);
            Destinationfolder.DisplayName = Item.ItemName;
            System.Threading.Tasks.Task task = null;
            CalendarFolder CalendarFolder = null;
            try
            {

                ExchangeService UserServiceEWS;
                UserServiceEWS = InitializeUserServiceEWS();
                // Fills the cache from ReadFolder in pages of 500 until no next page remains.
                if (DestinationCalendarsList == null ||DestinationCalendarsList.Count==0)
                {
                    DestinationCalendarsList = new List<FolderItem>();
                    var FolderIterator = ReadFolder(new ProviderQuery { PageSize = 500 });
                    do
                    {
                        // GetPageData runs before HasNextPage is checked, so the first page is
                        // always taken.
                        DestinationCalendarsList.AddRange(FolderIterator.GetPageData());
                    } while (FolderIterator.HasNextPage());
                }
                // Matches by exact, case-sensitive display name, and the first match wins if names
                // repeat. For example, writing a folder named "Team" when "Team" is cached binds
                // the existing folder and creates nothing.
                FolderItem systemfolder = DestinationCalendarsList.FirstOrDefault(f => f.ItemName == Item.ItemName);
                if (systemfolder != null)
                {
                    PropertySet propertySet = new PropertySet();
                    propertySet.Add(FolderSchema.Id);
                    propertySet.Add(FolderSchema.DisplayName);
                    propertySet.Add(FolderSchema.ParentFolderId);
                    CalendarFolder = ExchangeHelper.InvokeApiCall(() => CalendarFolder.Bind(UserServiceEWS, new FolderId(systemfolder.ItemID), propertySet).Result, this);
                }
                else if (ExchangeHelper.InvokeApiCall(() =>
                {
                    // Creates the folder under the default Calendar folder; the save gives
                    // Destinationfolder the id used for the re-bind below.
                    task = ((Folder)Destinationfolder).Save(WellKnownFolderName.Calendar);
                    task.Wait();
                    return task.IsCompleted;
                }, this))
                {
                    PropertySet propertySet = new PropertySet();
                    propertySet.Add(FolderSchema.Id);
                    propertySet.Add(FolderSchema.DisplayName);
                    propertySet.Add(FolderSchema.ParentFolderId);
                    // Re-binds the saved folder by its new id to read the server's display name
                    // and parent id.
                    CalendarFolder = ExchangeHelper.InvokeApiCall(() => CalendarFolder.Bind(UserServiceEWS, new FolderId(((ServiceId)Destinationfolder.Id)?.UniqueId), propertySet).Result, this);
                }

            }
            catch (Exception e)
            {
                throw new ProviderException("Error writing email folder", new Error(ErrorCode.PROVIDER_READ_GENERAL_ERROR, e));
            }
            // Built outside the try block, so an exception raised here is not wrapped in
            // ProviderException.
            return new FolderItem(UserEmailID, CalendarFolder)
            {
                ItemID = ((ServiceId)CalendarFolder.Id)?.UniqueId,
                ParentItemID = CalendarFolder.ParentFolderId.UniqueId,
                ItemName = CalendarFolder.DisplayName,
                FolderType = FolderType.USERFOLDER_CALENDAR
            };
        }

        /// <summary>
        /// Initializes the Provider
        /// </summary>
        /// <returns>An Initalize CalendarProvider interface</returns>
        public override IProvider<CalendarItem> Initialize()
        {
            try
            {
                // Base initialization runs first, then the user service is created and stored in
                // the public field for later use by WriteFolder.
                base.Initialize();
                UserServiceEWS = InitializeUserServiceEWS();
                return this;
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error Initialize Calender provider", new Error(ErrorCode.PROVIDER_READ_GENERAL_ERROR, ex));
            }
        }
    }
}
