/*
 * Converts source items held as Microsoft Graph objects into destination items for an Exchange
 * mailbox. Folders become Graph folder objects, while contacts and events become Exchange Web
 * Services Contact and Appointment objects built on a new ExchangeService. The folder, contact and
 * calendar overrides read the source item plus a ConverterParam, which supplies the destination
 * mailbox ID, the list of already mapped folders and the module settings. Each wraps its result in
 * a new item whose parent is looked up among those folders, and email items go to the base class
 * unchanged. Calendar conversion hands recurrence to SetRecurrance, which uses the small
 * enum-mapping helpers at the end. Failures inside the three try blocks are rethrown as
 * ConvertException with ErrorCode.Unknown.
 */
using Microsoft.Graph;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Resource;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using File = Google.Apis.Drive.v3.Data.File;
using Folder = PrinoVex.Web.DataProvider.Model.Resource.Folder;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// Overrides the base converter's Convert methods for four item kinds. Only folder, contact and
    /// calendar items get Exchange-specific handling, and their parents are resolved through
    /// GetFolder and ConverterParam.Folders.
    /// </summary>
    public class PSTToExchange : PSTToMicrosoft
    {
        /// <summary>
        /// Email items pass through: the base conversion's result is returned with nothing added.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override PrinoVex.Web.Common.EmailItem Convert(
            PrinoVex.Web.Common.EmailItem EmailItem,
            ConverterParam ConverterParam)
        {
            return base.Convert(EmailItem, ConverterParam);
        }

        /// <summary>
        /// Builds the destination folder for a Contact, Email or Calendar source folder and returns
        /// null for any other folder type. Reserved names get an underscore prefix, and contact and
        /// calendar names that already occur among the mapped folders get a counter. The parent is
        /// resolved to a destination ID, with ROOT as the fallback. The name change at the start is
        /// written back to the source item, so callers see the prefixed name afterwards.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override PrinoVex.Web.Common.FolderItem Convert(
            PrinoVex.Web.Common.FolderItem SourceFolderItem,
            ConverterParam ConverterParam)
        {
            // Holds how many mapped folders of the same workload already share this source name;
            // it stays 0 for email folders.
            int num = 0;
            PrinoVex.Web.Common.FolderItem folderItem = (PrinoVex.Web.Common.FolderItem)null;
            Folder folder = (Folder)null;
            try
            {
                // The match is exact and case-sensitive, so "Calendar" becomes "_Calendar" but
                // "calendar" is left alone. ItemName on the source item itself is overwritten.
                if (new List<string>() { "Calendar", "Notes", "Contact" }.Contains(SourceFolderItem.ItemName))
                {
                    SourceFolderItem.ItemName = $"_{SourceFolderItem.ItemName}";
                }

                // folderName is the name that ends up on the destination item. The counts below
                // read it before any counter is added, because their lambdas run at once inside
                // Count.
                var folderName = SourceFolderItem.ItemName;

                if (SourceFolderItem.FolderType == PrinoVex.Web.Common.FolderType.Contact)
                {
                    ContactFolder contactFolder = new ContactFolder() { DisplayName = folderName };
                    folderItem = new PrinoVex.Web.Common.FolderItem(ConverterParam.DestinationEmailID, (object)contactFolder);
                    // Counts mapped contact folders with the same source name. For example, if two
                    // mapped Contact folders already have SourceName "Friends", num is 2 and the
                    // name is passed with 2 to PrepareFileFolderNameWithCounter.
                    num = ConverterParam.Folders.Where<Folder>((Func<Folder, bool>)(f => f.SourceName == folderName && f.WorkLoadType == WorkLoadType.Contact)).Count<Folder>();
                    if (num > 0)
                    {
                        folderName = Helper.PrepareFileFolderNameWithCounter(folderName, num);

                    }
                }
                else if (SourceFolderItem.FolderType == PrinoVex.Web.Common.FolderType.Email)
                {
                    // Email folders are not checked against the mapped folders, so repeated names
                    // are passed on without a counter.
                    MailFolder mailFolder = new MailFolder() { DisplayName = folderName };
                    folderItem = new PrinoVex.Web.Common.FolderItem(ConverterParam.DestinationEmailID, (object)mailFolder);
                }
                else if (SourceFolderItem.FolderType == PrinoVex.Web.Common.FolderType.Calendar)
                {
                    new Calendar();

                    // The Calendar object carries the source item's ID and name; at this point the
                    // name already includes any underscore prefix added above.
                    Calendar calendar = new Calendar();
                    calendar.Id = SourceFolderItem.ItemID;
                    calendar.Name = SourceFolderItem.ItemName;
                    Calendar folder1 = calendar;

                    folderItem = new PrinoVex.Web.Common.FolderItem(ConverterParam.DestinationEmailID, folder1);
                    folderItem.FolderType = PrinoVex.Web.Common.FolderType.Calendar;
                    // Same duplicate count as for contacts, limited to mapped folders of the
                    // Calendar workload.
                    num = ConverterParam.Folders.Where<Folder>((Func<Folder, bool>)(f => f.SourceName == folderName && f.WorkLoadType == WorkLoadType.Calendar)).Count<Folder>();
                    if (num > 0)
                    {
                        folderName = Helper.PrepareFileFolderNameWithCounter(folderName, num);
                    }
                }

                // Only the three handled types reach this block. For any other type folderItem is
                // still null, and the method returns null without resolving a parent.
                if (folderItem != null)
                {
                    // The parent is looked up by the source parent ID; when it is not found, the
                    // ROOT folder is used instead.
                    folder = this.GetFolder(SourceFolderItem.ParentItemID, ConverterParam);
                    if (folder == null)
                    {
                        folder = this.GetFolder("ROOT", ConverterParam);
                    }
                    else
                    {
                        // Measures the parent's destination path plus a backslash and the item
                        // name against MaxPathLength from the document module settings. The parent
                        // switches to ROOT only when a limit is set, the length exceeds it and the
                        // source type is Document. With no settings, nullable has no value and the
                        // parent is kept. For example, parent path "\Inbox\Projects" (15
                        // characters) plus "\Reports" gives 23, which exceeds a limit of 20.
                        int length = (HandlerHelper.GetFolderDestinationPath(folder) + "\\" + folderItem.ItemName).Length;
                        int? nullable = ConverterParam.ModuleSettings?.Document.MaxPathLength;
                        int num2 = length;
                        if (nullable.GetValueOrDefault() < num2 && nullable.HasValue && SourceFolderItem.FolderType == PrinoVex.Web.Common.FolderType.Document)
                            folder = this.GetFolder("ROOT", ConverterParam);
                    }
                    // These assignments overwrite what the branches set: FolderType is taken from
                    // the source, and ItemName becomes the counter-suffixed folderName.
                    folderItem.FolderType = SourceFolderItem.FolderType;
                    folderItem.ItemName = folderName;
                    // If even the ROOT lookup returns null, the literal "ROOT" is used as the
                    // parent ID.
                    folderItem.ParentItemID = folder == null ? "ROOT" : folder.DestinationID;
                    // This removes the top-level archive segment and keeps the first backslash.
                    // For example, "Top of Personal Folders\Inbox\Sub" becomes "\Inbox\Sub". A
                    // path with this prefix but no backslash is dropped whole, leaving an empty
                    // path. Paths without the prefix are not copied here.
                    if (SourceFolderItem.Path.StartsWith("Top of Personal Folders"))
                    {
                        int SeparatorIndex = SourceFolderItem.Path.IndexOf("\\");
                        folderItem.Path = SourceFolderItem.Path.Remove(0, SeparatorIndex < 0 ? SourceFolderItem.Path.Length : SeparatorIndex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure above, including a null Path on the source item reaching StartsWith,
                // is rethrown as a ConvertException that keeps the first exception inside.
                throw new ConvertException("Error convert folder item", new PrinoVex.Web.Common.Error(PrinoVex.Web.Common.ErrorCode.Unknown, ex));
            }

            // Null for folder types other than Contact, Email and Calendar.
            return folderItem;
        }

        /// <summary>
        /// Copies a Graph contact onto a new Exchange Web Services Contact. This covers names, work
        /// details, up to two home and two business phones, a mobile phone, email and IM addresses,
        /// birthday, three postal addresses, categories and photo. Source values with no slot left
        /// are written as "Name =value" lines to a local StringBuilder. The result is wrapped in a
        /// ContactItem for the destination mailbox, whose parent is the mapped folder of the source
        /// parent.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override PrinoVex.Web.Common.ContactItem Convert(
            PrinoVex.Web.Common.ContactItem SourceContactItem,
            ConverterParam ConverterParam)
        {
            // The cast runs outside the try block, so an Item of another type fails with
            // InvalidCastException rather than ConvertException.
            Microsoft.Graph.Contact contact = (Microsoft.Graph.Contact)SourceContactItem.Item;
            StringBuilder stringBuilder = new StringBuilder();

            // The Exchange Web Services Contact needs an ExchangeService to be constructed. A
            // fresh one is created here, and nothing in this method binds or saves the contact.
            Microsoft.Exchange.WebServices.Data.Contact DestinationContact = new Microsoft.Exchange.WebServices.Data.Contact(new Microsoft.Exchange.WebServices.Data.ExchangeService());

            try
            {
                // These copies use null-conditional access, and null source fields pass through as
                // null.
                DestinationContact.DisplayName = contact?.DisplayName;
                DestinationContact.GivenName = contact?.GivenName;
                DestinationContact.MiddleName = contact?.MiddleName;
                DestinationContact.Surname = contact?.Surname;
                DestinationContact.FileAs = contact?.FileAs;
                DestinationContact.Generation = contact?.Generation;
                DestinationContact.Initials = contact?.Initials;
                DestinationContact.NickName = contact?.NickName;

                // The Yomi names have no property set on the Exchange contact here; each non-null
                // one is recorded as a text line instead.
                if (contact.YomiGivenName != null)
                {
                    stringBuilder.AppendLine("YomiGivenName =" + contact.YomiGivenName);
                }

                if (contact.YomiSurname != null)
                {
                    stringBuilder.AppendLine("YomiSurname =" + contact.YomiSurname);
                }

                if (contact.YomiCompanyName != null)
                {
                    stringBuilder.AppendLine("YomiCompanyName =" + contact.YomiCompanyName);
                }

                DestinationContact.SpouseName = contact?.SpouseName;

                // Children are added one at a time to the existing Children list of the new
                // contact.
                if (contact.Children != null)
                {
                    foreach (var key in contact?.Children)
                    {
                        DestinationContact.Children.Add(key);
                    }
                }

                DestinationContact.AssistantName = contact?.AssistantName;
                DestinationContact.CompanyName = contact?.CompanyName;
                DestinationContact.Manager = contact?.Manager;
                DestinationContact.Profession = contact?.Profession;
                DestinationContact.JobTitle = contact?.JobTitle;
                DestinationContact.Department = contact?.Department;
                DestinationContact.OfficeLocation = contact?.OfficeLocation;


                // Fills HomePhone, then HomePhone2, then records the rest as text. For example,
                // home numbers A, B and C give HomePhone A, HomePhone2 B and the line "HomePhone
                // =C". HomePhones is enumerated without a null check, so a null list ends in a
                // ConvertException.
                foreach (string Homenumber in contact.HomePhones)
                {
                    if (!DestinationContact.PhoneNumbers.Contains(Microsoft.Exchange.WebServices.Data.PhoneNumberKey.HomePhone))
                        DestinationContact.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.HomePhone] = Homenumber;
                    else if (!DestinationContact.PhoneNumbers.Contains(Microsoft.Exchange.WebServices.Data.PhoneNumberKey.HomePhone2))
                        DestinationContact.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.HomePhone2] = Homenumber;
                    else
                        stringBuilder.AppendLine("HomePhone =" + Homenumber);
                }

                // Uses the same slot order for business numbers: BusinessPhone, then
                // BusinessPhone2, then text lines labelled "BusinessPhones =". Business numbers
                // never reach the home slots, since each loop checks only its own keys.
                foreach (string Businessnumber in contact.BusinessPhones)
                {
                    if (!DestinationContact.PhoneNumbers.Contains(Microsoft.Exchange.WebServices.Data.PhoneNumberKey.BusinessPhone))
                        DestinationContact.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.BusinessPhone] = Businessnumber;
                    else if (!DestinationContact.PhoneNumbers.Contains(Microsoft.Exchange.WebServices.Data.PhoneNumberKey.BusinessPhone2))
                        DestinationContact.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.BusinessPhone2] = Businessnumber;
                    else
                        stringBuilder.AppendLine("BusinessPhones =" + Businessnumber);
                }

                // On a new contact the MobilePhone key is not yet present, so the source
                // MobilePhone is assigned whatever its value.
                if (!DestinationContact.PhoneNumbers.Contains(Microsoft.Exchange.WebServices.Data.PhoneNumberKey.MobilePhone))
                    DestinationContact.PhoneNumbers[Microsoft.Exchange.WebServices.Data.PhoneNumberKey.MobilePhone] = contact.MobilePhone;


                // The first address goes to EmailAddress1 and the second to EmailAddress2. Every
                // later one is written to EmailAddress3, each replacing the one before. For
                // example, addresses a, b, c and d end as 1 = a, 2 = b, 3 = d. Only the address is
                // copied, not the display name.
                foreach (EmailAddress emailAddres in contact.EmailAddresses)
                {
                    if (!DestinationContact.EmailAddresses.Contains(Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress1))
                        DestinationContact.EmailAddresses[Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress1] = new Microsoft.Exchange.WebServices.Data.EmailAddress(emailAddres.Address);
                    else if (!DestinationContact.EmailAddresses.Contains(Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress2))
                        DestinationContact.EmailAddresses[Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress2] = new Microsoft.Exchange.WebServices.Data.EmailAddress(emailAddres.Address);
                    else
                        DestinationContact.EmailAddresses[Microsoft.Exchange.WebServices.Data.EmailAddressKey.EmailAddress3] = new Microsoft.Exchange.WebServices.Data.EmailAddress(emailAddres.Address);
                }


                // Up to three IM addresses fill ImAddress1 to ImAddress3 in order; any further
                // ones are skipped without a text line.
                if (contact.ImAddresses != null)
                {
                    foreach (string Address in contact.ImAddresses)
                    {
                        if (!DestinationContact.ImAddresses.Contains(Microsoft.Exchange.WebServices.Data.ImAddressKey.ImAddress1))
                            DestinationContact.ImAddresses[Microsoft.Exchange.WebServices.Data.ImAddressKey.ImAddress1] = Address;
                        else if (!DestinationContact.ImAddresses.Contains(Microsoft.Exchange.WebServices.Data.ImAddressKey.ImAddress2))
                            DestinationContact.ImAddresses[Microsoft.Exchange.WebServices.Data.ImAddressKey.ImAddress2] = Address;
                        else if (!DestinationContact.ImAddresses.Contains(Microsoft.Exchange.WebServices.Data.ImAddressKey.ImAddress3))
                            DestinationContact.ImAddresses[Microsoft.Exchange.WebServices.Data.ImAddressKey.ImAddress3] = Address;
                    }
                }

                // The DateTime of the DateTimeOffset keeps the clock time and drops the offset.
                if (contact.Birthday.HasValue)
                {
                    DestinationContact.Birthday = contact.Birthday.Value.DateTime;
                }

                // A new contact has no physical addresses, so Business, Home and Other entries are
                // all created. When the source address is null, the entry is still added, with
                // every field null.
                if (!DestinationContact.PhysicalAddresses.Contains(Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Business))
                {
                    DestinationContact.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Business] = new Microsoft.Exchange.WebServices.Data.PhysicalAddressEntry();
                    DestinationContact.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Business].City = contact.BusinessAddress?.City;
                    DestinationContact.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Business].Street = contact.BusinessAddress?.Street;
                    DestinationContact.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Business].CountryOrRegion = contact.BusinessAddress?.CountryOrRegion;
                    DestinationContact.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Business].PostalCode = contact.BusinessAddress?.PostalCode;
                    DestinationContact.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Business].State = contact.BusinessAddress?.State;
                }


                if (!DestinationContact.PhysicalAddresses.Contains(Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Home))
                {
                    DestinationContact.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Home] = new Microsoft.Exchange.WebServices.Data.PhysicalAddressEntry();
                    DestinationContact.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Home].City = contact.HomeAddress?.City;
                    DestinationContact.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Home].Street = contact.HomeAddress?.Street;
                    DestinationContact.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Home].CountryOrRegion = contact.HomeAddress?.CountryOrRegion;
                    DestinationContact.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Home].PostalCode = contact.HomeAddress?.PostalCode;
                    DestinationContact.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Home].State = contact.HomeAddress?.State;
                }

                if (!DestinationContact.PhysicalAddresses.Contains(Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Other))
                {
                    DestinationContact.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Other] = new Microsoft.Exchange.WebServices.Data.PhysicalAddressEntry();
                    DestinationContact.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Other].City = contact.OtherAddress?.City;
                    DestinationContact.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Other].Street = contact.OtherAddress?.Street;
                    DestinationContact.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Other].CountryOrRegion = contact.OtherAddress?.CountryOrRegion;
                    DestinationContact.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Other].PostalCode = contact.OtherAddress?.PostalCode;
                    DestinationContact.PhysicalAddresses[Microsoft.Exchange.WebServices.Data.PhysicalAddressKey.Other].State = contact.OtherAddress?.State;
                }

                // The home page is assigned only when present, so a null source leaves the
                // Exchange property untouched.
                if (contact.BusinessHomePage != null)
                {
                    DestinationContact.BusinessHomePage = contact?.BusinessHomePage;
                }

                if (contact.Categories != null)
                {
                    foreach (string category in contact?.Categories)
                    {
                        DestinationContact.Categories.Add(category);
                    }
                }

                // The photo bytes are set as the contact picture and are also passed on unchanged
                // in the result item.
                if (SourceContactItem.Photobytes != null)
                {
                    DestinationContact.SetContactPicture(SourceContactItem.Photobytes);
                }

                // The parent is the first mapped folder whose SourceID equals the source parent
                // ID. Unlike folder and calendar conversion there is no ROOT fallback: with no
                // match, or a match without DestinationID, ParentItemID is null.
                var folder = ConverterParam.Folders.FirstOrDefault(f => f.SourceID == SourceContactItem.ParentItemID);



                // CreatedDateTime must have a value; .Value on null throws and is reported as a
                // ConvertException. ItemName and ItemDateTime come from the source item, not from
                // the contact.
                return new ContactItem(ConverterParam.DestinationEmailID, (object)DestinationContact)
                {
                    ParentItemID = folder?.DestinationID == null ? null : folder.DestinationID,
                    ItemDateTime = SourceContactItem.ItemDateTime,
                    ItemName = SourceContactItem.ItemName,
                    ItemCreatedDateTime = contact.CreatedDateTime.Value.DateTime,
                    Photobytes = SourceContactItem.Photobytes

                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert contact item", new PrinoVex.Web.Common.Error(PrinoVex.Web.Common.ErrorCode.Unknown, ex));
            }
        }


        /// <summary>
        /// Copies a Graph event onto a new Exchange Web Services Appointment and returns it wrapped
        /// in a CalendarItem for the destination mailbox. Subject, attachments, body, free/busy
        /// status, sensitivity, importance, all-day flag, categories, reminder, start, end, time
        /// zones, attendees, location and recurrence are mapped in that order. Item metadata is
        /// then copied from the source. IsAllDay and IsReminderOn must have values, and so must
        /// ReminderMinutesBeforeStart when the reminder is on.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override PrinoVex.Web.Common.CalendarItem Convert(
            PrinoVex.Web.Common.CalendarItem SourceCalendarItem,
            ConverterParam ConverterParam)

        {
            // The cast runs outside the try block, so an Item that is not a Graph Event is not
            // wrapped in ConvertException.
            Microsoft.Graph.Event evt = (Microsoft.Graph.Event)SourceCalendarItem.Item;

            Microsoft.Exchange.WebServices.Data.Appointment appointment = new Microsoft.Exchange.WebServices.Data.Appointment(new Microsoft.Exchange.WebServices.Data.ExchangeService());
            PrinoVex.Web.Common.CalendarItem calendarItem = new CalendarItem(ConverterParam.DestinationEmailID, appointment);

            // The returned item wraps the same appointment instance, so every change made to
            // appointment below shows in the result.
            CalendarItem DestinationCalendarItem = new CalendarItem(ConverterParam.DestinationEmailID, appointment);

            // Every failure part way through is reported as a ConvertException, with the first
            // exception kept inside.
            try
            {
                // A parent that is not found, or that has no DestinationID, becomes "ROOT".
                var folder = GetFolder(SourceCalendarItem.ParentItemID, ConverterParam);

                DestinationCalendarItem.ParentItemID = folder?.DestinationID == null ? "ROOT" : folder.DestinationID;
                DestinationCalendarItem.Path = SourceCalendarItem.Path;
                appointment.Subject = evt.Subject;


                if (SourceCalendarItem.Attachments != null && SourceCalendarItem.Attachments.Count() > 0)
                {
                    // Each attachment's Item must be a Graph FileAttachment; its name and content
                    // bytes are added as a file attachment on the appointment.
                    foreach (DocumentItem documentItem in SourceCalendarItem.Attachments)
                    {
                        FileAttachment fileAttachment = (FileAttachment)documentItem.Item;
                        appointment.Attachments.AddFileAttachment(fileAttachment.Name, fileAttachment.ContentBytes);
                    }
                }
                if (evt.Body != null)
                {
                    Microsoft.Graph.BodyType? Graphbodytype = evt.Body.ContentType;
                    Microsoft.Graph.BodyType html = Microsoft.Graph.BodyType.Html;

                    // Only the Html content type gives an HTML body. Text or a null content type
                    // gives a text body with the same content.
                    if (Graphbodytype == html)
                    {
                        appointment.Body = new Microsoft.Exchange.WebServices.Data.MessageBody
                        {
                            Text = evt.Body.Content,
                            BodyType = Microsoft.Exchange.WebServices.Data.BodyType.HTML
                        };
                    }
                    else
                    {
                        appointment.Body = new Microsoft.Exchange.WebServices.Data.MessageBody
                        {
                            Text = evt.Body.Content,
                            BodyType = Microsoft.Exchange.WebServices.Data.BodyType.Text
                        };
                    }
                }

                // ShowAs is a nullable enum, so a missing value turns into an empty string,
                // matches no case and leaves the appointment's default status. Names are
                // lowercased before matching, so WorkingElsewhere matches "workingelsewhere", and
                // unknown maps to NoData.
                switch (evt.ShowAs.ToString().ToLower())
                {
                    case "busy":
                        appointment.LegacyFreeBusyStatus = Microsoft.Exchange.WebServices.Data.LegacyFreeBusyStatus.Busy;
                        break;
                    case "free":
                        appointment.LegacyFreeBusyStatus = Microsoft.Exchange.WebServices.Data.LegacyFreeBusyStatus.Free;
                        break;
                    case "oof":
                        appointment.LegacyFreeBusyStatus = Microsoft.Exchange.WebServices.Data.LegacyFreeBusyStatus.OOF;
                        break;
                    case "tentative":
                        appointment.LegacyFreeBusyStatus = Microsoft.Exchange.WebServices.Data.LegacyFreeBusyStatus.Tentative;
                        break;
                    case "unknown":
                        appointment.LegacyFreeBusyStatus = Microsoft.Exchange.WebServices.Data.LegacyFreeBusyStatus.NoData;
                        break;
                    case "workingelsewhere":
                        appointment.LegacyFreeBusyStatus = Microsoft.Exchange.WebServices.Data.LegacyFreeBusyStatus.WorkingElsewhere;
                        break;
                }

                // Sensitivity is matched on the exact enum name without lowercasing. A null
                // Sensitivity gives an empty string and leaves the default.
                switch (evt.Sensitivity.ToString())
                {
                    case "Private":
                        appointment.Sensitivity = Microsoft.Exchange.WebServices.Data.Sensitivity.Private;
                        break;
                    case "Confidential":
                        appointment.Sensitivity = Microsoft.Exchange.WebServices.Data.Sensitivity.Confidential;
                        break;
                    case "Normal":
                        appointment.Sensitivity = Microsoft.Exchange.WebServices.Data.Sensitivity.Normal;
                        break;
                    case "Personal":
                        appointment.Sensitivity = Microsoft.Exchange.WebServices.Data.Sensitivity.Personal;
                        break;
                }

                Microsoft.Graph.Importance? nullable;
                nullable = evt.Importance;
                // A null Importance, or a value not listed, leaves the appointment's default
                // importance.
                if (nullable.HasValue)
                {
                    switch (nullable.GetValueOrDefault())
                    {
                        case Microsoft.Graph.Importance.High:
                            appointment.Importance = Microsoft.Exchange.WebServices.Data.Importance.High;
                            break;
                        case Microsoft.Graph.Importance.Low:
                            appointment.Importance = Microsoft.Exchange.WebServices.Data.Importance.Low;
                            break;
                        case Microsoft.Graph.Importance.Normal:
                            appointment.Importance = Microsoft.Exchange.WebServices.Data.Importance.Normal;
                            break;
                    }

                }
                // IsAllDay must have a value. If it is null, the conversion stops here and an
                // error is reported.
                appointment.IsAllDayEvent = evt.IsAllDay.Value;


                if (evt.Categories != null)
                {
                    // A new StringList is assigned before the source categories are added to it.
                    appointment.Categories = new Microsoft.Exchange.WebServices.Data.StringList();
                    foreach (string category in evt.Categories)
                    {
                        appointment.Categories.Add(category);
                    }
                }
                // IsReminderOn must have a value. The minutes are copied only when it is true, and
                // in that case they must have a value too.
                appointment.IsReminderSet = evt.IsReminderOn.Value;
                if (evt.IsReminderOn.Value)
                {
                    appointment.ReminderMinutesBeforeStart = evt.ReminderMinutesBeforeStart.Value;
                }

                // Set Start Date
                appointment.Start = DateTime.Parse(evt.Start.DateTime);

                // Set End Date
                appointment.End = DateTime.Parse(evt.End.DateTime);
                // Start and End above are parsed by DateTime.Parse from the Graph date strings
                // under the current culture, and the time zones are assigned separately below. For
                // an all-day event on the 5th whose End is midnight on the 6th, End becomes
                // midnight on the 5th.
                if (evt.IsAllDay.Value)
                {
                    // Patch for All Day Bug:                   //ALLDAY EVENT IN EXCHANGE ENDS ON 12:00 AM OF NEXT DAY
                    appointment.End = appointment.End.AddDays(-1);
                }


                // Both zones come from the event's original zone names through the Helper method.
                // Its result must be an ID that FindSystemTimeZoneById knows, or a
                // TimeZoneNotFoundException ends the conversion.
                appointment.StartTimeZone = TimeZoneInfo.FindSystemTimeZoneById(Helper.SystemTimeZoneToOslonTimeZoneNameUsingTimeZoneID(evt.OriginalStartTimeZone));
                appointment.EndTimeZone = TimeZoneInfo.FindSystemTimeZoneById(Helper.SystemTimeZoneToOslonTimeZoneNameUsingTimeZoneID(evt.OriginalEndTimeZone));

                // Fills an empty recurrence time zone with the original start zone. This writes to
                // the source event, not to the appointment.
                if (evt.Recurrence != null && string.IsNullOrEmpty(evt.Recurrence.Range.RecurrenceTimeZone))
                {
                    evt.Recurrence.Range.RecurrenceTimeZone = evt.OriginalStartTimeZone;
                }

                // Each attendee is placed by its type: Required goes to RequiredAttendees,
                // Optional to OptionalAttendees and Resource to Resources. Attendees with a null
                // or other type are dropped. Only the email address and name are copied.
                foreach (Microsoft.Graph.Attendee attendee in evt.Attendees)
                {
                    Microsoft.Graph.AttendeeType? type = attendee.Type;
                    Microsoft.Graph.AttendeeType attendeeTypeRequired = Microsoft.Graph.AttendeeType.Required;

                    if (type.GetValueOrDefault() == attendeeTypeRequired & type.HasValue)
                    {
                        appointment.RequiredAttendees.Add(new Microsoft.Exchange.WebServices.Data.Attendee
                        {
                            Address = attendee.EmailAddress.Address,
                            Name = attendee.EmailAddress.Name
                        });
                    }
                    else
                    {
                        type = attendee.Type;
                        Microsoft.Graph.AttendeeType attendeeTypeOptional = Microsoft.Graph.AttendeeType.Optional;
                        if (type.GetValueOrDefault() == attendeeTypeOptional & type.HasValue)
                        {
                            appointment.OptionalAttendees.Add(new Microsoft.Exchange.WebServices.Data.Attendee
                            {
                                Address = attendee.EmailAddress.Address,
                                Name = attendee.EmailAddress.Name
                            });
                        }
                        else
                        {
                            type = attendee.Type;
                            Microsoft.Graph.AttendeeType attendeeTypeResource = Microsoft.Graph.AttendeeType.Resource;
                            if (type.GetValueOrDefault() == attendeeTypeResource & type.HasValue)
                            {
                                appointment.Resources.Add(new Microsoft.Exchange.WebServices.Data.Attendee
                                {
                                    Address = attendee.EmailAddress.Address,
                                    Name = attendee.EmailAddress.Name
                                });
                            }
                        }
                    }
                }

                if (evt.Location != null)
                    appointment.Location = evt.Location.DisplayName;



                // Only events with a recurrence get a pattern; SetRecurrance writes it onto
                // appointment.
                if (evt.Recurrence != null) SetRecurrance(evt.Recurrence, ref appointment);




                // The source attachment list is handed on as the same collection, in addition to
                // the file attachments already added to the appointment.
                DestinationCalendarItem.HasAttachments = SourceCalendarItem.HasAttachments;
                DestinationCalendarItem.Attachments = SourceCalendarItem.Attachments;

                // The result keeps the source ItemID, name, dates and path, so it still identifies
                // the source item.
                DestinationCalendarItem.ItemID = SourceCalendarItem.ItemID;
                DestinationCalendarItem.ItemName = SourceCalendarItem.ItemName;
                DestinationCalendarItem.ItemCreatedDateTime = SourceCalendarItem.ItemCreatedDateTime;
                DestinationCalendarItem.Path = SourceCalendarItem.Path;
                DestinationCalendarItem.ItemDateTime = SourceCalendarItem.ItemDateTime;
            }
            catch (Exception ex)
            {
                // Any failure in the try block is reported here as a ConvertException.
                throw new ConvertException("Error convert calendar item", new PrinoVex.Web.Common.Error(PrinoVex.Web.Common.ErrorCode.Unknown, ex));
            }

            return DestinationCalendarItem;
        }

        /// <summary>
        /// Builds an Exchange recurrence on DestinationEvent from a Graph patterned recurrence,
        /// then sets its start date and how it ends. The pattern chosen depends on the Graph type
        /// and on whether DaysOfWeek has entries, so the absolute and relative Graph types share a
        /// branch.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SetRecurrance(PatternedRecurrence SourceRecurrance, ref Microsoft.Exchange.WebServices.Data.Appointment DestinationEvent)
        {
            // The date part of the range start, used as the start of the weekly patterns.
            DateTime date = new DateTime(SourceRecurrance.Range.StartDate.Year, SourceRecurrance.Range.StartDate.Month, SourceRecurrance.Range.StartDate.Day);

            Microsoft.Graph.RecurrencePatternType? type;

            type = SourceRecurrance.Pattern.Type;
            if (type.HasValue)
            {
                switch (type.GetValueOrDefault())
                {
                    case Microsoft.Graph.RecurrencePatternType.Daily:
                        // A daily pattern that lists weekdays becomes a weekly pattern on those
                        // days. For example, daily on Monday and Wednesday with interval 1 becomes
                        // a weekly pattern on Monday and Wednesday every week. Interval and
                        // FirstDayOfWeek must have values here.
                        if (SourceRecurrance.Pattern.DaysOfWeek != null && SourceRecurrance.Pattern.DaysOfWeek.Count() > 0)
                        {
                            Microsoft.Exchange.WebServices.Data.DayOfTheWeek[] DaysOfWeeksList = GetMultipleWeekDetails(
                           SourceRecurrance.Pattern.DaysOfWeek);

                            DestinationEvent.Recurrence = new Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern(date
                                                           , SourceRecurrance.Pattern.Interval.Value, DaysOfWeeksList);

                            ((Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern)DestinationEvent.Recurrence).Interval = SourceRecurrance.Pattern.Interval.Value;
                            ((Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern)DestinationEvent.Recurrence).FirstDayOfWeek = this.SetFirstDayOfWeek(SourceRecurrance.Pattern.FirstDayOfWeek.Value);
                        }
                        else
                        {
                            // A daily pattern without weekdays gets a DailyPattern with the source
                            // interval but no start date here. The start date is set after the
                            // switch.
                            DestinationEvent.Recurrence = (Microsoft.Exchange.WebServices.Data.Recurrence)new Microsoft.Exchange.WebServices.Data.Recurrence.DailyPattern();
                            // Without an interval the DailyPattern keeps its own default value.
                            if (SourceRecurrance.Pattern.Interval.HasValue)
                                ((Microsoft.Exchange.WebServices.Data.Recurrence.DailyPattern)DestinationEvent.Recurrence).Interval = SourceRecurrance.Pattern.Interval.Value;
                        }

                        break;

                    case Microsoft.Graph.RecurrencePatternType.Weekly:

                        // Weekly patterns need DaysOfWeek, Interval and FirstDayOfWeek. A null
                        // DaysOfWeek fails inside GetMultipleWeekDetails, and a missing Interval
                        // or FirstDayOfWeek fails on .Value.
                        Microsoft.Exchange.WebServices.Data.DayOfTheWeek[] DaysOfWeekList = GetMultipleWeekDetails(
                           SourceRecurrance.Pattern.DaysOfWeek);

                        DestinationEvent.Recurrence = new Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern(date
                                                       , SourceRecurrance.Pattern.Interval.Value, DaysOfWeekList);

                        ((Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern)DestinationEvent.Recurrence).Interval = SourceRecurrance.Pattern.Interval.Value;
                        ((Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern)DestinationEvent.Recurrence).FirstDayOfWeek = this.SetFirstDayOfWeek(SourceRecurrance.Pattern.FirstDayOfWeek.Value);
                        break;

                    case Microsoft.Graph.RecurrencePatternType.AbsoluteMonthly:

                    case Microsoft.Graph.RecurrencePatternType.RelativeMonthly:


                        // Both monthly types are routed by DaysOfWeek rather than by the Graph
                        // type. With weekdays the pattern is relative and uses only the first
                        // mapped day; for example, the second Tuesday every month gives Tuesday,
                        // Second, interval 1. At least one listed day must map, or daysOfWeek[0]
                        // throws.
                        if (SourceRecurrance.Pattern.DaysOfWeek != null && SourceRecurrance.Pattern.DaysOfWeek.Count() > 0)
                        {
                            DestinationEvent.Recurrence = (Microsoft.Exchange.WebServices.Data.Recurrence)new Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern();
                            Microsoft.Exchange.WebServices.Data.DayOfTheWeek[] daysOfWeek = this.GetMultipleWeekDetails(SourceRecurrance.Pattern.DaysOfWeek);
                            ((Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern)DestinationEvent.Recurrence).DayOfTheWeek = daysOfWeek[0];
                            ((Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern)DestinationEvent.Recurrence).DayOfTheWeekIndex = this.getWeekIndex(SourceRecurrance.Pattern.Index);
                            if (SourceRecurrance.Pattern.Interval.HasValue)
                                ((Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern)DestinationEvent.Recurrence).Interval = SourceRecurrance.Pattern.Interval.Value;
                        }
                        else
                        {
                            // Without weekdays the pattern is by day of month. DayOfMonth is
                            // copied only when present, while Interval must have a value.
                            DestinationEvent.Recurrence = (Microsoft.Exchange.WebServices.Data.Recurrence)new Microsoft.Exchange.WebServices.Data.Recurrence.MonthlyPattern();

                            if (SourceRecurrance.Pattern.DayOfMonth.HasValue)
                                ((Microsoft.Exchange.WebServices.Data.Recurrence.MonthlyPattern)DestinationEvent.Recurrence).DayOfMonth = (int)SourceRecurrance.Pattern.DayOfMonth;
                            ((Microsoft.Exchange.WebServices.Data.Recurrence.MonthlyPattern)DestinationEvent.Recurrence).Interval = SourceRecurrance.Pattern.Interval.Value;
                        }

                        break;

                    case Microsoft.Graph.RecurrencePatternType.AbsoluteYearly:
                    case Microsoft.Graph.RecurrencePatternType.RelativeYearly:

                        // Yearly patterns take the month from the range start date, not from the
                        // pattern; a range starting in month 7 gives July. The relative form again
                        // uses only the first mapped weekday.
                        if (SourceRecurrance.Pattern.DaysOfWeek != null && SourceRecurrance.Pattern.DaysOfWeek.Count() > 0)
                        {
                            DestinationEvent.Recurrence = (Microsoft.Exchange.WebServices.Data.Recurrence)new Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern();
                            Microsoft.Exchange.WebServices.Data.DayOfTheWeek[] daysOfWeek = this.GetMultipleWeekDetails(SourceRecurrance.Pattern.DaysOfWeek);
                            ((Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern)DestinationEvent.Recurrence).DayOfTheWeek = daysOfWeek[0];
                            ((Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern)DestinationEvent.Recurrence).DayOfTheWeekIndex = this.getWeekIndex(SourceRecurrance.Pattern.Index);
                            ((Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern)DestinationEvent.Recurrence).Month = this.YearlyMonth(SourceRecurrance.Range.StartDate.Month);
                        }
                        else
                        {
                            // The absolute form casts DayOfMonth straight to int, so a null
                            // DayOfMonth throws InvalidOperationException.
                            DestinationEvent.Recurrence = (Microsoft.Exchange.WebServices.Data.Recurrence)new Microsoft.Exchange.WebServices.Data.Recurrence.YearlyPattern();
                            ((Microsoft.Exchange.WebServices.Data.Recurrence.YearlyPattern)DestinationEvent.Recurrence).Month = this.YearlyMonth(SourceRecurrance.Range.StartDate.Month);
                            ((Microsoft.Exchange.WebServices.Data.Recurrence.YearlyPattern)DestinationEvent.Recurrence).DayOfMonth = (int)SourceRecurrance.Pattern.DayOfMonth;
                        }

                        break;
                }
            }

            // The start date is applied after the switch, so each pattern created above gets it;
            // its time of day is midnight.
            DestinationEvent.Recurrence.StartDate = new DateTime(SourceRecurrance.Range.StartDate.Year, SourceRecurrance.Range.StartDate.Month, SourceRecurrance.Range.StartDate.Day);

            Microsoft.Graph.RecurrenceRangeType? rangeType = SourceRecurrance.Range.Type;

            {
                Microsoft.Graph.RecurrenceRangeType recurrenceRangeTypeEndDate = Microsoft.Graph.RecurrenceRangeType.EndDate;
                // An EndDate range sets the end date from the range's EndDate. Any other range
                // type uses NumberOfOccurrences when it has a value and otherwise never ends. For
                // example, a numbered range of 10 gives 10 occurrences, and a no-end range with no
                // count never ends.
                if (rangeType.GetValueOrDefault() == recurrenceRangeTypeEndDate & rangeType.HasValue)
                {
                    DestinationEvent.Recurrence.EndDate = new DateTime?(new DateTime(SourceRecurrance.Range.EndDate.Year, SourceRecurrance.Range.EndDate.Month, SourceRecurrance.Range.EndDate.Day));
                }
                else
                {
                    if (SourceRecurrance.Range.NumberOfOccurrences.HasValue)
                        DestinationEvent.Recurrence.NumberOfOccurrences = SourceRecurrance.Range.NumberOfOccurrences;
                    else
                        DestinationEvent.Recurrence.NeverEnds();
                }
            }
        }

        /// <summary>
        /// Maps the Graph week index to the Exchange one; a null or unlisted index gives First.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private Microsoft.Exchange.WebServices.Data.DayOfTheWeekIndex getWeekIndex(System.Nullable<Microsoft.Graph.WeekIndex> WeekIndexing)
        {
            Microsoft.Exchange.WebServices.Data.DayOfTheWeekIndex weekofMonth = Microsoft.Exchange.WebServices.Data.DayOfTheWeekIndex.First;

            if (WeekIndexing.HasValue)
            {
                switch (WeekIndexing.GetValueOrDefault())
                {
                    case Microsoft.Graph.WeekIndex.First:
                        weekofMonth = Microsoft.Exchange.WebServices.Data.DayOfTheWeekIndex.First;
                        break;

                    case Microsoft.Graph.WeekIndex.Second:
                        weekofMonth = Microsoft.Exchange.WebServices.Data.DayOfTheWeekIndex.Second;
                        break;

                    case Microsoft.Graph.WeekIndex.Third:
                        weekofMonth = Microsoft.Exchange.WebServices.Data.DayOfTheWeekIndex.Third;
                        break;

                    case Microsoft.Graph.WeekIndex.Fourth:
                        weekofMonth = Microsoft.Exchange.WebServices.Data.DayOfTheWeekIndex.Fourth;
                        break;

                    case Microsoft.Graph.WeekIndex.Last:

                        weekofMonth = Microsoft.Exchange.WebServices.Data.DayOfTheWeekIndex.Last;
                        break;
                }
            }

            return weekofMonth;
        }

        /// <summary>
        /// Turns a month number into the Exchange Month value. 1 gives January and 12 gives
        /// December, and any number outside 1 to 12, such as 0 or 13, also gives January.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Microsoft.Exchange.WebServices.Data.Month YearlyMonth(int month)
        {
            Microsoft.Exchange.WebServices.Data.Month _month = Microsoft.Exchange.WebServices.Data.Month.January;
            switch (month)
            {
                case 1:
                    _month = Microsoft.Exchange.WebServices.Data.Month.January;
                    break;

                case 2:
                    _month = Microsoft.Exchange.WebServices.Data.Month.February;
                    break;

                case 3:
                    _month = Microsoft.Exchange.WebServices.Data.Month.March;
                    break;

                case 4:
                    _month = Microsoft.Exchange.WebServices.Data.Month.April;
                    break;

                case 5:
                    _month = Microsoft.Exchange.WebServices.Data.Month.May;
                    break;

                case 6:
                    _month = Microsoft.Exchange.WebServices.Data.Month.June;
                    break;

                case 7:
                    _month = Microsoft.Exchange.WebServices.Data.Month.July;
                    break;

                case 8:
                    _month = Microsoft.Exchange.WebServices.Data.Month.August;
                    break;

                case 9:
                    _month = Microsoft.Exchange.WebServices.Data.Month.September;
                    break;

                case 10:
                    _month = Microsoft.Exchange.WebServices.Data.Month.October;
                    break;

                case 11:
                    _month = Microsoft.Exchange.WebServices.Data.Month.November;
                    break;

                case 12:
                    _month = Microsoft.Exchange.WebServices.Data.Month.December;
                    break;
            }
            return _month;
        }

        /// <summary>
        /// Maps Graph weekdays to Exchange weekdays in the order given, keeping duplicates and
        /// skipping values with no case. An empty input gives an empty array, and a null input
        /// throws when enumerated.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private Microsoft.Exchange.WebServices.Data.DayOfTheWeek[] GetMultipleWeekDetails(IEnumerable<Microsoft
            .Graph.DayOfWeek> dayOfWeeks)
        {
            List<Microsoft.Exchange.WebServices.Data.DayOfTheWeek> daysOfWeek = new List<Microsoft.Exchange.WebServices.Data.DayOfTheWeek>();
            foreach (Microsoft.Graph.DayOfWeek dayOfWeek in dayOfWeeks)
            {
                switch (dayOfWeek)
                {
                    case Microsoft.Graph.DayOfWeek.Monday:
                        daysOfWeek.Add(Microsoft.Exchange.WebServices.Data.DayOfTheWeek.Monday);
                        continue;

                    case Microsoft.Graph.DayOfWeek.Tuesday:
                        daysOfWeek.Add(Microsoft.Exchange.WebServices.Data.DayOfTheWeek.Tuesday);
                        continue;

                    case Microsoft.Graph.DayOfWeek.Wednesday:
                        daysOfWeek.Add(Microsoft.Exchange.WebServices.Data.DayOfTheWeek.Wednesday);
                        continue;

                    case Microsoft.Graph.DayOfWeek.Thursday:
                        daysOfWeek.Add(Microsoft.Exchange.WebServices.Data.DayOfTheWeek.Thursday);
                        continue;

                    case Microsoft.Graph.DayOfWeek.Friday:
                        daysOfWeek.Add(Microsoft.Exchange.WebServices.Data.DayOfTheWeek.Friday);
                        continue;

                    case Microsoft.Graph.DayOfWeek.Saturday:
                        daysOfWeek.Add(Microsoft.Exchange.WebServices.Data.DayOfTheWeek.Saturday);
                        continue;

                    case Microsoft.Graph.DayOfWeek.Sunday:
                        daysOfWeek.Add(Microsoft.Exchange.WebServices.Data.DayOfTheWeek.Sunday);
                        continue;
                    default:
                        continue;
                }
            }
            return daysOfWeek.ToArray();
        }

        /// <summary>
        /// Maps a Graph weekday to System.DayOfWeek, the type WeeklyPattern.FirstDayOfWeek takes;
        /// an unlisted value gives Sunday.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private System.DayOfWeek SetFirstDayOfWeek(Microsoft.Graph.DayOfWeek firstDayOfWeek)
        {
            System.DayOfWeek firstDayofWeek = System.DayOfWeek.Sunday;

            switch (firstDayOfWeek)
            {
                case Microsoft.Graph.DayOfWeek.Monday:
                    firstDayofWeek = System.DayOfWeek.Monday;
                    break;

                case Microsoft.Graph.DayOfWeek.Tuesday:
                    firstDayofWeek = System.DayOfWeek.Tuesday;
                    break;

                case Microsoft.Graph.DayOfWeek.Wednesday:
                    firstDayofWeek = System.DayOfWeek.Wednesday;
                    break;

                case Microsoft.Graph.DayOfWeek.Thursday:
                    firstDayofWeek = System.DayOfWeek.Thursday;
                    break;

                case Microsoft.Graph.DayOfWeek.Friday:
                    firstDayofWeek = System.DayOfWeek.Friday;
                    break;

                case Microsoft.Graph.DayOfWeek.Saturday:
                    firstDayofWeek = System.DayOfWeek.Saturday;
                    break;

                case Microsoft.Graph.DayOfWeek.Sunday:
                    firstDayofWeek = System.DayOfWeek.Sunday;
                    break;
            }

            return firstDayofWeek;
        }
    }
}
