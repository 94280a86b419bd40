/*
 * Converts Lotus Notes folders, mail, calendar entries and contacts into Exchange Web Services
 * objects (EmailMessage, Appointment, Contact) and wraps each in the destination-side item type
 * for the target mailbox. Every Convert overload maps source fields directly or through small code
 * tables, then calls GetFolder on the source ParentItemID to find where the result belongs,
 * falling back to "ROOT" when no destination ID is known. Mail is assembled as MIME with the
 * Chilkat Email class and stored as the message's MimeContent. Calendar conversion chains
 * BasicProperties, RecurranceAndDatetime and MissingProperties in a fixed order on one
 * Appointment. Each failure is rethrown as a ConvertException.
 */
using Chilkat;

using Microsoft.Exchange.WebServices.Data;

using PrinoVex.Forensic.IndexerItems;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.LotusNotes.NSFServiceContract;
using PrinoVex.Web.LotusNotes.NSFServiceContract.Enumerators;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

using ChoiceType = Microsoft.Exchange.WebServices.Data.ChoiceType;
using Folder = PrinoVex.Web.DataProvider.Model.Resource.Folder;
using FolderItem = PrinoVex.Web.Common.FolderItem;
using CalendarItem = PrinoVex.Web.Common.CalendarItem;
using FolderType = PrinoVex.Web.Common.FolderType;
using Importance = Microsoft.Exchange.WebServices.Data.Importance;
using StringList = Microsoft.Exchange.WebServices.Data.StringList;
using Task = System.Threading.Tasks.Task;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// Overrides the ProviderToLotusNotes conversion hooks for the Exchange destination. It keeps
    /// no fields of its own, so each call works only from its arguments and from what the inherited
    /// helpers return.
    /// </summary>
    public class LotusNotesToExchange : ProviderToLotusNotes
    {

        #region IConvert implementation

        /// <summary>
        /// Builds the destination folder for a Notes folder. Only Mail, Calendar and Contact
        /// folders are handled; any other FolderType skips every case, and the method returns null.
        /// Names are trimmed to the per-module maximum length before they are mapped to standard
        /// names.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem Convert(FolderItem SourceFolderItem, ConverterParam converterParam)
        {
            FolderItem DestinationFolderItem = null;
            string DestinationFolderName = null;
            try
            {
                // The switch has no default, so a caller must be ready for a null result.
                switch (SourceFolderItem.FolderType)
                {
                    case FolderType.Mail:
                        // The new FolderItem is created from the source first, and the fields
                        // below then overwrite what the mail folder needs to differ.
                        DestinationFolderItem = new FolderItem(converterParam.DestinationEmailID, SourceFolderItem);

                        DestinationFolderName = SourceFolderItem.ItemName;
                        DestinationFolderName = Helper.TrimFolderName(DestinationFolderName, converterParam.ModuleSettings.Email.MaxFolderNameLength);

                        //getting parent folder item from manager.
                        Folder parentFolderInManager = GetFolder(SourceFolderItem.ParentItemID, converterParam);
                        // A known parent DestinationID always wins. Without one, Mailboxbase mode
                        // puts the folder under "ROOT" and Archive mode puts it under "Archive".
                        DestinationFolderItem.ParentItemID = ((parentFolderInManager?.DestinationID == null) && (converterParam.ModuleSettings.Email.DestinationMode == ModuleMode.Mailboxbase))
                                                                         ? "ROOT"
                                                                         : ((parentFolderInManager?.DestinationID == null)
                                                                           && (converterParam.ModuleSettings.Email.DestinationMode == ModuleMode.Archive))
                                                                               ? "Archive"
                                                                               : parentFolderInManager.DestinationID;

                        
                        // The chained assignment also writes the chosen name back into
                        // SourceFolderItem.ItemName, so the source item is changed too. Only
                        // folders placed directly under "ROOT" are passed through
                        // GetStandardFolderName, so a nested "Sent" keeps its own name.
                        DestinationFolderItem.ItemName = SourceFolderItem.ItemName = (DestinationFolderItem.ParentItemID == "ROOT")
                                                             ? GetStandardFolderName(DestinationFolderName, SourceFolderItem.FolderType)
                                                             : DestinationFolderName;

                        // Everything up to and including the first backslash is dropped. If the
                        // rest is exactly "\ROOT", the folder sits at the top and its path becomes
                        // "\" plus the name. A path with no backslash has IndexOf return -1, so
                        // Substring(0) keeps the whole path.
                        if ((SourceFolderItem.Path.Substring(SourceFolderItem.Path.IndexOf('\\') + 1)) == @"\ROOT")
                        {
                            DestinationFolderItem.Path = @"\" + DestinationFolderItem.ItemName;
                        }
                        else
                        {
                            // The name is appended to the remaining path with no separator in
                            // between. A remainder of "Projects\" and the name "Q1" give
                            // "Projects\Q1".
                            DestinationFolderItem.Path =
                                SourceFolderItem.Path.Substring(SourceFolderItem.Path.IndexOf('\\') + 1)
                                + DestinationFolderItem.ItemName;
                        }


                        // Both timestamps are copied after the path is built, so they are the
                        // source values and not anything set by the constructor.
                        DestinationFolderItem.ItemDateTime = SourceFolderItem.ItemDateTime;
                        DestinationFolderItem.ItemCreatedDateTime = SourceFolderItem.ItemCreatedDateTime;
                        break;

                    case FolderType.Calendar:
                        string calendarDestinationFolderPath = null;
                        DestinationFolderName = SourceFolderItem.ItemName;
                        // Calendar folders use the Calendar module's length limit and are always
                        // standardized, not only at root. A folder named "Meetings" therefore
                        // becomes "Calendar".
                        DestinationFolderName = Helper.TrimFolderName(DestinationFolderName, converterParam.ModuleSettings.Calendar.MaxFolderNameLength);
                        DestinationFolderName = GetStandardFolderName(DestinationFolderName, SourceFolderItem.FolderType);

                        // This is the same path rule as for mail, but it is applied to the
                        // standardized name.
                        if ((SourceFolderItem.Path.Substring(SourceFolderItem.Path.IndexOf('\\') + 1)) == @"\ROOT")
                        {
                            calendarDestinationFolderPath = @"\" + DestinationFolderName;
                        }
                        else
                        {
                            calendarDestinationFolderPath =
                                SourceFolderItem.Path.Substring(SourceFolderItem.Path.IndexOf('\\') + 1)
                                + DestinationFolderName;
                        }

                        // The object initializer turns the folder into FolderType.Event and always
                        // parents it under "ROOT". The source parent is never looked up for
                        // calendars.
                        DestinationFolderItem = new FolderItem(converterParam.DestinationEmailID, SourceFolderItem)
                        {
                            FolderType = FolderType.Event,
                            ItemName = DestinationFolderName,
                            Path = calendarDestinationFolderPath,
                            ParentItemID = "ROOT",
                            ItemDateTime = SourceFolderItem.ItemDateTime,
                            ItemCreatedDateTime = SourceFolderItem.ItemCreatedDateTime
                        };

                        break;

                    case FolderType.Contact:

                        string contactDestinationFolderPath = null;
                        DestinationFolderName = SourceFolderItem.ItemName;
                        // Contact folders use the Contact module's length limit. Names such as
                        // "People" or "My Contacts" become "Contacts" in the next step because
                        // FolderType is Contact.
                        DestinationFolderName = Helper.TrimFolderName(DestinationFolderName, converterParam.ModuleSettings.Contact.MaxFolderNameLength);
                        DestinationFolderName = GetStandardFolderName(DestinationFolderName, SourceFolderItem.FolderType);

                        if ((SourceFolderItem.Path.Substring(SourceFolderItem.Path.IndexOf('\\') + 1)) == @"\ROOT")
                        {
                            contactDestinationFolderPath = @"\" + DestinationFolderName;
                        }
                        else
                        {
                            contactDestinationFolderPath =
                                SourceFolderItem.Path.Substring(SourceFolderItem.Path.IndexOf('\\') + 1)
                                + DestinationFolderName;
                        }

                        // Like calendars, contact folders keep the Contact type and are always
                        // placed under "ROOT".
                        DestinationFolderItem = new FolderItem(converterParam.DestinationEmailID, SourceFolderItem)
                        {
                            FolderType = FolderType.Contact,
                            ItemName = DestinationFolderName,
                            Path = contactDestinationFolderPath,
                            ParentItemID = "ROOT",
                            ItemDateTime = SourceFolderItem.ItemDateTime,
                            ItemCreatedDateTime = SourceFolderItem.ItemCreatedDateTime
                        };

                        break;
                }
                return DestinationFolderItem;
            }
            catch (Exception ex)
            {
                // Any failure in the three cases, including a null Path or ItemName, surfaces as a
                // ConvertException with UNKNOWN_ERROR that carries the original exception.
                throw new ConvertException("Error convert folder item", new Error(ErrorCode.UNKNOWN_ERROR, ex));
            }
        }

        /// <summary>
        /// Maps a folder name to a destination name by comparing its lower-case form against a
        /// fixed list. Some names are rewritten to a canonical spelling, for example "sent" to
        /// "Sent Items". Others get a leading underscore, for example "sent items" to "_Sent
        /// Items", so the two source folders do not end up with the same name. Unlisted names are
        /// returned unchanged in their original case. A null name throws at ToLower.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetStandardFolderName(string FolderName, FolderType FolderType)
        {
            string convertedFolderName = null;
            // Lower-casing makes the match case-insensitive: "INBOX", "Inbox" and "inbox" all give
            // "Inbox".
            string folderNameToLower = FolderName.ToLower();

            switch (folderNameToLower)
            {
                case "sent":
                    convertedFolderName = "Sent Items";
                    break;

                case "spam ":
                    convertedFolderName = "Spam";
                    break;

                case "trash":
                    convertedFolderName = "Trash";
                    break;

                case "chat":
                    convertedFolderName = "Chats";
                    break;

                case "draft":
                    convertedFolderName = "Drafts";
                    break;

                case "important":
                    convertedFolderName = "Important";
                    break;

                case "inbox":
                    convertedFolderName = "Inbox";
                    break;

                case "spam":
                    convertedFolderName = "Spam";
                    break;

                case "starred":
                    convertedFolderName = "Starred";
                    break;

                case "junkmail":
                    convertedFolderName = "Junk Email";
                    break;

                case "notes":
                    convertedFolderName = "_Notes";
                    break;

                case "junk email":
                    convertedFolderName = "_Junk Email";
                    break;

                case "sent items":
                    convertedFolderName = "_Sent Items";
                    break;

                case "your contacts":
                    convertedFolderName = "_Your Contacts";
                    break;

                case "your contact lists":
                    convertedFolderName = "_Your contact lists";
                    break;

                case "deleted":
                    convertedFolderName = "_Deleted";
                    break;

                case "deleted items":
                    convertedFolderName = "_Deleted Items";
                    break;

                case "member":
                    convertedFolderName = "_Member";
                    break;

                case "owner":
                    convertedFolderName = "_Owner";
                    break;

                case "directory":
                    convertedFolderName = "_Directory";
                    break;

                case "all rooms":
                    convertedFolderName = "_All Rooms";
                    break;

                case "all users":
                    convertedFolderName = "_All Users";
                    break;

                case "all distribution lists":
                    convertedFolderName = "_All Distribution Lists";
                    break;

                case "all contacts":
                    convertedFolderName = "_All Contacts";
                    break;

                case "all groups":
                    convertedFolderName = "_All Groups";
                    break;

                case "offline global address list":
                    convertedFolderName = "_Offline Global Address List";
                    break;

                case "public folders":
                    convertedFolderName = "_Public Folders";
                    break;

                case "default global address list":
                    convertedFolderName = "_Default Global Address List";
                    break;

                // This is the only case, together with the contacts group, whose result depends on
                // the folder type. "Meetings" becomes "Calendar" for a Calendar folder and
                // "_meetings" for anything else, such as a root mail folder.
                case "meetings":
                    if (FolderType == FolderType.Calendar)
                        convertedFolderName = "Calendar";
                    else
                        convertedFolderName = "_meetings";
                    break;

                case "birthdays":
                    convertedFolderName = "_Birthdays";
                    break;

                case "rss feeds":
                    convertedFolderName = "_RSS Feeds";
                    break;

                // Three source names share one result. For a Contact folder they all become
                // "Contacts"; elsewhere they become "_Contacts", so that a mail folder with one of
                // these names does not become "Contacts".
                case "my contacts":
                case "people":
                case "contacts":
                    if (FolderType == FolderType.Contact)
                        convertedFolderName = "Contacts";
                    else
                        convertedFolderName = "_Contacts";
                    break;

                case "united states holidays":
                    convertedFolderName = "_United States holidays";
                    break;

                // The original FolderName is returned, not the lower-cased copy, so unlisted names
                // keep their capitalization.
                default:
                    convertedFolderName = FolderName;
                    break;
            }
            return convertedFolderName;
        }

        /// <summary>
        /// Writes the Notes dates onto the message as SystemTime extended properties. Each value is
        /// converted with ToUniversalTime and formatted with the invariant culture in the pattern
        /// yyyy-MM-ddTHH:mm:ssZ, where T and Z are literal characters. The delivered date is
        /// skipped when it equals DateTime.MinValue; the other three dates are written in every
        /// case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetEmailDate(EmailMessage destinationEmail, NotesEmailResponse notesDocument)
        {
            /* Email date */
            if (notesDocument.DeliveredDate != DateTime.MinValue)
                destinationEmail.SetExtendedProperty(new ExtendedPropertyDefinition(3590,
                    MapiPropertyType.SystemTime), notesDocument.DeliveredDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));

            // Unlike the delivered date, PostedDate is written with no MinValue check.
            destinationEmail.SetExtendedProperty(new ExtendedPropertyDefinition(0x39, MapiPropertyType.SystemTime),
                notesDocument.PostedDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));

            /* Message coposition date */
            destinationEmail.SetExtendedProperty(new ExtendedPropertyDefinition(0x3007, MapiPropertyType.SystemTime),
                notesDocument.Created.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));

            /* Last modified date */
            destinationEmail.SetExtendedProperty(new ExtendedPropertyDefinition(0x3008, MapiPropertyType.SystemTime),
                notesDocument.LastModified.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Converts one Notes mail item. The work runs in the local function conversion on a
        /// separate Task, and the caller blocks for at most 600000 ms, which is ten minutes. A task
        /// still running after that gives a ConvertException. A task that faulted makes Wait throw
        /// an AggregateException, which the outer catch wraps again. The inner ConvertException
        /// therefore ends up nested under both.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EmailItem Convert(EmailItem SourceEmailItem, ConverterParam ConverterParam)
        {
            try
            {
                var conversionTask = new Task<EmailItem>(conversion);
                conversionTask.Start();
                // Wait(int) returns false on timeout instead of throwing, so the IsCompleted check
                // below is what turns a timeout into an error.
                conversionTask.Wait(600000);
                if (!conversionTask.IsCompleted)
                    throw new ConvertException("Error while conversion",
                        new Error(ErrorCode.UNKNOWN_ERROR, new Exception("Conversion task is not completed")));
                // Result is read only after the completion check, so it does not block again.
                return conversionTask.Result;
                // The local function captures SourceEmailItem and ConverterParam from the
                // enclosing method. It builds the MIME in a Chilkat Email and the Exchange
                // metadata on an EmailMessage.
                EmailItem conversion()
                {
                    Email mime = null;
                    EmailItem DestinationEmailItem = null;
                    EmailMessage destinationEmail = null;
                    NotesEmailResponse NotesEmailResponse = null;
                    try
                    {
                        // The Item payload must be a NotesEmailResponse; any other type throws
                        // InvalidCastException, which is wrapped below.
                        NotesEmailResponse = (NotesEmailResponse)SourceEmailItem.Item;
                        // The ExchangeService given here has no URL or credentials set. The
                        // message only serves as a container of properties for later use.
                        destinationEmail = new EmailMessage(new ExchangeService());
                        mime = new Email();
                        destinationEmail.Flag = new Flag() { FlagStatus = ItemFlagStatus.NotFlagged };
                        // The integer property is set to "1" on every converted message before any
                        // other content is added.
                        destinationEmail.SetExtendedProperty(new ExtendedPropertyDefinition(3591, MapiPropertyType.Integer), "1");

                        // Raw MIME from Notes is preferred when present. Only without it is the
                        // MIME assembled field by field through GetEmailProperties.
                        if (!string.IsNullOrEmpty(NotesEmailResponse.Raw))
                        {
                            mime.SetFromMimeText(NotesEmailResponse.Raw);
                        }
                        else
                        {
                            GetEmailProperties(NotesEmailResponse, mime);
                        }

                        // A non-empty ItemName replaces whatever subject the MIME carried.
                        if (!string.IsNullOrEmpty(SourceEmailItem.ItemName))
                            mime.Subject = SourceEmailItem.ItemName;

                        // Subjects are cut to their first 255 characters; a null subject skips the
                        // check, because the null-conditional comparison is false.
                        if (mime.Subject?.Length > 255)
                            mime.Subject = mime?.Subject?.Substring(0, 255);

                        GetEmailRecipients(mime, NotesEmailResponse);

                        EmailAttachment(mime, NotesEmailResponse.AttachmentList);

                        destinationEmail.IsRead = !NotesEmailResponse.Unread;

                        /* Email coposition/creation/delivered date */
                        GetEmailDate(destinationEmail, NotesEmailResponse);

                        // The MIME is serialized here because the finally block disposes mime. Any
                        // edits to mime must stay above this line.
                        destinationEmail.MimeContent = new MimeContent() { Content = mime.GetMimeBinary() };

                        destinationEmail.Sensitivity = Sensitivity.Normal;
                        // The mapping is case-sensitive: "high" or "1" gives High, while "High"
                        // falls to the default and gives Normal. An empty value leaves Importance
                        // unset and skips the extended property.
                        if (!string.IsNullOrEmpty(NotesEmailResponse.Importance))
                        {
                            switch (NotesEmailResponse.Importance)
                            {
                                case "high":
                                case "1":
                                    destinationEmail.Importance = Importance.High;
                                    break;

                                case "normal":
                                case "2":
                                    destinationEmail.Importance = Importance.Normal;
                                    break;

                                case "low":
                                case "3":
                                    destinationEmail.Importance = Importance.Low;
                                    break;

                                default:
                                    destinationEmail.Importance = Importance.Normal;
                                    break;
                            }

                            // The chosen Importance is also stored as an integer extended
                            // property, using the enum's integer value.
                            destinationEmail.SetExtendedProperty(new ExtendedPropertyDefinition(0x17, MapiPropertyType.Integer), (int)destinationEmail.Importance);
                        }

                        // Path is copied from the source, unlike folder conversion, which rebuilds
                        // paths.
                        DestinationEmailItem = new EmailItem(ConverterParam.DestinationEmailID,
                            destinationEmail)
                        {
                            Path = SourceEmailItem.Path,
                            IsRead = SourceEmailItem.IsRead,
                        };

                        
                        // The parent's DestinationID places the message; if there is no parent or
                        // no ID, the message goes to "ROOT".
                        Folder parentFolder = GetFolder(SourceEmailItem.ParentItemID, ConverterParam);

                        DestinationEmailItem.ParentItemID = parentFolder?.DestinationID == null
                                ? "ROOT"
                                : parentFolder.DestinationID;

                    }
                    catch (Exception ex)
                    {
                        throw new ConvertException("Error convert email item", new Error(ErrorCode.UNKNOWN_ERROR, ex));
                    }
                    finally
                    {
                        // The finally block disposes the Chilkat Email whether conversion
                        // succeeded or threw.
                        mime?.Dispose();
                        mime = null;
                        
                    }
                    return DestinationEmailItem;
                }

            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert email item", new Error(ErrorCode.UNKNOWN_ERROR, ex));
            }
        }

        /// <summary>
        /// Converts one Notes calendar entry into an Appointment. Errors are caught by two nested
        /// handlers, so the original exception ends up two ConvertException levels down.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CalendarItem Convert(CalendarItem SourceCalendarItem, ConverterParam ConverterParam)
        {
            try
            {
                CalendarItem DestinationCalendarItem = null;
                try
                {

                    // A null payload is rejected up front, before the cast, so the error names the
                    // cause.
                    if (SourceCalendarItem.Item == null)
                    {
                        throw new ConvertException(" CalendarItem.Item - Calendar response object is null.",
                            new Error(ErrorCode.UNKNOWN_ERROR, new Exception("Calnedar response object is null.")));
                    }
                    NotesCalendarResponse NotesCalendarResponse = (NotesCalendarResponse)SourceCalendarItem.Item;

                    Appointment DestinationEvent = new Appointment(new ExchangeService());
                    // This buffer collects Notes settings that the Appointment has no field for.
                    // They are appended to the body at the end.
                    StringBuilder propertySetInBody = new StringBuilder(1024);
                    DestinationCalendarItem = new CalendarItem(ConverterParam.DestinationEmailID, DestinationEvent);
                    
                    // The parent ID is resolved as for mail: the known DestinationID, else "ROOT".
                    Folder parentFolder = GetFolder(SourceCalendarItem.ParentItemID, ConverterParam);
                    DestinationCalendarItem.ParentItemID = parentFolder?.DestinationID == null
                        ? "ROOT"
                        : parentFolder.DestinationID;

                    // Overwriting destination item path.
                    DestinationCalendarItem.Path = SourceCalendarItem.Path;
                    BasicProperties(DestinationEvent, SourceCalendarItem, NotesCalendarResponse);
                    // Each Notes attachment is added as a file attachment from its in-memory bytes
                    // under its original name.
                    foreach (var att in NotesCalendarResponse.AttachmentList)
                    {
                        DestinationEvent.Attachments.AddFileAttachment(att.Name, att.FileData);
                    }

                    RecurranceAndDatetime(DestinationEvent, NotesCalendarResponse);

                    // MissingProperties fills propertySetInBody and may set MeetingWorkspaceUrl on
                    // the event.
                    MissingProperties(ref DestinationEvent, NotesCalendarResponse, ref propertySetInBody);

                    // When anything was collected, the text is appended below a dashed divider and
                    // a heading in the body.
                    if (propertySetInBody?.Length > 0)
                    {
                        string newLine = Environment.NewLine;
                        DestinationEvent.Body.Text += newLine + "--------------------------------" + newLine + " Missing Properties : " + newLine + newLine + propertySetInBody?.ToString();
                    }
                }
                catch (Exception ex)
                {
                    throw new ConvertException("Error convert calendar item", new Error(ErrorCode.UNKNOWN_ERROR, ex));
                }
                return DestinationCalendarItem;
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert calendar item", new Error(ErrorCode.UNKNOWN_ERROR, ex));
            }
        }

        /// <summary>
        /// Converts a Notes contact into an Exchange Contact by copying names, company details,
        /// phone numbers, one email address and three postal addresses. The result is placed under
        /// the parent folder's destination, and its Path is taken from that destination folder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ContactItem Convert(ContactItem SourceContactItem, ConverterParam ConverterParam)
        {
            try
            {

                Contact DestinationContact = new Contact(new ExchangeService());

                // The payload is checked for null before it is cast, so a missing payload gives a
                // specific message instead of a NullReferenceException.
                if (SourceContactItem.Item == null)
                {
                    throw new ConvertException(" SourceContactItem.Item - Contact response object is null.",
                        new Error(ErrorCode.UNKNOWN_ERROR, new Exception("Contact response object is null.")));
                }
                NotesContactResponse contact = (NotesContactResponse)SourceContactItem.Item;

                DestinationContact.GivenName = contact.FirstName;
                DestinationContact.Surname = contact.LastName;
                DestinationContact.MiddleName = contact.MiddleInitial;
                DestinationContact.Surname = contact.LastName;
                DestinationContact.NickName = contact.AltFullName;
                DestinationContact.SpouseName = contact.Spouse;
                DestinationContact.CompanyName = contact.CompanyName;
                DestinationContact.BusinessHomePage = contact.Website;
                // OfficeLocation is filled from the office city field.
                DestinationContact.OfficeLocation = contact.OfficeCity;
                DestinationContact.Manager = contact.Manager;
                DestinationContact.Department = contact.Department;
                DestinationContact.JobTitle = contact.JobTitle;
                DestinationContact.PhoneNumbers[PhoneNumberKey.BusinessPhone] = contact.OfficePhoneNumber;
                DestinationContact.PhoneNumbers[PhoneNumberKey.BusinessPhone2] = contact.OfficePhoneNumber2;

                DestinationContact.PhoneNumbers[PhoneNumberKey.HomePhone] = contact.HomeFaxPhoneNumber;
                DestinationContact.PhoneNumbers[PhoneNumberKey.HomePhone2] = contact.HomePhoneNumber2;
                DestinationContact.PhoneNumbers[PhoneNumberKey.BusinessFax] = contact.OfficeFAXPhoneNumber;
                DestinationContact.PhoneNumbers[PhoneNumberKey.MobilePhone] = contact.CellPhoneNumber;

                // The pager number prefers dspPager and falls back to PhoneNumber_6 when dspPager
                // is null or empty.
                if (!string.IsNullOrEmpty(contact.dspPager))
                {
                    DestinationContact.PhoneNumbers[PhoneNumberKey.Pager] = contact.dspPager;
                }
                else
                {
                    DestinationContact.PhoneNumbers[PhoneNumberKey.Pager] = contact.PhoneNumber_6;
                }

                // Only the primary mail address is mapped, to EmailAddress1.
                DestinationContact.EmailAddresses[EmailAddressKey.EmailAddress1] = contact.MailAddress;

                // All three address entries are created and assigned even when every source field
                // is empty.
                PhysicalAddressEntry officeAddress = new PhysicalAddressEntry();
                officeAddress.Street = contact.OfficeStreetAddress;
                officeAddress.City = contact.OfficeCity;
                officeAddress.State = contact.OfficeState;
                officeAddress.PostalCode = contact.OfficeZip;
                officeAddress.CountryOrRegion = contact.OfficeCountry;
                DestinationContact.PhysicalAddresses[PhysicalAddressKey.Business] = officeAddress;

                PhysicalAddressEntry homeAddress = new PhysicalAddressEntry();
                homeAddress.Street = contact.StreetAddress;
                homeAddress.City = contact.City;
                homeAddress.State = contact.State;
                homeAddress.PostalCode = contact.Zip;
                homeAddress.CountryOrRegion = contact.Country;
                DestinationContact.PhysicalAddresses[PhysicalAddressKey.Home] = homeAddress;

                PhysicalAddressEntry otherAddress = new PhysicalAddressEntry();
                otherAddress.Street = contact.OtherStreetAddress;
                otherAddress.City = contact.OtherCity;
                otherAddress.State = contact.OtherState;
                otherAddress.PostalCode = contact.OtherZip;
                otherAddress.CountryOrRegion = contact.OtherCountry;
                DestinationContact.PhysicalAddresses[PhysicalAddressKey.Other] = otherAddress;

                // The initializer copies identity and size metadata from the source. ParentItemID
                // is set here and then overwritten below with the resolved destination.
                ContactItem oContact = new ContactItem(ConverterParam.DestinationEmailID, DestinationContact)
                {
                    ParentItemID = SourceContactItem.ParentItemID,
                    SizeEstimate = SourceContactItem.SizeEstimate,
                    ItemID = SourceContactItem.ItemID,
                    ItemName = SourceContactItem.ItemName,
                    ItemDateTime = SourceContactItem.ItemDateTime
                };

                //getting parent folder item from manager.
                Folder parentFolderInManager = GetFolder(SourceContactItem.ParentItemID, ConverterParam);
                // The parent is resolved as for the other item types: the known DestinationID,
                // else "ROOT".
                oContact.ParentItemID = parentFolderInManager?.DestinationID == null
                    ? "ROOT"
                    : parentFolderInManager.DestinationID;

                // Overwriting destination item path.

                oContact.Path = SourceContactItem.Path;

                // Without a parent record, the "ROOT" folder record is fetched so a destination
                // path can still be read.
                if (parentFolderInManager == null)
                {
                    parentFolderInManager = GetFolder("ROOT", ConverterParam);
                }

                // Unlike mail and calendar items, contacts take the parent folder's
                // DestinationPath and replace the source path set just above. This requires
                // GetFolder("ROOT") to return a folder when the parent is unknown; otherwise
                // reading DestinationPath throws and is wrapped below.
                oContact.Path = parentFolderInManager.DestinationPath;

                return oContact;

            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert Contact item",
                    new Error(ErrorCode.UNKNOWN_ERROR, ex));
            }
        }

        /// <summary>
        /// Writes readable lines for Notes calendar settings into propertySetInBody, in a fixed
        /// order. It covers appointment type, response, organizer, availability, room and
        /// resources, receipt, online meeting, security options and delivery options. Appointment
        /// type, response, organizer, the security block and the delivery report and priority lines
        /// are appended every time, even when the value is empty. The other lines appear only when
        /// their source field has a value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MissingProperties(ref Microsoft.Exchange.WebServices.Data.Appointment DestinationEvent, NotesCalendarResponse calendarDocument, ref StringBuilder propertySetInBody)
        {
            #region Appointment type

            // The display text in dispAppointmentType wins. Only when it is empty is the numeric
            // code mapped; codes outside "0" to "4" leave the value null, and the line ends blank.
            string appointmentType = calendarDocument.dispAppointmentType;
            if (string.IsNullOrEmpty(appointmentType))
                switch (calendarDocument.AppointmentType)
                {
                    case "0":
                        appointmentType = "Personal Appointment";
                        break;

                    case "1":
                        appointmentType = "Anniversary";
                        break;

                    case "2":
                        appointmentType = "Event";
                        break;

                    case "3":
                        appointmentType = "Meeting Invitation";
                        break;

                    case "4":
                        appointmentType = "Reminder";
                        break;
                }
            propertySetInBody.AppendLine("Appointment Type is : " + appointmentType);

            #endregion Appointment type

            #region Appointment Response

            string meetingResponse = calendarDocument.NOTICETYPE;
            string response = null;
            // The notice type is matched case-insensitively by its single letter, so "A" and "a"
            // both give "Accepted". A null or unknown code leaves response null, and the line
            // still appears with nothing after the colon.
            switch (meetingResponse?.ToLower())
            {
                case "c": // cancel
                    response = "Cancelled";
                    break;

                case "i": // Invitation
                    response = "Invitation";
                    break;

                case "u": // Update
                    response = "Rescheduled";
                    break;

                case "n":
                    response = "Confirmed";
                    break;

                case "a":
                    response = "Accepted";
                    break;

                case "r":
                    response = "Declined";
                    break;

                case "d":
                    response = "Delegated";
                    break;

                case "l":
                    response = "Delegate Invited";
                    break;

                case "t":
                    response = "Countered";
                    break;

                case "p":
                    response = "Tentatively Accepted";
                    break;
            }

            propertySetInBody.AppendLine("\n Appointment response is : " + response);

            #endregion Appointment Response

            #region Organizer

            // The Chair value is first mapped with GetMappingResourceSMTP, and that result is then
            // passed to GetMappingResourceEmail.
            string OrganizerPmdl = GetMappingResourceEmail(GetMappingResourceSMTP(calendarDocument.Chair));
            propertySetInBody.AppendLine("\n Organizer : " + OrganizerPmdl);

            #endregion Organizer

            #region Mark Available

            if (calendarDocument.BookFreeTime != null)
            {
                string markAvailable = calendarDocument.BookFreeTime;
                // A value of "1" gives "Yes"; any other non-null value gives " No ", padded with
                // spaces. The same rule is used for the receipt, sign, encrypt and prevent flags
                // below.
                markAvailable = (markAvailable == "1") ? "Yes" : " No ";
                propertySetInBody.AppendLine("\n Mark Available (BookFreeTime) : " + markAvailable);
            }

            #endregion Mark Available

            #region Reserve Room

            if (!string.IsNullOrEmpty(calendarDocument.RoomToReserve))
            {
                propertySetInBody.AppendLine("\n Room To Reserve : " + calendarDocument.RoomToReserve);
            }

            #endregion Reserve Room

            #region Reserve Resource

            if (!string.IsNullOrEmpty(calendarDocument.Resources))
            {
                propertySetInBody.AppendLine("\n Resources : " + calendarDocument.Resources);
            }

            #endregion Reserve Resource

            #region Delivery Report

            if (!string.IsNullOrEmpty(calendarDocument.ReturnReceipt))
            {
                string DeliveryReport = (calendarDocument.ReturnReceipt == "1") ? "Yes" : " No ";
                propertySetInBody.AppendLine(" \n Return Receipt : " + DeliveryReport);
            }

            #endregion Delivery Report

            #region OnlineMeeting

            if (!string.IsNullOrEmpty(calendarDocument.OnlineMeeting))
            {
                // Only "1" counts as an online meeting. Any other value produces an empty string,
                // and the whole block is skipped.
                string appointmentMeetingType = calendarDocument.OnlineMeeting == "1" ? "There is an online meeting scheduled." : "";
                if (!string.IsNullOrEmpty(appointmentMeetingType))
                {
                    propertySetInBody.AppendLine("\n_____________________________");
                    propertySetInBody.AppendLine("\n Online Meeting : " + appointmentMeetingType);
                    propertySetInBody.AppendLine("\n Meeting room name : " + calendarDocument.STRoomName);
                    propertySetInBody.AppendLine("\n Meeting Password : " + calendarDocument.MeetingPassword);
                    propertySetInBody.AppendLine("\n Call-in information : " + calendarDocument.dspSTConfPhone);
                    propertySetInBody.AppendLine("\n Conference URL : " + calendarDocument.STUnyteConferenceURL);
                    // The conference URL is also copied to MeetingWorkspaceUrl, so it appears as a
                    // real property and not only in the body text.
                    DestinationEvent.MeetingWorkspaceUrl = calendarDocument.STUnyteConferenceURL;
                }
            }

            #endregion OnlineMeeting

            #region Security Options

            // The security header and both dividers are written even when neither Sign nor Encrypt
            // has a value.
            propertySetInBody.AppendLine("\n_____________________________");
            propertySetInBody.AppendLine("Security Options : \n");

            if (!string.IsNullOrEmpty(calendarDocument.Sign))
            {
                string sign = (calendarDocument.Sign == "1") ? "Yes" : " No ";
                propertySetInBody.AppendLine("\n Sign : " + sign);
            }

            if (!string.IsNullOrEmpty(calendarDocument.Encrypt))
            {
                // Encrypt is trimmed before it is compared, so " 1 " counts as "Yes"; Sign is
                // compared untrimmed.
                string encrypt = calendarDocument.Encrypt.Trim();

                encrypt = (encrypt == "1") ? "Yes" : " No ";
                propertySetInBody.AppendLine("\n Encrypt : " + encrypt);
            }

            propertySetInBody.AppendLine("_____________________________");

            #endregion Security Options

            #region Delivery Options

            propertySetInBody.AppendLine("Delivery Options : \n");

            string deliveryReport = calendarDocument.DeliveryReport;

            // The code is matched in upper case. Anything other than C, O or T, including null, is
            // reported as "None".
            switch ((deliveryReport?.ToUpper()))
            {
                case "C": // Confirm Delivery
                    deliveryReport = "Confirmed delivery";
                    break;

                case "O": // Only Failure
                    deliveryReport = "Only on Failure";
                    break;

                case "T": // Trace entire path
                    deliveryReport = "Trace entire path";
                    break;

                default:
                    deliveryReport = "None";
                    break;
            }

            propertySetInBody.AppendLine(" Delivery Report : " + deliveryReport);

            string DeliveryPriority = calendarDocument.DeliveryPriority;

            // Unlike the delivery report, an unknown priority code has no default and is written
            // out unchanged. A null priority leaves the line empty after the colon.
            switch (DeliveryPriority?.ToUpper())
            {
                case "L":
                    DeliveryPriority = "Low";
                    break;

                case "N":
                    DeliveryPriority = "Normal";
                    break;

                case "H":
                    DeliveryPriority = "High";
                    break;
            }

            propertySetInBody.AppendLine(" Delivery Priority: " + DeliveryPriority);
            if (!string.IsNullOrEmpty(calendarDocument.PreventCounter))
            {
                string cnt = (calendarDocument.PreventCounter == "1") ? "Yes" : " No ";
                propertySetInBody.AppendLine(" Prevent Counter-proposals : " + cnt);
            }

            if (!string.IsNullOrEmpty(calendarDocument.PreventDelegate))
            {
                string cnt = (calendarDocument.PreventDelegate == "1") ? "Yes" : " No ";
                propertySetInBody.AppendLine(" Prevent Delegate : " + cnt);
            }

            propertySetInBody.AppendLine("_____________________________");

            #endregion Delivery Options
        }

        /// <summary>
        /// Maps a month number from 1 to 12 to the Month enum. Any other number returns
        /// default(Month), the enum's default value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Month GetMonth(int ReccurringMonth)
        {
            Month month = default(Month);
            switch (ReccurringMonth)
            {
                case 1:
                    month = Month.January;
                    break;

                case 2:
                    month = Month.February;
                    break;

                case 3:
                    month = Month.March;
                    break;

                case 4:
                    month = Month.April;
                    break;

                case 5:
                    month = Month.May;
                    break;

                case 6:
                    month = Month.June;
                    break;

                case 7:
                    month = Month.July;
                    break;

                case 8:
                    month = Month.August;
                    break;

                case 9:
                    month = Month.September;
                    break;

                case 10:
                    month = Month.October;
                    break;

                case 11:
                    month = Month.November;
                    break;

                case 12:
                    month = Month.December;
                    break;
            }
            return month;
        }

        /// <summary>
        /// Turns Notes repeat-adjust codes into an array of DayOfTheWeek. Each entry is either a
        /// day digit or "week.day", such as "2.3", where only the part after the dot is used.
        /// Digits 1 to 6 map to Monday to Saturday, and 0 maps to Sunday. Slots are filled from the
        /// end backwards: ["1","3"] writes Monday into index 1, then Wednesday into index 0, which
        /// gives [Wednesday, Monday]. A code that matches no day leaves its slot at the enum
        /// default. A null input returns null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private DayOfTheWeek[] GetWeekDays(string[] RepeatAdjustCollection)
        {
            DayOfTheWeek[] weekDays = null;

            if (RepeatAdjustCollection != null)
            {
                int length = RepeatAdjustCollection.Count();
                weekDays = new DayOfTheWeek[length];

                foreach (string weekDay in RepeatAdjustCollection)
                {
                    string day = weekDay;
                    if (weekDay.Contains("."))
                    {
                        // Only the second segment of the split is kept. "2.3" gives "3", which is
                        // Wednesday.
                        day = weekDay.Split('.')[1];
                    }

                    switch (day)
                    {
                        case "1":
                            weekDays[length - 1] = DayOfTheWeek.Monday;
                            break;

                        case "2":
                            weekDays[length - 1] = DayOfTheWeek.Tuesday;
                            break;

                        case "3":
                            weekDays[length - 1] = DayOfTheWeek.Wednesday;
                            break;

                        case "4":
                            weekDays[length - 1] = DayOfTheWeek.Thursday;
                            break;

                        case "5":
                            weekDays[length - 1] = DayOfTheWeek.Friday;
                            break;

                        case "6":
                            weekDays[length - 1] = DayOfTheWeek.Saturday;
                            break;

                        case "0":
                            weekDays[length - 1] = DayOfTheWeek.Sunday;
                            break;
                    }
                    // The index is decremented for every entry, matched or not, so each input
                    // entry keeps its own slot.
                    --length;
                }
            }
            return weekDays;
        }

        /// <summary>
        /// Reads the week number from "week.day" entries for relative monthly and yearly patterns.
        /// Entries without a dot are ignored, and the result starts as First. Each matching entry
        /// overwrites the previous one, so the last valid entry wins; week "5" maps to Last. For
        /// example, ["2.3"] gives Second.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private DayOfTheWeekIndex GetWeekIndex(string[] RepeatAdjustCollection)
        {
            DayOfTheWeekIndex weekIndex = DayOfTheWeekIndex.First;
            if (RepeatAdjustCollection != null)
            {
                foreach (string RepeatAdjust in RepeatAdjustCollection)
                {
                    if (RepeatAdjust.Contains("."))
                    {
                        string weeknumber = RepeatAdjust.Split('.')[0];

                        switch (weeknumber)
                        {
                            case "1":
                                weekIndex = DayOfTheWeekIndex.First;
                                break;

                            case "2":
                                weekIndex = DayOfTheWeekIndex.Second;
                                break;

                            case "3":
                                weekIndex = DayOfTheWeekIndex.Third;
                                break;

                            case "4":
                                weekIndex = DayOfTheWeekIndex.Fourth;
                                break;

                            case "5":
                                weekIndex = DayOfTheWeekIndex.Last;
                                break;
                        }
                    }
                }
            }
            return weekIndex;
        }

        /// <summary>
        /// Sets the start, end and time zones of the appointment and, for repeating entries, builds
        /// the Exchange recurrence pattern and its end rule. It reads IsAllDayEvent, so
        /// BasicProperties must have run first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RecurranceAndDatetime(Appointment destinationEvent, NotesCalendarResponse NotesCalendarResponse)
        {
            string RepeatUnit = string.Empty;

            //Setting appointment date and time
            DateTime startDateTime = NotesCalendarResponse.STARTDATETIME;
            DateTime endDateTime = NotesCalendarResponse.EndDateTime;

            // All-day events are cut back to midnight. If start and end then fall on the same day,
            // the end moves one day later, so an event from 09:00 to 17:00 on a single day spans
            // from that midnight to the next.
            if (destinationEvent.IsAllDayEvent)
            {
                startDateTime = startDateTime.Date;
                endDateTime = endDateTime.Date;
                if (startDateTime == endDateTime)
                {
                    endDateTime = endDateTime.AddDays(1);
                }
            }

            destinationEvent.Start = startDateTime;
            // ProcessTimeZone turns the Notes zone text into a system time zone ID.
            // FindSystemTimeZoneById throws for an ID unknown to the machine, and the calendar
            // Convert wraps that exception.
            destinationEvent.StartTimeZone =
                TimeZoneInfo.FindSystemTimeZoneById(ProcessTimeZone(NotesCalendarResponse.StartTimeZone));
            destinationEvent.End = endDateTime;
            destinationEvent.EndTimeZone =
                TimeZoneInfo.FindSystemTimeZoneById(ProcessTimeZone(NotesCalendarResponse.EndTimeZone));

            // Only Repeats == "1" goes on to build a recurrence; every other value keeps just the
            // single start and end.
            if (NotesCalendarResponse.Repeats != "1")
            {
                return;
            }

            // RepeatForUnit supplies the unit only when RepeatUnit is empty or "C". Any other
            // RepeatUnit is used as the unit itself.
            if (string.IsNullOrEmpty(NotesCalendarResponse.RepeatUnit))
            {
                RepeatUnit = NotesCalendarResponse.RepeatForUnit;
            }
            else if (NotesCalendarResponse.RepeatUnit == "C")
            {
                RepeatUnit = NotesCalendarResponse.RepeatForUnit;
            }
            else
            {
                RepeatUnit = NotesCalendarResponse.RepeatUnit;
            }

            // An empty interval means every single unit, so the interval is 1. Otherwise the text
            // is parsed with Convert.ToInt32, which throws on non-numeric text.
            int Interval = (NotesCalendarResponse.RepeatInterval == "") ? 1 : System.Convert.ToInt32(NotesCalendarResponse.RepeatInterval);

            // The recurrence starts at RepeatInstanceDates when that is set. When it still equals
            // DateTime.MinValue, CalendarDateTime is used instead.
            DateTime StartTime = (NotesCalendarResponse.RepeatInstanceDates == DateTime.MinValue)
                ? NotesCalendarResponse.CalendarDateTime
                : NotesCalendarResponse.RepeatInstanceDates;

            switch (RepeatUnit)
            {
                case "D":
                    {
                        //creating daily appointment
                        destinationEvent.Recurrence = new Recurrence.DailyPattern(StartTime, Interval);
                        break;
                    }

                case "W":
                    {
                        //creating weekly appointment
                        destinationEvent.Recurrence = new Recurrence.WeeklyPattern(StartTime, Interval, GetWeekDays(NotesCalendarResponse.RepeatAdjust));
                        ((Recurrence.WeeklyPattern)destinationEvent.Recurrence).FirstDayOfWeek = DayOfWeek.Sunday;
                        break;
                    }

                // Yearly patterns take the month and day from destinationEvent.Start, which was
                // set above, and not from StartTime. Y and YD behave the same.
                case "Y":
                case "YD":
                    //creating yearly appointment
                    destinationEvent.Recurrence = new Recurrence.YearlyPattern(StartTime,
                        GetMonth(destinationEvent.Start.Month),
                        destinationEvent.Start.Day);
                    break;

                // The relative yearly pattern uses the first weekday produced by GetWeekDays and
                // the week index from GetWeekIndex, in the month of the appointment start.
                case "YP":
                    {
                        //creating yearly appointment with the recurring month and date as per the calendar date.
                        destinationEvent.Recurrence = new Recurrence.RelativeYearlyPattern(StartTime, GetMonth(destinationEvent.Start.Month), GetWeekDays(NotesCalendarResponse.RepeatAdjust)[0],
                            GetWeekIndex(NotesCalendarResponse.RepeatAdjust));
                        break;
                    }

                case "MD":
                    {
                        //creating monthly appointment
                        destinationEvent.Recurrence = new Recurrence.MonthlyPattern(StartTime, Interval, int.Parse(NotesCalendarResponse.RepeatAdjust[0].ToString()));
                        break;
                    }

                // The relative monthly pattern combines the interval with the first weekday and
                // the week index. For example, ["3.1"] with interval 1 means the third Monday of
                // every month.
                case "MP":
                    {
                        //creating monthly appointment with the reccuring day and week idex as per Calendar date.
                        destinationEvent.Recurrence = new Recurrence.RelativeMonthlyPattern(StartTime, Interval, GetWeekDays(NotesCalendarResponse.RepeatAdjust)[0],
                            GetWeekIndex(NotesCalendarResponse.RepeatAdjust));
                        break;
                    }

                default:
                    {
                        destinationEvent.Recurrence = null;
                        break;
                    }
            }

            // The end rule depends on RepeatHow: "F" adds no end here, "U" sets an end date, and
            // any other value makes the series never end.
            if (NotesCalendarResponse.RepeatHow == "F")
            {
            }
            else if (NotesCalendarResponse.RepeatHow == "U")
            {
                // An end date is taken only when there is more than one repeat date; the last
                // entry is converted to text and parsed as the end date.
                if (NotesCalendarResponse.RepeatDates != null
                    && NotesCalendarResponse.RepeatDates.Last() != null
                    && NotesCalendarResponse.RepeatDates.Length > 1)
                {
                    DateTime.TryParse(NotesCalendarResponse.RepeatDates.Last().ToString(), out DateTime repeatEndDate);
                    destinationEvent.Recurrence.EndDate = repeatEndDate;
                }
            }
            else
            {
                destinationEvent.Recurrence.NeverEnds();
            }

            // This step runs after the end rule for every repeating item. With a list of repeat
            // dates, its length is the occurrence count. Otherwise RepeatFor is parsed, and an
            // empty RepeatFor gives 0.
            if (NotesCalendarResponse.RepeatDates != null && NotesCalendarResponse.RepeatDates.Count() > 0)
            {
                destinationEvent.Recurrence.NumberOfOccurrences = NotesCalendarResponse.RepeatDates.Count();
            }
            else
            {
                destinationEvent.Recurrence.NumberOfOccurrences = NotesCalendarResponse.RepeatFor == "" ? 0 : System.Convert.ToInt32(NotesCalendarResponse.RepeatFor);
            }
        }

        /// <summary>
        /// Pulls the zone name out of a Notes time zone string and turns it into a system ID. The
        /// text is split on "ZN=" with empty pieces removed, and the second piece is kept. If that
        /// piece neither contains "Standard Time" nor appears in NonStandrardTimeZone, " Standard
        /// Time" is appended. Empty input, or any exception along the way, gives "UTC".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private String ProcessTimeZone(string timeZone)
        {
            string[] timeZoneSplitword = { "ZN=" };
            try
            {
                if (string.IsNullOrEmpty(timeZone))
                {
                    timeZone = "UTC";
                }
                else
                {
                    // With "x ZN=Tokyo" the pieces are ["x ", "Tokyo"], so "Tokyo" is kept and
                    // becomes "Tokyo Standard Time". With "ZN=Tokyo" alone, the empty first piece
                    // is removed and only ["Tokyo"] is left, so index 1 throws and the catch
                    // returns "UTC". Any text after the name stays in the result.
                    timeZone = timeZone.Split(timeZoneSplitword, StringSplitOptions.RemoveEmptyEntries)[1];
                    if (!timeZone.Contains("Standard Time") && !NonStandrardTimeZone.Contains(timeZone))
                    {
                        timeZone = timeZone + " Standard Time";
                    }
                }
            }
            catch (Exception)
            {
                timeZone = "UTC";
            }
            return timeZone;
        }

        /// <summary>
        /// Copies the basic appointment fields: subject, body, location, free/busy, sensitivity,
        /// importance, the all-day flag, categories and the reminder. The subject comes from the
        /// item's ItemName, not from the Notes payload. Any failure is wrapped here, and the
        /// calendar Convert then wraps it twice more.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BasicProperties(Appointment DestinationEvent, CalendarItem CalendarItem, NotesCalendarResponse NotesCalendarResponse)
        {
            string PublicAccess = string.Empty;
            try
            {
                DestinationEvent.Subject = CalendarItem.ItemName;

                DestinationEvent.Body = new MessageBody { Text = NotesCalendarResponse.Body };

                DestinationEvent.Location = NotesCalendarResponse.Location;

                // Only BusyPriority "1" shows the time as Busy; every other value, including null,
                // shows it as Free.
                DestinationEvent.LegacyFreeBusyStatus = NotesCalendarResponse.BusyPriority == "1"
                    ? LegacyFreeBusyStatus.Busy
                    : LegacyFreeBusyStatus.Free;

                #region Sensitivity

                // Sensitivity is set only when PublicAccess has a value. "1" gives Personal, "2"
                // gives Private, "3" gives Confidential, and any other value gives Normal.
                if (!string.IsNullOrEmpty(NotesCalendarResponse.PublicAccess))
                {
                    PublicAccess = NotesCalendarResponse.PublicAccess;
                    switch (PublicAccess)
                    {
                        case "1":
                            DestinationEvent.Sensitivity = Sensitivity.Personal;
                            break;

                        case "2":
                            DestinationEvent.Sensitivity = Sensitivity.Private;
                            break;

                        case "3":
                            DestinationEvent.Sensitivity = Sensitivity.Confidential;
                            break;

                        default:
                            DestinationEvent.Sensitivity = Sensitivity.Normal;
                            break;
                    }
                }

                // This check runs after the PublicAccess mapping, so OrgConfidential "1" always
                // ends as Private, even when PublicAccess said Confidential.
                if (NotesCalendarResponse.OrgConfidential == "1")
                {
                    DestinationEvent.Sensitivity = Sensitivity.Private;
                }

                #endregion Sensitivity

                #region Importance

                if (!string.IsNullOrEmpty(NotesCalendarResponse.Importance))
                {
                    // The calendar codes differ from the mail mapping in Convert: here "1" is High
                    // and "0" is Low, and everything else, including "3", is Normal.
                    switch (NotesCalendarResponse.Importance)
                    {
                        case "1":
                            DestinationEvent.Importance = Importance.High;
                            break;

                        case "0":
                            DestinationEvent.Importance = Importance.Low;
                            break;

                        default:
                            DestinationEvent.Importance = Importance.Normal;
                            break;
                    }
                }

                #endregion Importance

                #region All-Day Event

                // AppointmentType "2" marks an all-day event. RecurranceAndDatetime relies on this
                // flag when it cuts the dates to midnight.
                DestinationEvent.IsAllDayEvent = (NotesCalendarResponse.AppointmentType == "2");

                #endregion All-Day Event

                #region Category

                StringList categories = new StringList();
                // Empty or null category strings are skipped, so blank Notes entries do not become
                // empty categories.
                foreach (string category in NotesCalendarResponse.Categories)
                {
                    if (!string.IsNullOrEmpty(category))
                    {
                        categories.Add(category);
                    }
                }
                DestinationEvent.Categories = categories;

                #endregion Category

                Alarm(DestinationEvent, NotesCalendarResponse);
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error while converting basic properties. ",
                    new Error(ErrorCode.UNKNOWN_ERROR, ex));
            }
        }

        /// <summary>
        /// Sets the reminder flag and lead time. IsReminderSet changes only when Alarms has a
        /// value, and only "1" turns it on. The offset is parsed as an integer and stored as its
        /// absolute value, so "-15" gives 15 minutes. An empty offset leaves the time at 0, and
        /// non-numeric text throws a FormatException that BasicProperties wraps.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Alarm(Appointment destinationEvent, NotesCalendarResponse NotesCalendarResponse)
        {
            //set the alarm or reminder flag and time
            int ReminderTime = 0;
            if (!string.IsNullOrEmpty(NotesCalendarResponse.Alarms))
            {
                destinationEvent.IsReminderSet = NotesCalendarResponse.Alarms == "1";
            }
            if (!string.IsNullOrEmpty(NotesCalendarResponse.AlarmOffset))
            {
                ReminderTime = System.Convert.ToInt32(NotesCalendarResponse.AlarmOffset.Trim());
            }

            destinationEvent.ReminderMinutesBeforeStart = Math.Abs(ReminderTime);
        }
        #endregion
    }
}
