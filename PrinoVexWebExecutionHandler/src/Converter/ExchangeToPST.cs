/*
 * Converts items read through Exchange Web Services into Aspose MAPI objects that are written to a
 * PST file. Email, document, email-folder and contact-folder conversions go to a shared
 * MicrosoftToPST instance. Contacts, appointments, and document, unknown and calendar folders are
 * converted here. Contact conversion copies the mapped fields onto a MapiContact and writes fields
 * that have no MAPI slot as text at the end of the notes. Appointment conversion collects
 * non-fatal time zone, recurrence and attachment problems as Error entries and attaches them to
 * the result as warnings. For a recurrence, Recurance must run before the pattern helper, because
 * the helper copies the end type and occurrence count that Recurance built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PrinoVex.Web.Common;

using Aspose.Email.Calendar.Recurrences;
using Aspose.Email.Mapi;

using System.Globalization;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

using Aspose.Email.Storage.Pst;

using Microsoft.Exchange.WebServices.Data;

using Aspose.Email.Tools;
using Aspose.Email.Tools.AddressBookServices;
using Newtonsoft.Json;
using PrinoVex.Web.DataProvider.Model.Resource;
using Newtonsoft.Json.Linq;
using System.Web;
using PrinoVex.Web.ExecutionHandler.Converter;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// Overrides the Convert overloads of ProviderToFileSystem. Each call works only on the item
    /// and ConverterParam it is given. The only instance state is the shared converter field, so
    /// one instance can convert items of any kind, one after another.
    /// </summary>
    public class ExchangeToPST : ProviderToFileSystem
    {
        /// <summary>
        /// Created once in the constructor and never replaced. The email, document, email-folder
        /// and contact-folder paths all call through this same instance.
        /// </summary>
        private MicrosoftToPST MicrosoftToPST = null;
        public ExchangeToPST()
        {
            MicrosoftToPST = new MicrosoftToPST();
        }
        /// <summary>
        /// Nothing is mapped here. The result, and any exception it throws, come straight from the
        /// shared converter.
        /// </summary>
        public override EmailItem Convert(EmailItem EmailItem, ConverterParam ConverterParam)
        {
            
            // Mail is handled by the shared converter.
            return MicrosoftToPST.Convert(EmailItem, ConverterParam);
        }
        /// <summary>
        /// Documents also pass straight through, with the same ConverterParam.
        /// </summary>
        public override DocumentItem Convert(DocumentItem DocumentItem, ConverterParam ConverterParam)
        {
            return MicrosoftToPST.Convert(DocumentItem, ConverterParam);
        }
        public override FolderItem Convert(FolderItem SourceFolderItem, ConverterParam ConverterParam)
        {
            // Starts as null. It is set only by one of the switch cases below, so a folder type
            // without a case reaches the return unchanged.
            FolderItem FolderItem=null;
            // Mail and contact folders go to the shared converter. Document, unknown and calendar
            // folders are converted locally. Any other folder type returns null.
            switch (SourceFolderItem.FolderType)
            {
                case FolderType.E_MAIL:
                    FolderItem = MicrosoftToPST.Convert(SourceFolderItem, ConverterParam);
                    break;
                case FolderType.DOCUMENT:
                    FolderItem = FolderConversion(SourceFolderItem, ConverterParam);
                    break;
                case FolderType.UNKNOWN :
                    FolderItem = FolderConversion(SourceFolderItem, ConverterParam);
                    break;
                case FolderType.CONTACT :
                    FolderItem = MicrosoftToPST.Convert(SourceFolderItem, ConverterParam);
                    break;
                case FolderType.CALENDAR:
                    FolderItem = FolderConversion(SourceFolderItem, ConverterParam);
                    break;
                default:
                    break;
            }
           
            return FolderItem;
        }
        /// <summary>
        /// Expects SourceContactItem.Item to hold an EWS Contact. The cast on the first line of the
        /// try throws for any other object, and the outer catch turns that into a ConvertException.
        /// The returned ContactItem is built for converterParam.DestinationEmailID and keeps the
        /// source item's name and time.
        /// </summary>
        public override ContactItem Convert(ContactItem SourceContactItem, ConverterParam converterParam)
        {
            // Filled field by field inside the try. It is wrapped into a ContactItem only after
            // every step succeeds, so a failure partway through returns nothing.
            MapiContact MapiContact = new MapiContact();

            ContactItem ContactItem = null;
            try
            {
                Microsoft.Exchange.WebServices.Data.Contact EwsContact = (Microsoft.Exchange.WebServices.Data.Contact)SourceContactItem.Item;
                // Collects lines of the form "Name =value" for EWS fields that have no MAPI
                // contact property. The text is appended to the notes near the end, and only when
                // at least one line was added.
                System.Text.StringBuilder UnMappProperties = new System.Text.StringBuilder();

                        // A fresh name set is assigned before any name field is copied, so the
                        // guarded assignments below start from empty name fields.
                        MapiContact.NameInfo = new MapiContactNamePropertySet();


                        // The name fields, including the phonetic and Yomi ones, are copied only
                        // when a display name is present.
                        if (EwsContact.DisplayName != null)
                        {
                            // Each name field is assigned only when its EWS value is non-empty. A
                            // blank source value therefore leaves the MAPI field at its default
                            // instead of storing an empty string.
                            if (!string.IsNullOrEmpty(EwsContact.DisplayName)) { MapiContact.NameInfo.DisplayName = EwsContact.DisplayName; }
                            if (!string.IsNullOrEmpty(EwsContact.CompleteName.Title)) { MapiContact.NameInfo.DisplayNamePrefix = EwsContact.CompleteName.Title; }
                            if (!string.IsNullOrEmpty(EwsContact.CompleteName.Initials)) { MapiContact.NameInfo.Initials = EwsContact.CompleteName.Initials; }

                            if (!string.IsNullOrEmpty(EwsContact.GivenName)) { MapiContact.NameInfo.GivenName = EwsContact.GivenName; }
                            if (!string.IsNullOrEmpty(EwsContact.MiddleName)) { MapiContact.NameInfo.MiddleName = EwsContact.MiddleName; }
                            if (!string.IsNullOrEmpty(EwsContact.Surname)) { MapiContact.NameInfo.Surname = EwsContact.Surname; }
                            if (!string.IsNullOrEmpty(EwsContact.Generation)) { MapiContact.NameInfo.Generation = EwsContact.Generation; }
                            if (!string.IsNullOrEmpty(EwsContact.NickName)) { MapiContact.NameInfo.Nickname = EwsContact.NickName; }

                            // Phonetic, Yomi, fax, extra IM and company fields have no MAPI slot.
                            // They are collected here and appended to the notes below.
                            if (!string.IsNullOrEmpty(EwsContact.PhoneticFirstName)) { UnMappProperties.AppendLine("PhoneticFirstName =" + EwsContact.PhoneticFirstName); }
                            if (!string.IsNullOrEmpty(EwsContact.PhoneticFullName)) { UnMappProperties.AppendLine("PhoneticFullName =" + EwsContact.PhoneticFullName); }
                            if (!string.IsNullOrEmpty(EwsContact.PhoneticLastName)) { UnMappProperties.AppendLine("PhoneticLastName =" + EwsContact.PhoneticLastName); }
                            if (!string.IsNullOrEmpty(EwsContact.CompleteName.YomiGivenName)) { UnMappProperties.AppendLine("YomiFirstName =" + EwsContact.CompleteName.YomiGivenName); }
                            if (!string.IsNullOrEmpty(EwsContact.CompleteName.YomiSurname)) { UnMappProperties.AppendLine("YomiLastName =" + EwsContact.CompleteName.YomiSurname); }
                        }



                #region Professioanal Info

                        // Unlike the name fields, the professional fields are copied without any
                        // check, so a null EWS value is passed straight through to the MAPI
                        // property.
                        MapiContact.ProfessionalInfo.CompanyName = EwsContact.CompanyName;
                        MapiContact.ProfessionalInfo.Title = EwsContact.JobTitle;
                        MapiContact.ProfessionalInfo.DepartmentName = EwsContact.Department;
                        MapiContact.ProfessionalInfo.Assistant = EwsContact.AssistantName;
                        MapiContact.ProfessionalInfo.ManagerName = EwsContact.Manager;
                        MapiContact.ProfessionalInfo.Profession = EwsContact.Profession;
                        MapiContact.ProfessionalInfo.OfficeLocation = EwsContact.OfficeLocation;
                        #endregion

                        #region Telephones
                        // Each phone key is tested with Contains before it is read. Only the
                        // numbers the contact actually has are copied, and a missing number leaves
                        // its MAPI field untouched.
                        if (EwsContact.PhoneNumbers.Contains(PhoneNumberKey.PrimaryPhone))
                        {
                            MapiContact.Telephones.PrimaryTelephoneNumber = EwsContact.PhoneNumbers[PhoneNumberKey.PrimaryPhone];
                        }
                        if (EwsContact.PhoneNumbers.Contains(PhoneNumberKey.HomePhone))
                        {
                            //HomeTelephoneNumber STRING
                            MapiContact.Telephones.HomeTelephoneNumber = EwsContact.PhoneNumbers[PhoneNumberKey.HomePhone];
                        }
                        if (EwsContact.PhoneNumbers.Contains(PhoneNumberKey.HomePhone2))
                        {
                            //Home2TelephoneNumber STRING
                            MapiContact.Telephones.Home2TelephoneNumber = EwsContact.PhoneNumbers[PhoneNumberKey.HomePhone2];
                        }
                        if (EwsContact.PhoneNumbers.Contains(PhoneNumberKey.MobilePhone))
                        {
                            //MobileTelephoneNumber STRING
                            MapiContact.Telephones.MobileTelephoneNumber = EwsContact.PhoneNumbers[PhoneNumberKey.MobilePhone];
                        }
                        if (EwsContact.PhoneNumbers.Contains(PhoneNumberKey.BusinessPhone))
                        {
                            // BusinessTelephoneNumber(0x3A08) STRING
                            MapiContact.Telephones.BusinessTelephoneNumber = EwsContact.PhoneNumbers[PhoneNumberKey.BusinessPhone];

                        }
                        if (EwsContact.PhoneNumbers.Contains(PhoneNumberKey.BusinessPhone2))
                        {

                            //Business2TelephoneNumber string
                            MapiContact.Telephones.Business2TelephoneNumber = EwsContact.PhoneNumbers[PhoneNumberKey.BusinessPhone2];
                        }
                        if (EwsContact.PhoneNumbers.Contains(PhoneNumberKey.CompanyMainPhone))
                        {

                            //CompanyMainTelephoneNumber string
                            MapiContact.Telephones.CompanyMainTelephoneNumber = EwsContact.PhoneNumbers[PhoneNumberKey.CompanyMainPhone];
                        }
                        if (EwsContact.PhoneNumbers.Contains(PhoneNumberKey.MobilePhone))
                        {

                            //MobileTelephoneNumber string
                            MapiContact.Telephones.MobileTelephoneNumber = EwsContact.PhoneNumbers[PhoneNumberKey.MobilePhone];
                        }
                        if (EwsContact.PhoneNumbers.Contains(PhoneNumberKey.AssistantPhone))
                        {

                            //AssistantTelephoneNumber string
                            MapiContact.Telephones.AssistantTelephoneNumber = EwsContact.PhoneNumbers[PhoneNumberKey.AssistantPhone];
                        }

                        if (EwsContact.PhoneNumbers.Contains(PhoneNumberKey.Callback))
                        {

                            //CallbackTelephoneNumber string
                            MapiContact.Telephones.CallbackTelephoneNumber = EwsContact.PhoneNumbers[PhoneNumberKey.Callback];
                        }
                        if (EwsContact.PhoneNumbers.Contains(PhoneNumberKey.CarPhone))
                        {
                            //CarTelephoneNumber string
                            MapiContact.Telephones.CarTelephoneNumber = EwsContact.PhoneNumbers[PhoneNumberKey.CarPhone];
                        }
                        if (EwsContact.PhoneNumbers.Contains(PhoneNumberKey.Isdn))
                        {

                            //IsdnNumber string
                            MapiContact.Telephones.IsdnNumber = EwsContact.PhoneNumbers[PhoneNumberKey.Isdn];
                        }
                        if (EwsContact.PhoneNumbers.Contains(PhoneNumberKey.Telex))
                        {

                            //TelexNumber string
                            MapiContact.Telephones.TelexNumber = EwsContact.PhoneNumbers[PhoneNumberKey.Telex];
                        }
                        if (EwsContact.PhoneNumbers.Contains(PhoneNumberKey.TtyTddPhone))
                        {
                            //TtyTddPhoneNumber string
                            MapiContact.Telephones.TtyTddPhoneNumber = EwsContact.PhoneNumbers[PhoneNumberKey.TtyTddPhone];
                        }
                        if (EwsContact.PhoneNumbers.Contains(PhoneNumberKey.OtherTelephone))
                        {

                            //OtherTelephoneNumber string
                            MapiContact.Telephones.OtherTelephoneNumber = EwsContact.PhoneNumbers[PhoneNumberKey.OtherTelephone];
                        }
                        if (EwsContact.PhoneNumbers.Contains(PhoneNumberKey.Pager))
                        {

                            //PagerTelephoneNumber string
                            MapiContact.Telephones.PagerTelephoneNumber = EwsContact.PhoneNumbers[PhoneNumberKey.Pager];
                        }
                        if (EwsContact.PhoneNumbers.Contains(PhoneNumberKey.RadioPhone))
                        {

                            //RadioTelephoneNumber string
                            MapiContact.Telephones.RadioTelephoneNumber = EwsContact.PhoneNumbers[PhoneNumberKey.RadioPhone];
                        }
                        // Fax numbers do not go to a MAPI telephone field. For example, a business
                        // fax of 555-0100 adds the line "BusinessFax =555-0100" to the unmapped
                        // text.
                        if (EwsContact.PhoneNumbers.Contains(PhoneNumberKey.BusinessFax))
                        {

                            UnMappProperties.AppendLine("BusinessFax =" + EwsContact.PhoneNumbers[PhoneNumberKey.BusinessFax]);

                        }

                        if (EwsContact.PhoneNumbers.Contains(PhoneNumberKey.OtherFax))
                        {

                            // Same handling as the business fax, with the label "OtherFax =".
                            UnMappProperties.AppendLine("OtherFax =" + EwsContact.PhoneNumbers[PhoneNumberKey.OtherFax]);
                        }

                        if (EwsContact.PhoneNumbers.Contains(PhoneNumberKey.HomeFax))
                        {
                            // Same handling again, with the label "HomeFax =". These three fax
                            // lines appear in the notes in this order, after any name lines
                            // collected earlier.
                            UnMappProperties.AppendLine("HomeFax =" + EwsContact.PhoneNumbers[PhoneNumberKey.HomeFax]);
                        }
                #endregion

                        #region E-mail and IM
                // The null check guards all three slots. Each slot is filled on its own, so Email2
                // can be set while Email1 stays empty.
                if (EwsContact.EmailAddresses != null)
                {
                    // Email1
                    if (EwsContact.EmailAddresses.Contains(EmailAddressKey.EmailAddress1))
                    {
                        // When an entry has no address, its display name is used in its place.
                        MapiContact.ElectronicAddresses.Email1.EmailAddress = EwsContact.EmailAddresses[EmailAddressKey.EmailAddress1].Address != null ? EwsContact.EmailAddresses[EmailAddressKey.EmailAddress1].Address : EwsContact.EmailAddresses[EmailAddressKey.EmailAddress1].Name;
                    }
                    // Email2
                    if (EwsContact.EmailAddresses.Contains(EmailAddressKey.EmailAddress2))
                    {
                        // Same address-or-name fallback as Email1. If an entry has neither an
                        // Address nor a Name, the MAPI address becomes null.
                        MapiContact.ElectronicAddresses.Email2.EmailAddress = EwsContact.EmailAddresses[EmailAddressKey.EmailAddress2].Address != null ? EwsContact.EmailAddresses[EmailAddressKey.EmailAddress2].Address : EwsContact.EmailAddresses[EmailAddressKey.EmailAddress2].Name;
                    }
                    // Email3
                    if (EwsContact.EmailAddresses.Contains(EmailAddressKey.EmailAddress3))
                    {
                        // Third slot, with the same fallback. EWS has no further email keys, so a
                        // contact can give at most three addresses here.
                        MapiContact.ElectronicAddresses.Email3.EmailAddress = EwsContact.EmailAddresses[EmailAddressKey.EmailAddress3].Address != null ? EwsContact.EmailAddresses[EmailAddressKey.EmailAddress3].Address : EwsContact.EmailAddresses[EmailAddressKey.EmailAddress3].Name;
                    }
                }

                #endregion


                        #region Personal Info

                        
                    // Reading Birthday can throw when the property was not loaded. The failure is
                    // ignored, so the contact converts without it.
                    try
                    {
                        if (EwsContact.Birthday.HasValue)
                    {
                        MapiContact.Events.Birthday = EwsContact.Birthday.Value;
                    }
                }
                catch (Exception ex)
                {
                    

                }
                // The wedding anniversary has its own try. A failure while reading it does not
                // undo the birthday already set, and a birthday failure does not stop this step.
                try
                {
                        if (EwsContact.WeddingAnniversary.HasValue)
                        {
                            MapiContact.Events.WeddingAnniversary = EwsContact.WeddingAnniversary.Value;
                        }
                    }
                    catch (Exception ex)
                {
                    

                }

                #endregion


                        #region PhysicalAddress


                // Home, Business and Other addresses are each copied field by field, only when
                // their key is present. CountryOrRegion goes to Country, and State goes to
                // StateOrProvince.
                if (EwsContact.PhysicalAddresses != null)
                {
                    if (EwsContact.PhysicalAddresses.Contains(PhysicalAddressKey.Home))
                    {
                        MapiContact.PhysicalAddresses.HomeAddress.City = EwsContact.PhysicalAddresses[PhysicalAddressKey.Home].City;
                        MapiContact.PhysicalAddresses.HomeAddress.Country = EwsContact.PhysicalAddresses[PhysicalAddressKey.Home].CountryOrRegion;
                        MapiContact.PhysicalAddresses.HomeAddress.StateOrProvince = EwsContact.PhysicalAddresses[PhysicalAddressKey.Home].State;
                        MapiContact.PhysicalAddresses.HomeAddress.Street = EwsContact.PhysicalAddresses[PhysicalAddressKey.Home].Street;
                        MapiContact.PhysicalAddresses.HomeAddress.PostalCode = EwsContact.PhysicalAddresses[PhysicalAddressKey.Home].PostalCode;

                    }
                    // The EWS Business address becomes the MAPI WorkAddress. The five fields are
                    // copied in the same way as the home address.
                    if (EwsContact.PhysicalAddresses.Contains(PhysicalAddressKey.Business))
                    {

                        MapiContact.PhysicalAddresses.WorkAddress.City = EwsContact.PhysicalAddresses[PhysicalAddressKey.Business].City;
                        MapiContact.PhysicalAddresses.WorkAddress.Country = EwsContact.PhysicalAddresses[PhysicalAddressKey.Business].CountryOrRegion;
                        MapiContact.PhysicalAddresses.WorkAddress.StateOrProvince = EwsContact.PhysicalAddresses[PhysicalAddressKey.Business].State;
                        MapiContact.PhysicalAddresses.WorkAddress.Street = EwsContact.PhysicalAddresses[PhysicalAddressKey.Business].Street;
                        MapiContact.PhysicalAddresses.WorkAddress.PostalCode = EwsContact.PhysicalAddresses[PhysicalAddressKey.Business].PostalCode;
                    }

                    // The Other address fills OtherAddress. An address kind that is missing leaves
                    // its MAPI address object untouched.
                    if (EwsContact.PhysicalAddresses.Contains(PhysicalAddressKey.Other))
                    {
                        MapiContact.PhysicalAddresses.OtherAddress.City = EwsContact.PhysicalAddresses[PhysicalAddressKey.Other].City;
                        MapiContact.PhysicalAddresses.OtherAddress.Country = EwsContact.PhysicalAddresses[PhysicalAddressKey.Other].CountryOrRegion;
                        MapiContact.PhysicalAddresses.OtherAddress.StateOrProvince = EwsContact.PhysicalAddresses[PhysicalAddressKey.Other].State;
                        MapiContact.PhysicalAddresses.OtherAddress.Street = EwsContact.PhysicalAddresses[PhysicalAddressKey.Other].Street;
                        MapiContact.PhysicalAddresses.OtherAddress.PostalCode = EwsContact.PhysicalAddresses[PhysicalAddressKey.Other].PostalCode;
                    }

                }
                #endregion

                        // The first IM address is the only one with a MAPI field. The second and
                        // third are written to the unmapped text, for example
                        // "InstantMessagingAddress2 =user@im".
                        if (EwsContact.ImAddresses != null)
                {
                    if (EwsContact.ImAddresses.Contains(ImAddressKey.ImAddress1))
                    {
                        MapiContact.PersonalInfo.InstantMessagingAddress = EwsContact.ImAddresses[ImAddressKey.ImAddress1];
                    }
                    if (EwsContact.ImAddresses.Contains(ImAddressKey.ImAddress2))
                    {
                        UnMappProperties.AppendLine("InstantMessagingAddress2 =" + EwsContact.ImAddresses[ImAddressKey.ImAddress2]);
                    }
                    if (EwsContact.ImAddresses.Contains(ImAddressKey.ImAddress3))
                    {
                        UnMappProperties.AppendLine("InstantMessagingAddress3 =" + EwsContact.ImAddresses[ImAddressKey.ImAddress3]);
                    }
                }

                        // The business home page is stored in PersonalInfo.Html, and only when it
                        // is non-empty.
                        if (!string.IsNullOrEmpty(EwsContact.BusinessHomePage))
                        {
                            MapiContact.PersonalInfo.Html = EwsContact.BusinessHomePage;
                        }
                        // The notes start as the EWS body text. The unmapped-properties step below
                        // adds to this value, so this assignment must stay before that step.
                        MapiContact.PersonalInfo.Notes = EwsContact.Body.Text;
                        MapiContact.PersonalInfo.SpouseName = EwsContact.SpouseName;

                        // Children are copied only when there is at least one, so a contact
                        // without children leaves the MAPI array at its default.
                        if (EwsContact.Children.Count > 0)
                        {
                            MapiContact.PersonalInfo.Children = EwsContact.Children.ToArray();
                        }


                        if (EwsContact.Companies.Count > 0)
                        {
                            // ToString on a List prints its type name, not its entries.
                            UnMappProperties.AppendLine("Companies =" + EwsContact.Companies.ToList()?.ToString());
                        }
                        MapiContact.Categories = EwsContact.Categories.ToArray();
                        



                        // The notes keep the original body, followed by a separator line and the
                        // unmapped name=value lines.
                        if (UnMappProperties?.Length>0)
                        {
                            // Worked example: a body of "Call Monday" with one unmapped line
                            // "OtherFax =123" gives notes "Call Monday", a newline, the dashed
                            // line, " Missing Properties ", a blank line, then "OtherFax =123".
                            string NewLine = Environment.NewLine;
                            MapiContact.PersonalInfo.Notes = MapiContact.PersonalInfo.Notes + NewLine +
                                "--------------------------------" + NewLine +
                                " Missing Properties " + NewLine + NewLine +
                                UnMappProperties?.ToString();
                        }
                if (SourceContactItem.Photobytes != null)
                {
                    // The photo bytes are tagged as JPEG whatever their actual format.
                    MapiContact.Photo = new MapiContactPhoto(SourceContactItem.Photobytes, MapiContactPhotoImageFormat.Jpeg);
                }
                // The parent ID is kept only when the parent folder is among the converted
                // folders. Otherwise the contact has no parent.
                PrinoVex.Web.DataProvider.Model.Resource.Folder folder = converterParam.Folders.FirstOrDefault(f => f.SourceID == SourceContactItem.ParentItemID);

                //For Creation Time
                //Time needs to set with byte structure, so this method is used.
                MapiProperty creationDate = new MapiProperty(MapiPropertyTag.PR_CREATION_TIME, convertDateTime(SourceContactItem.ItemDateTime));
                // Writes the creation-time property onto the contact before it is wrapped, so the
                // value is already part of the MapiContact that ContactItem receives.
                MapiContact.SetProperty(creationDate);

                // The wrapper is created only after all fields are set. The folder looked up
                // earlier decides the parent: null when the parent is not among
                // converterParam.Folders, otherwise the source parent ID unchanged.
                ContactItem = new ContactItem(converterParam.DestinationEmailID, MapiContact);
                ContactItem.ParentItemID = folder == null ? null : SourceContactItem.ParentItemID;
                ContactItem.ItemDateTime = SourceContactItem.ItemDateTime;
                ContactItem.ItemName = SourceContactItem.ItemName;

            }
            catch (Exception exe)
            {
                // Every failure is wrapped as a conversion error, whatever its cause.
                throw new ConvertException("Error convert folder item", new Error(ErrorCode.CONVERSION_ERROR, exe));
            }
            // On a normal return ContactItem is always set, because every failure inside the try
            // ends in a thrown ConvertException.
            return ContactItem;
        }
        //Conert System DateTime objct to .Net Byte DateTime format for PST
        private static byte[] convertDateTime(DateTime t)
        {
            // ToFileTime treats a DateTime of Unspecified kind as local time and converts it to
            // UTC ticks since 1601. A date before 1601 UTC throws, which the caller's catch turns
            // into a ConvertException.
            long time = t.ToFileTime();

            // Packs the FILETIME as eight bytes, least significant first (little-endian), as the
            // PR_CREATION_TIME property value expects. Example: 0x01D2A3B4C5D6E7F8 becomes F8 E7
            // D6 C5 B4 A3 D2 01.
            return new byte[]
                        {
                        (byte)(time & 0xFF),
                        (byte)((time >> 8) & 0xFF),
                        (byte)((time >> 0x10) & 0xFF),
                        (byte)((time >> 0x18) & 0xFF),
                        (byte)((time >> 0x20) & 0xFF),
                        (byte)((time >> 0x28) & 0xFF),
                        (byte)((time >> 0x30) & 0xFF),
                        (byte)((time >> 0x38) & 0xFF)
                        };
        }
        /// <summary>
        /// Expects SourceCalendarItem.Item to hold an EWS Appointment. Failures in time zones,
        /// recurrence patterns and oversized attachments are collected and attached as warnings
        /// rather than thrown. Anything else, such as a wrong item type or a missing organizer,
        /// becomes a ConvertException from the outer catch.
        /// </summary>
        public override CalendarItem Convert(CalendarItem SourceCalendarItem, ConverterParam converterParam)
        {
            // Despite its name, this list gathers every non-fatal problem. That covers time zone
            // errors, recurrence helper errors and oversized attachments, and all of them reach
            // the item through Helper.AddWarningErrortoItem.
            List<Error> RecurrenceError = new List<Error>();
            MapiCalendar MapiCalendar = null;

            // The start and end MAPI zone rules and their system TimeZoneInfo objects are filled
            // by GetMapiCalendarTimeZonInfo. The start pair is reused later for the recurrence
            // clip start and the recurrence time zone.
            Aspose.Email.Mapi.MapiCalendarTimeZoneInfo mapiStartCalendarTimeZoneInfoObj = null;
            Aspose.Email.Mapi.MapiCalendarTimeZoneInfo mapiEndCalendarTimeZoneInfoObj = null;
            TimeZoneInfo DestinationTimeZoneInfoStart = null;
            TimeZoneInfo DestinationTimeZoneInfoEnd = null;
            CalendarItem calendarItem = null;

            // Placeholder values. Both are replaced with the UTC start and end from EWS before
            // anything reads them.
            DateTime startDateTime=DateTime.MinValue;
            DateTime endDateTime=DateTime.MaxValue;
            try
            {
                Microsoft.Exchange.WebServices.Data.Appointment EwsCalendar = (Microsoft.Exchange.WebServices.Data.Appointment)SourceCalendarItem.Item;

                // Recipients are gathered in one collection: required attendees become TO,
                // optional attendees CC, and resources BCC. The order in the collection follows
                // these three loops.
                MapiRecipientCollection MapiRecipientCollection = new MapiRecipientCollection();
                if (EwsCalendar.RequiredAttendees != null)
                {
                    foreach (Attendee Attendee in EwsCalendar.RequiredAttendees)
                    {
                        MapiRecipientType MapiRecipientType = new MapiRecipientType();
                        MapiRecipientType = MapiRecipientType.MAPI_TO;
                        // When an attendee has no address, its display name is used as both the
                        // address and the name, so the recipient is still kept.
                        if (!string.IsNullOrEmpty(Attendee.Address))
                        {
                            MapiRecipientCollection.Add(Attendee.Address, Attendee.Name, MapiRecipientType);
                        }
                        else
                        {
                            MapiRecipientCollection.Add(Attendee.Name, Attendee.Name, MapiRecipientType);
                        }
                    }
                }


                // Optional attendees are added as CC recipients, with the same address-or-name
                // fallback as required attendees.
                if (EwsCalendar.OptionalAttendees.Count() > 0)
                {
                    foreach (Attendee Attendee in EwsCalendar.OptionalAttendees)
                    {
                        MapiRecipientType MapiRecipientType = new MapiRecipientType();
                        MapiRecipientType = MapiRecipientType.MAPI_CC;
                        if (!string.IsNullOrEmpty(Attendee.Address))
                        {
                            MapiRecipientCollection.Add(Attendee.Address, Attendee.Name, MapiRecipientType);
                        }
                        else
                        {
                            MapiRecipientCollection.Add(Attendee.Name, Attendee.Name, MapiRecipientType);
                        }
                    }
                }

                // Resources are added as BCC recipients. The blank-address fallback is the same as
                // in the loops above.
                if (EwsCalendar.Resources != null)
                {
                    foreach (Attendee Attendee in EwsCalendar.Resources)
                    {
                        if (!string.IsNullOrEmpty(Attendee.Address))
                        {
                            MapiRecipientCollection.Add(Attendee.Address, Attendee.Name, MapiRecipientType.MAPI_BCC);
                        }
                        else
                        {
                            MapiRecipientCollection.Add(Attendee.Name, Attendee.Name, MapiRecipientType.MAPI_BCC);
                        }
                    }
                }

                // Start and end are stored in UTC. Later time zone and clip calculations assume
                // UTC input.
                startDateTime = System.Convert.ToDateTime(EwsCalendar.Start).ToUniversalTime();
                endDateTime = System.Convert.ToDateTime(EwsCalendar.End).ToUniversalTime();
                // The item name is passed to the constructor, and Subject is then assigned from
                // EWS a few steps later, so the EWS subject is the one that remains on the
                // calendar.
                MapiCalendar = new MapiCalendar(EwsCalendar.Location, SourceCalendarItem
                                .ItemName, null, startDateTime, endDateTime, EwsCalendar.Organizer.Address, MapiRecipientCollection);
                if (EwsCalendar.Categories != null)
                {
                    MapiCalendar.Categories = EwsCalendar.Categories.ToArray();
                }


                MapiCalendar.Subject = EwsCalendar.Subject;
                // IsAllDay controls two later steps: the end is pulled back by one millisecond,
                // and the time zone block is skipped.
                MapiCalendar.IsAllDay = EwsCalendar.IsAllDayEvent;
                // All-day ends are pulled back by one millisecond, so an event ending at midnight
                // stays on its own last day. Example: 2 Jan 00:00 becomes 1 Jan 23:59:59.999.
                if (MapiCalendar.IsAllDay)
                    MapiCalendar.EndDate = endDateTime.AddMilliseconds(-1);

                // Each named EWS status maps to the MAPI status of the same meaning. A status with
                // no case leaves BusyStatus at its default.
                switch (EwsCalendar.LegacyFreeBusyStatus)
                {

                    case LegacyFreeBusyStatus.Free:
                        MapiCalendar.BusyStatus = MapiCalendarBusyStatus.Free;
                        break;
                    case LegacyFreeBusyStatus.OOF:
                        MapiCalendar.BusyStatus = MapiCalendarBusyStatus.OutOfOffice;
                        break;
                    case LegacyFreeBusyStatus.Tentative:
                        MapiCalendar.BusyStatus = MapiCalendarBusyStatus.Tentative;
                        break;
                    case LegacyFreeBusyStatus.Busy:
                        MapiCalendar.BusyStatus = MapiCalendarBusyStatus.Busy;
                        break;
                    case LegacyFreeBusyStatus.WorkingElsewhere:
                        MapiCalendar.BusyStatus = MapiCalendarBusyStatus.WorkingElsewhere;
                        break;
                    case LegacyFreeBusyStatus.NoData:
                        // NoData has no named counterpart, so its numeric value is cast straight
                        // across to the MAPI enum.
                        MapiCalendar.BusyStatus = (MapiCalendarBusyStatus)EwsCalendar.LegacyFreeBusyStatus;
                        break;
                }

                // Normal becomes None, and the three other levels keep their names. Any other
                // value leaves Sensitivity at its default.
                switch (EwsCalendar.Sensitivity)
                {
                    case Microsoft.Exchange.WebServices.Data.Sensitivity.Confidential:
                        MapiCalendar.Sensitivity = Aspose.Email.Storage.Pst.MapiSensitivity.Confidential;
                        break;
                    case Microsoft.Exchange.WebServices.Data.Sensitivity.Normal:
                        MapiCalendar.Sensitivity = Aspose.Email.Storage.Pst.MapiSensitivity.None;
                        break;
                    case Microsoft.Exchange.WebServices.Data.Sensitivity.Personal:
                        MapiCalendar.Sensitivity = Aspose.Email.Storage.Pst.MapiSensitivity.Personal;
                        break;
                    case Microsoft.Exchange.WebServices.Data.Sensitivity.Private:
                        MapiCalendar.Sensitivity = Aspose.Email.Storage.Pst.MapiSensitivity.Private;
                        break;
                    default:
                        break;

                }

                // The body is copied only when text is present. The body type is matched by its
                // enum name, so only "HTML" and "Text" set content; any other type leaves the body
                // empty.
                if ((EwsCalendar.Body != null) && ((EwsCalendar.Body.Text != null)))
                {
                    switch (EwsCalendar.Body.BodyType.ToString())
                    {
                        case "HTML":
                            MapiCalendar.SetBodyContent(EwsCalendar.Body.Text, BodyContentType.Html);
                            break;
                        case "Text":
                            MapiCalendar.SetBodyContent(EwsCalendar.Body.Text, BodyContentType.PlainText);
                            break;
                        default:
                            break;
                    }

                }
                MapiCalendar.Categories = EwsCalendar.Categories.ToArray();
                #region TimeZone

                // Time zones are written only for timed events. For an all-day event
                // DestinationTimeZoneInfoStart stays null, so the recurrence clip start later uses
                // the plain UTC start and no recurrence time zone is set.
                if (!MapiCalendar.IsAllDay)
                {
                    // The daylight and standard rules are shared by the start and end time zone
                    // info objects.
                    var daylightTransitionTime = new MapiCalendarTimeZoneRule()
                    {
                        Hour = 0x2,
                        Milliseconds = 0,
                        Minute = 0,
                        Month = 0x3,
                        Seconds = 0,
                        Year = 0,
                        DayOfWeek = DayOfWeek.Sunday,
                        Position = DayPosition.Fifth
                    };

                    var standardTransitionTime = new MapiCalendarTimeZoneRule()
                    {
                        Hour = 0x2,
                        Milliseconds = 0,
                        Minute = 0,
                        Month = 0x1,
                        Seconds = 0,
                        Year = 0,
                        DayOfWeek = DayOfWeek.Sunday,
                        Position = DayPosition.Fifth
                    };
                    // One try covers both zones, so a failure while resolving the start zone also
                    // skips the end zone. The single error then recorded covers both.
                    try
                    { 
                        // When EWS gives no display name for the zone, the item's own TimeZone
                        // string is used. That string must match a system zone display name
                        // exactly.
                        string sourceTimezone = (EwsCalendar.StartTimeZone.DisplayName == null) ? SourceCalendarItem.TimeZone : EwsCalendar.StartTimeZone.DisplayName;
                        // A null name, meaning neither EWS nor the item gave one, leaves the start
                        // time zone unset without recording any error.
                        if (sourceTimezone != null)
                        {
                            // Through its ref argument, this call sets
                            // DestinationTimeZoneInfoStart, whose Id becomes the KeyName on the
                            // next line. The returned rule object is the only rule added to the
                            // zone.
                            mapiStartCalendarTimeZoneInfoObj = GetMapiCalendarTimeZonInfo(mapiStartCalendarTimeZoneInfoObj, sourceTimezone, ref DestinationTimeZoneInfoStart, daylightTransitionTime, standardTransitionTime);
                            var mapiCalendarTimeZone = new MapiCalendarTimeZone();
                            mapiCalendarTimeZone.KeyName = DestinationTimeZoneInfoStart.Id;
                            mapiCalendarTimeZone.TimeZoneRules.Add(mapiStartCalendarTimeZoneInfoObj);
                            MapiCalendar.StartDateTimeZone = mapiCalendarTimeZone;
                        }
                        // The end zone is resolved separately from the start zone and can differ
                        // from it, for example for a flight that leaves in one zone and lands in
                        // another.
                        string endTimezone = (EwsCalendar.EndTimeZone.DisplayName == null) ? SourceCalendarItem.TimeZone : EwsCalendar.EndTimeZone.DisplayName;
                        if (endTimezone != null)
                        {
                            mapiEndCalendarTimeZoneInfoObj = GetMapiCalendarTimeZonInfo(mapiEndCalendarTimeZoneInfoObj, endTimezone, ref DestinationTimeZoneInfoEnd, daylightTransitionTime, standardTransitionTime);
                            var mapiCalendarTimeZone = new MapiCalendarTimeZone();
                            mapiCalendarTimeZone.KeyName = DestinationTimeZoneInfoEnd.Id;
                            mapiCalendarTimeZone.TimeZoneRules.Add(mapiEndCalendarTimeZoneInfoObj);
                            MapiCalendar.EndDateTimeZone = mapiCalendarTimeZone;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is recorded and conversion goes on. The appointment keeps its
                        // UTC times, with no zone for the part that failed.
                        RecurrenceError.Add(new Error(ErrorCode.OTHER_ERROR, new ProviderException("Error in TimeZone", new Error(ErrorCode.OTHER_ERROR, ex))));
                    }
                }
                #endregion
               
                // ReminderDelta is the number of minutes before the start, so a 15-minute EWS
                // reminder stays 15. If the reminder is set but the minutes are null, ReminderSet
                // is not assigned.
                if(EwsCalendar.IsReminderSet)
                {
                    var ReminderMinutesBeforeStart = EwsCalendar.ReminderMinutesBeforeStart;
                    if (ReminderMinutesBeforeStart != null)
                    {
                        MapiCalendar.ReminderDelta = System.Convert.ToInt32(ReminderMinutesBeforeStart);
                        MapiCalendar.ReminderSet = true;
                    }
                }
                else
                {
                    MapiCalendar.ReminderSet = false;
                }

                // Recurrence is built only when EWS has one. Without it the calendar is a single
                // occurrence, and none of the helpers run.
                if (EwsCalendar.Recurrence != null)
                {
                    var recurrence = new MapiCalendarEventRecurrence();
                    // Stays the plain UTC start when no start zone was resolved, for example for
                    // all-day events or after a time zone failure.
                    DateTime clipStart = DateTime.MinValue;
                    if (DestinationTimeZoneInfoStart != null)
                    {
                        // The clip start is the UTC start moved by the zone's base offset only.
                        // Daylight saving is not applied. Example: 14:00 UTC with a base offset of
                        // +05:30 gives 19:30.
                        clipStart = startDateTime.AddHours(DestinationTimeZoneInfoStart.BaseUtcOffset.Hours);
                        clipStart = clipStart.AddMinutes(DestinationTimeZoneInfoStart.BaseUtcOffset.Minutes);
                    }
                    else
                    {
                        clipStart = startDateTime;
                    }
                    recurrence.ClipStart = clipStart;
                    // The pattern is chosen from the type name after '+', as in
                    // "Recurrence+WeeklyPattern". This relies on ToString returning the nested
                    // type's full name. An unmatched name leaves only the clip start set.
                    List<Error> TimeZoneError = RecurrenceError;
                    switch (EwsCalendar.Recurrence.ToString().Split('+')[1])
                    {
                        case "DailyPattern":
                            // Recurance runs first because it builds the end type and occurrence
                            // count that each pattern helper then copies from
                            // Destrecurrence.RecurrencePattern. Swapping the order would leave
                            // those fields unset or stale.
                            Recurance(EwsCalendar.Recurrence, startDateTime, ref recurrence);
                            Recuurance_DAILY(EwsCalendar.Recurrence, startDateTime, ref recurrence);
                            // For all-day daily series the clip end is cut to midnight. For
                            // example, 10 Mar 15:00 becomes 10 Mar 00:00, while a value already at
                            // midnight stays the same.
                            if (EwsCalendar.IsAllDayEvent)
                            {
                                recurrence.ClipEnd = recurrence.ClipEnd.Date;
                            }
                            // The daily helper has no error list of its own, so an exception there
                            // reaches the outer catch and fails the whole item.
                            break;
                        case "WeeklyPattern":
                            Recurance(EwsCalendar.Recurrence, startDateTime, ref recurrence);
                            // Each pattern helper assigns a fresh list to RecurrenceError through
                            // its out parameter; the time zone errors recorded before are put
                            // back at its head after the switch.
                            Recuurance_WEEKLY(EwsCalendar.Recurrence, ref recurrence, startDateTime, out RecurrenceError);
                            break;
                        case "MonthlyPattern":
                            Recurance(EwsCalendar.Recurrence, startDateTime, ref recurrence);
                            Recuurance_MONTHLY(EwsCalendar.Recurrence, ref recurrence, startDateTime, out RecurrenceError);
                            break;
                        case "RelativeMonthlyPattern":
                            Recurance(EwsCalendar.Recurrence, startDateTime, ref recurrence);
                            Recuurance_RelativeMonthly(EwsCalendar.Recurrence, ref recurrence, startDateTime, out RecurrenceError);
                            break;
                        case "RelativeYearlyPattern":
                            Recurance(EwsCalendar.Recurrence, startDateTime, ref recurrence);
                            Recuurance_RelativeYearly(EwsCalendar.Recurrence, ref recurrence, startDateTime, out RecurrenceError);
                            break;
                        case "YearlyPattern":
                            Recurance(EwsCalendar.Recurrence, startDateTime, ref recurrence);
                            Recuurance_YEARLY(EwsCalendar.Recurrence, ref recurrence, startDateTime, out RecurrenceError);
                            break;
                    }
                    // This compares references. It is true only when a helper replaced the list,
                    // so for daily patterns, or when no case matched, the time zone errors are not
                    // inserted a second time.
                    if (RecurrenceError != TimeZoneError)
                        RecurrenceError.InsertRange(0, TimeZoneError);
                    // The recurrence uses the start zone's Id and rule. When no start zone was
                    // resolved, TimeZoneStruct is left unset.
                    if (DestinationTimeZoneInfoStart != null)
                    {
                        recurrence.TimeZoneStruct = new MapiCalendarTimeZone();
                        recurrence.TimeZoneStruct.KeyName = DestinationTimeZoneInfoStart.Id;
                        recurrence.TimeZoneStruct.TimeZoneRules.Add(mapiStartCalendarTimeZoneInfoObj);
                    }
                    MapiCalendar.Recurrence = recurrence;



                }
                // The result wraps the finished MapiCalendar for
                // converterParam.DestinationEmailID. HasAttachments comes from EWS whether or not
                // any file is copied below.
                calendarItem = new CalendarItem(converterParam.DestinationEmailID, MapiCalendar);
                calendarItem.HasAttachments = EwsCalendar.HasAttachments;
                calendarItem.ItemName = SourceCalendarItem.ItemName;
                // Attachments are copied only when the new item's Attachments is already non-null.
                // The list is then replaced with an empty one, and files go onto MapiCalendar
                // instead.
                if (calendarItem.Attachments != null && EwsCalendar.Attachments.Count > 0)
                {
                    calendarItem.Attachments = new List<DocumentItem>();
                    List<MapiAttachment> objItemAttachmentCollection = new List<MapiAttachment>();
                    for (int i = 0; i < EwsCalendar.Attachments.Count; i++)
                    {
                        // Only file attachments are copied. Item attachments are skipped without
                        // any error.
                        if (EwsCalendar.Attachments[i].GetType().Name == "FileAttachment")
                        {
                            // The cast is safe here because the type name was checked just above.
                            // The null checks skip attachments whose content or name was not
                            // loaded.
                            FileAttachment oFileAttachment = (FileAttachment)EwsCalendar.Attachments[i];
                            if (oFileAttachment != null && oFileAttachment.Content != null && oFileAttachment.Name != null)
                            {
                                // Files of 4 MiB (4,194,304 bytes) or more are not attached. An
                                // error is recorded instead.
                                if (oFileAttachment.Content.Length < 4194304)
                                {
                                    MapiCalendar.Attachments.Add(oFileAttachment.Name, oFileAttachment.Content);
                                }
                                else
                                {
                                    RecurrenceError.Add(new Error(ErrorCode.OTHER_ERROR, new ProviderException("Over Size Attachment", new Error(ErrorCode.OTHER_ERROR, new Exception("Over Size Attachment")))));
                                }
                            }
                        }

                    }

                }


                // Unlike the contact path, the parent ID is copied without being checked against
                // converterParam.Folders.
                calendarItem.ParentItemID = SourceCalendarItem.ParentItemID;
                // Every collected non-fatal error is handed over here, after the attachments, so
                // oversize errors are included as well.
                Helper.AddWarningErrortoItem(calendarItem, RecurrenceError);

            }
            catch (Exception exe)
            {
                // Wraps any remaining failure in one conversion error and discards the partly
                // built calendar.
                throw new ConvertException("Error convert Calendar item", new Error(ErrorCode.CONVERSION_ERROR, exe));
            }
            return calendarItem;
        }
        /// <summary>
        /// Works out only the end settings shared by all pattern types. It stores them on a
        /// placeholder daily pattern, which the pattern helper then reads and replaces. It also
        /// sets ClipEnd when the series has an end date; with no end date, ClipEnd keeps its
        /// default.
        /// </summary>
        private void Recurance(Microsoft.Exchange.WebServices.Data.Recurrence recPattern, DateTime StartDate, ref Aspose.Email.Mapi.MapiCalendarEventRecurrence Destrecurrence)
        {
            MapiCalendarDailyRecurrencePattern calendarPattern = new MapiCalendarDailyRecurrencePattern();
            // The count is taken from the EWS series. It sets the end type to
            // EndAfterNOccurrences, which an end date below can still replace.
            if (recPattern.NumberOfOccurrences.HasValue)
            {
                calendarPattern.OccurrenceCount = (UInt32)(recPattern.NumberOfOccurrences.Value);
                // The occurrence count is capped at 999. A series of 1500 occurrences is written
                // as 999.
                if (calendarPattern.OccurrenceCount > 999)
                    calendarPattern.OccurrenceCount = 999;
                calendarPattern.EndType = MapiCalendarRecurrenceEndType.EndAfterNOccurrences;
            }
            // When an end date exists, EndAfterDate replaces any EndAfterNOccurrences set above.
            // The occurrence count is kept all the same.
            if (recPattern.EndDate.HasValue)
            {
                DateTime enddate = new DateTime();
                enddate = recPattern.EndDate.Value;
                // One day is added to the series end date, so the last day is included when
                // ClipEnd is compared as a date and time. Both branches below assign the same
                // value.
                enddate=enddate.AddDays(1);
                // The end date wins over a count. A series with both keeps its count while ending
                // by date.
                calendarPattern.EndType = MapiCalendarRecurrenceEndType.EndAfterDate;
                if (Destrecurrence.ClipStart > enddate)
                {
                    Destrecurrence.ClipEnd = enddate;
                }
                else
                {
                    Destrecurrence.ClipEnd = enddate;
                }
            }
            else
            {
                // With no end date the series never ends, even if a count was set above. In that
                // case ClipEnd keeps its default value.
                calendarPattern.EndType = MapiCalendarRecurrenceEndType.NeverEnd;
            }

            // The placeholder pattern is stored so that the pattern helper can copy its EndType
            // and OccurrenceCount before replacing it.
            Destrecurrence.RecurrencePattern = calendarPattern;
        }
        /// <summary>
        /// Replaces the placeholder with a day pattern. The interval becomes the period, so a
        /// series every 3 days gives Period 3. The start date comes from the EWS recurrence's
        /// StartDate, not from the item start.
        /// </summary>
        private void Recuurance_DAILY(Microsoft.Exchange.WebServices.Data.Recurrence recPattern, DateTime StartDate, ref Aspose.Email.Mapi.MapiCalendarEventRecurrence Destrecurrence)
        {
            
            var calendarPattern = new MapiCalendarDailyRecurrencePattern();
            calendarPattern.PatternType = MapiCalendarRecurrencePatternType.Day;
            calendarPattern.EndType = Destrecurrence.RecurrencePattern.EndType;
            calendarPattern.OccurrenceCount = Destrecurrence.RecurrencePattern.OccurrenceCount;
            calendarPattern.StartDate = recPattern.StartDate;

            calendarPattern.Period = (uint)((Microsoft.Exchange.WebServices.Data.Recurrence.DailyPattern)recPattern).Interval;
            Destrecurrence.RecurrencePattern = calendarPattern;
        }
        /// <summary>
        /// The out list is always a new one. Failures are recorded in it and not thrown, so the
        /// placeholder daily pattern from Recurance stays in place and the item still converts.
        /// </summary>
        private void Recuurance_WEEKLY(Microsoft.Exchange.WebServices.Data.Recurrence recPattern, ref Aspose.Email.Mapi.MapiCalendarEventRecurrence Destrecurrence, DateTime StartDate, out List<Error> RecurrenceError)
        {
            RecurrenceError = new List<Error>();
            try
            {
                MapiCalendarWeeklyRecurrencePattern calendarDetailsPattern = new MapiCalendarWeeklyRecurrencePattern();
                calendarDetailsPattern.PatternType = MapiCalendarRecurrencePatternType.Week;
                calendarDetailsPattern.Period = (uint)((Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern)recPattern).Interval;
                List<DayOfTheWeek> SelectedWeek = new List<DayOfTheWeek>();
                // The selected days are copied into a list so they can be combined into one flag
                // value below.
                foreach (DayOfTheWeek week in ((Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern)recPattern).DaysOfTheWeek)
                {
                    SelectedWeek.Add(week);
                }

                calendarDetailsPattern.EndType = Destrecurrence.RecurrencePattern.EndType;
                calendarDetailsPattern.OccurrenceCount = Destrecurrence.RecurrencePattern.OccurrenceCount;
                // Combines the days into a flag set. For example, Monday and Wednesday give the
                // Monday and Wednesday flags ORed together.
                calendarDetailsPattern.DayOfWeek = GetMultipleWeekDetails(SelectedWeek);

                // The week start day is taken over from the EWS pattern, with Sunday used if no
                // case matches.
                calendarDetailsPattern.WeekStartDay = SetFirstDayOfWeek(((Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern)recPattern).FirstDayOfWeek);
                calendarDetailsPattern.StartDate = recPattern.StartDate;
                Destrecurrence.RecurrencePattern = calendarDetailsPattern;
            }
            catch (Exception ex)
            {
                RecurrenceError.Add(new Error(ErrorCode.OTHER_ERROR, new ProviderException("Error in Recurrence", new Error(ErrorCode.OTHER_ERROR, ex))));
            }
        }
        /// <summary>
        /// A monthly pattern keeps its interval and day number. For example, the 15th of every 2
        /// months gives Day 15 and Period 2.
        /// </summary>
        private void Recuurance_MONTHLY(Microsoft.Exchange.WebServices.Data.Recurrence recPattern, ref Aspose.Email.Mapi.MapiCalendarEventRecurrence Destrecurrence, DateTime StartDate, out List<Error> RecurrenceError)
        {
            RecurrenceError = new List<Error>();
            try
            {
                var mapiCalendarPattern = new MapiCalendarMonthlyRecurrencePattern();
                mapiCalendarPattern.PatternType = MapiCalendarRecurrencePatternType.Month;
                mapiCalendarPattern.Period = (uint)((Microsoft.Exchange.WebServices.Data.Recurrence.MonthlyPattern)recPattern).Interval;
                mapiCalendarPattern.Day = (uint)((Microsoft.Exchange.WebServices.Data.Recurrence.MonthlyPattern)recPattern).DayOfMonth;
                mapiCalendarPattern.EndType = Destrecurrence.RecurrencePattern.EndType;
                mapiCalendarPattern.OccurrenceCount = Destrecurrence.RecurrencePattern.OccurrenceCount;
                mapiCalendarPattern.StartDate = recPattern.StartDate;

                Destrecurrence.RecurrencePattern = mapiCalendarPattern;
            }
            catch (Exception ex)
            {
                RecurrenceError.Add(new Error(ErrorCode.OTHER_ERROR, new ProviderException("Error in Recurrence", new Error(ErrorCode.OTHER_ERROR, ex))));
            }
        }
        /// <summary>
        /// Describes patterns such as "second Tuesday of every month". The single day becomes one
        /// flag, and the index becomes Position Second, with Period taken from the interval.
        /// </summary>
        private void Recuurance_RelativeMonthly(Microsoft.Exchange.WebServices.Data.Recurrence recPattern, ref Aspose.Email.Mapi.MapiCalendarEventRecurrence Destrecurrence, DateTime StartDate, out List<Error> RecurrenceError)
        {
            RecurrenceError = new List<Error>();

            try
            {
                MapiCalendarMonthlyNthRecurrencePattern MAPImonthlyNthRecurrencePattern = new MapiCalendarMonthlyNthRecurrencePattern();
                MAPImonthlyNthRecurrencePattern.PatternType = MapiCalendarRecurrencePatternType.MonthNth;
                MAPImonthlyNthRecurrencePattern.Period = (uint)((Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern)recPattern).Interval;
                var DayOfTheWeek = ((Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern)recPattern).DayOfTheWeek;
                List<DayOfTheWeek> SelectedWeek = new List<DayOfTheWeek>();
                SelectedWeek.Add(((Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern)recPattern).DayOfTheWeek);
                MAPImonthlyNthRecurrencePattern.DayOfWeek = GetMultipleWeekDetails(SelectedWeek);

                var DayOfTheWeekIndex = ((Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern)recPattern).DayOfTheWeekIndex;
                // The EWS index is mapped through getWeekIndex, so Last becomes Fifth and any
                // other unmatched value becomes None.
                MAPImonthlyNthRecurrencePattern.Position = getWeekIndex(((Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern)recPattern).DayOfTheWeekIndex);
                MAPImonthlyNthRecurrencePattern.StartDate = ((Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern)recPattern).StartDate;

                MAPImonthlyNthRecurrencePattern.EndType = Destrecurrence.RecurrencePattern.EndType;
                MAPImonthlyNthRecurrencePattern.OccurrenceCount = Destrecurrence.RecurrencePattern.OccurrenceCount;
                Destrecurrence.RecurrencePattern = MAPImonthlyNthRecurrencePattern;
            }
            catch (Exception ex)
            {
                RecurrenceError.Add(new Error(ErrorCode.OTHER_ERROR, new ProviderException("Error in Recurrence", new Error(ErrorCode.OTHER_ERROR, ex))));
            }
        }
        /// <summary>
        /// Uses the same MonthNth shape as the relative monthly pattern, with a fixed period of 12.
        /// It also sets an explicit end date from the EWS pattern.
        /// </summary>
        private void Recuurance_RelativeYearly(Microsoft.Exchange.WebServices.Data.Recurrence recPattern, ref Aspose.Email.Mapi.MapiCalendarEventRecurrence Destrecurrence, DateTime StartDate, out List<Error> RecurrenceError)
        {
            RecurrenceError = new List<Error>();
            try
            {
                MapiCalendarMonthlyNthRecurrencePattern MAPImonthlyNthRecurrencePattern = new MapiCalendarMonthlyNthRecurrencePattern();
                MAPImonthlyNthRecurrencePattern.PatternType = MapiCalendarRecurrencePatternType.MonthNth;
                // A yearly relative pattern is written as a MonthNth pattern repeating every 12
                // months.
                MAPImonthlyNthRecurrencePattern.Period = 12;
                var DayOfTheWeek = ((Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern)recPattern).DayOfTheWeek;
                List<DayOfTheWeek> SelectedWeek = new List<DayOfTheWeek>();
                SelectedWeek.Add(((Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern)recPattern).DayOfTheWeek);
                MAPImonthlyNthRecurrencePattern.DayOfWeek = GetMultipleWeekDetails(SelectedWeek);

                var DayOfTheWeekIndex = ((Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern)recPattern).DayOfTheWeekIndex;
                MAPImonthlyNthRecurrencePattern.Position = getWeekIndex(((Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern)recPattern).DayOfTheWeekIndex);
                MAPImonthlyNthRecurrencePattern.StartDate = ((Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern)recPattern).StartDate;
                // The cast throws when the series has no end date. The catch then records a
                // recurrence error, and the pattern from Recurance is left in place.
                MAPImonthlyNthRecurrencePattern.EndDate = (DateTime)((Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern)recPattern).EndDate;

                MAPImonthlyNthRecurrencePattern.EndType = Destrecurrence.RecurrencePattern.EndType;
                MAPImonthlyNthRecurrencePattern.OccurrenceCount = Destrecurrence.RecurrencePattern.OccurrenceCount;
                Destrecurrence.RecurrencePattern = MAPImonthlyNthRecurrencePattern;
            }
            catch (Exception ex)
            {
                RecurrenceError.Add(new Error(ErrorCode.OTHER_ERROR, new ProviderException("Error in Recurrence", new Error(ErrorCode.OTHER_ERROR, ex))));
            }
        }
        /// <summary>
        /// Maps the EWS week index to a MAPI position. First to Fourth keep their names, and any
        /// value without a case returns None.
        /// </summary>
        private DayPosition getWeekIndex(DayOfTheWeekIndex DayOfTheWeekIndex)
        {
            DayPosition dayIndex = DayPosition.None;
            switch (DayOfTheWeekIndex)
            {
                case DayOfTheWeekIndex.First:
                    dayIndex = DayPosition.First;
                    break;
                case DayOfTheWeekIndex.Second:
                    dayIndex = DayPosition.Second;
                    break;
                case DayOfTheWeekIndex.Third:
                    dayIndex = DayPosition.Third;
                    break;
                case DayOfTheWeekIndex.Fourth:
                    dayIndex = DayPosition.Fourth;
                    break;
                case DayOfTheWeekIndex.Last:
                    // Last is mapped to Fifth, which stands for the last occurrence in the month.
                    dayIndex = DayPosition.Fifth;
                    break;
                default:
                    break;
            }
            return dayIndex;
        }
        /// <summary>
        /// Builds a Month pattern with Period 12 and Position First, and copies the end type and
        /// count from the placeholder. A failure is recorded in the new out list, and the
        /// placeholder pattern is kept.
        /// </summary>
        private void Recuurance_YEARLY(Microsoft.Exchange.WebServices.Data.Recurrence recPattern, ref Aspose.Email.Mapi.MapiCalendarEventRecurrence Destrecurrence, DateTime StartDateTime, out List<Error> RecurrenceError)
        {
            RecurrenceError = new List<Error>();
            try
            {
                var calendarDetailsPattern = new MapiCalendarMonthlyRecurrencePattern();
                calendarDetailsPattern.PatternType = MapiCalendarRecurrencePatternType.Month;
                if (((Microsoft.Exchange.WebServices.Data.Recurrence.YearlyPattern)recPattern).DayOfMonth > 0)
                {
                    // For example, a series on the 25th each year gives Day 25.
                    calendarDetailsPattern.Day = (uint)((Microsoft.Exchange.WebServices.Data.Recurrence.YearlyPattern)recPattern).DayOfMonth;
                }

                calendarDetailsPattern.EndType = Destrecurrence.RecurrencePattern.EndType;
                calendarDetailsPattern.OccurrenceCount = Destrecurrence.RecurrencePattern.OccurrenceCount;
                calendarDetailsPattern.Period = 12;
                // A yearly pattern becomes a monthly pattern with a period of 12. When DayOfMonth
                // is not positive, Day keeps its default.
                calendarDetailsPattern.Position = DayPosition.First;
                calendarDetailsPattern.StartDate = recPattern.StartDate;
                Destrecurrence.RecurrencePattern = calendarDetailsPattern;

                
            }
            catch (Exception ex)
            {
                RecurrenceError.Add(new Error(ErrorCode.OTHER_ERROR, new ProviderException("Error in Recurrence", new Error(ErrorCode.OTHER_ERROR, ex))));
            }
        }
        /// <summary>
        /// Builds one MapiCalendarDayOfWeek flag value from the list. For example, Monday and
        /// Friday give the Monday and Friday flags ORed together.
        /// </summary>
        private MapiCalendarDayOfWeek GetMultipleWeekDetails(List<DayOfTheWeek> SelectedDays)
        {
            MapiCalendarDayOfWeek DayOfWeekIndex = 0;
            MapiCalendarDayOfWeek CurrentFactor = 0;
            foreach (DayOfTheWeek week in SelectedDays)
            {

                // Values other than the seven named days match no case, so CurrentFactor keeps its
                // earlier value and the OR below adds it again, or adds 0 if it is the first
                // entry.
                switch (week)
                {
                    case DayOfTheWeek.Monday:
                        CurrentFactor = MapiCalendarDayOfWeek.Monday;
                        break;
                    case DayOfTheWeek.Tuesday:
                        CurrentFactor = MapiCalendarDayOfWeek.Tuesday;
                        break;
                    case DayOfTheWeek.Wednesday:
                        CurrentFactor = MapiCalendarDayOfWeek.Wednesday;
                        break;
                    case DayOfTheWeek.Thursday:
                        CurrentFactor = MapiCalendarDayOfWeek.Thursday;
                        break;
                    case DayOfTheWeek.Friday:
                        CurrentFactor = MapiCalendarDayOfWeek.Friday;
                        break;
                    case DayOfTheWeek.Saturday:
                        CurrentFactor = MapiCalendarDayOfWeek.Saturday;
                        break;
                    case DayOfTheWeek.Sunday:
                        CurrentFactor = MapiCalendarDayOfWeek.Sunday;
                        break;
                }
                // The days are ORed into one flag set. An empty list gives 0, meaning no days.
                DayOfWeekIndex = DayOfWeekIndex | CurrentFactor;
            }
            return DayOfWeekIndex;
        }
        /// <summary>
        /// Returns the same day it was given. The Sunday default applies only to a value outside
        /// the seven enum members.
        /// </summary>
        private DayOfWeek SetFirstDayOfWeek(DayOfWeek recurrencePattern)
        {
            DayOfWeek weekSartDay = DayOfWeek.Sunday;
            switch (recurrencePattern)
            {
                case DayOfWeek.Monday:
                    weekSartDay = DayOfWeek.Monday;
                    break;
                case DayOfWeek.Tuesday:
                    weekSartDay = DayOfWeek.Tuesday;
                    break;
                case DayOfWeek.Wednesday:
                    weekSartDay = DayOfWeek.Wednesday;
                    break;
                case DayOfWeek.Thursday:
                    weekSartDay = DayOfWeek.Thursday;
                    break;
                case DayOfWeek.Friday:
                    weekSartDay = DayOfWeek.Friday;
                    break;
                case DayOfWeek.Saturday:
                    weekSartDay = DayOfWeek.Saturday;
                    break;
                case DayOfWeek.Sunday:
                    weekSartDay = DayOfWeek.Sunday;
                    break;
            }
            return weekSartDay;
        }
        /// <summary>
        /// Finds the system zone by its display name and passes it back through the ref argument.
        /// It then builds a new MapiCalendarTimeZoneInfo from that zone's base offset and its
        /// current daylight-saving rule. The incoming info object is replaced, not updated.
        /// </summary>
        private MapiCalendarTimeZoneInfo GetMapiCalendarTimeZonInfo(MapiCalendarTimeZoneInfo mapiCalendarTimeZoneInfo,string sourceTimeZone, ref TimeZoneInfo DestinationTimeZoneInfo, MapiCalendarTimeZoneRule daylightTransitionTime, MapiCalendarTimeZoneRule standardTransitionTime)
        {
            // Single throws when no system zone, or more than one, has this exact display name.
            // The catch around the caller then records a time zone error and the appointment keeps
            // no time zone. The empty-id check below only runs when exactly one zone matched.
            string destinationTimezoneId = TimeZoneInfo.GetSystemTimeZones().Single(t => t.DisplayName == sourceTimeZone).Id;

            if (string.IsNullOrEmpty(destinationTimezoneId))

            { destinationTimezoneId = sourceTimeZone; }

            // FindSystemTimeZoneById throws when no zone has this Id. The caller's catch turns
            // that into a time zone warning.
            DestinationTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(destinationTimezoneId);
          
            // The rule carries the zone's base offset and, when the zone observes daylight
            // saving, the transitions of its last recurring (not fixed-date) adjustment rule that
            // has not ended. Zones without daylight saving get empty transition rules.
            TimeZoneInfo.AdjustmentRule currentRule = DestinationTimeZoneInfo.GetAdjustmentRules().LastOrDefault(r => r.DateEnd >= DateTime.Today && r.DaylightDelta != TimeSpan.Zero && !r.DaylightTransitionStart.IsFixedDateRule);
            // Bias is the base offset in minutes with its sign reversed, so +05:30 gives -330.
            // DaylightBias follows the same rule, so a one-hour daylight delta gives -60. Without
            // a daylight rule both transition dates stay empty.
            mapiCalendarTimeZoneInfo = new MapiCalendarTimeZoneInfo()
            {
                Bias = -(int)DestinationTimeZoneInfo.BaseUtcOffset.TotalMinutes,
                StandardBias = 0,
                DaylightBias = currentRule == null ? 0 : -(int)currentRule.DaylightDelta.TotalMinutes,
                DaylightDate = currentRule == null ? new MapiCalendarTimeZoneRule() : ToMapiCalendarTimeZoneRule(currentRule.DaylightTransitionStart),
                StandardDate = currentRule == null ? new MapiCalendarTimeZoneRule() : ToMapiCalendarTimeZoneRule(currentRule.DaylightTransitionEnd),
                Year = (ushort)2015,
                TimeZoneFlags = MapiCalendarTimeZoneFlags.TZRULE_FLAG_EFFECTIVE_TZREG,
            };
            return mapiCalendarTimeZoneInfo;
        }
        /// <summary>
        /// Copies a .NET floating-date transition into a MAPI rule. Week runs from 1 to 5 and is
        /// reduced by one to match DayOfTheWeekIndex First through Last (0 to 4). For example, the
        /// second Sunday of March at 02:00 gives Month 3, Hour 2 and Position Second, and week 5
        /// gives Fifth.
        /// </summary>
        private MapiCalendarTimeZoneRule ToMapiCalendarTimeZoneRule(TimeZoneInfo.TransitionTime transition)
        {
            return new MapiCalendarTimeZoneRule()
            {
                Hour = (ushort)transition.TimeOfDay.Hour,
                Milliseconds = (ushort)transition.TimeOfDay.Millisecond,
                Minute = (ushort)transition.TimeOfDay.Minute,
                Month = (ushort)transition.Month,
                Seconds = (ushort)transition.TimeOfDay.Second,
                Year = 0,
                DayOfWeek = transition.DayOfWeek,
                Position = getWeekIndex((DayOfTheWeekIndex)(transition.Week - 1))
            };
        }
        /// <summary>
        /// Converts document, unknown and calendar folders. It resolves the destination parent,
        /// makes document folder names unique, and copies the rest of the folder from the source.
        /// The source item is changed as a side effect: its WarningErrors may be created, and its
        /// ParentItemID is rewritten.
        /// </summary>
        private FolderItem FolderConversion(FolderItem SourceFolderItem, ConverterParam converterParam)
        {

            FolderItem FolderItem = null;
            PrinoVex.Web.DataProvider.Model.Resource.Folder destParent = null;

            StringBuilder documentPath = new StringBuilder(1024);
            // This local is never set to true, so IsRootFolder below always comes from the source
            // folder.
            bool isRootFolder = false;
            try
            {
                string SourceFolderName;
                // Makes sure the source has a warning list before it is copied into the new
                // FolderItem.
                if (SourceFolderItem.WarningErrors == null)
                {
                    SourceFolderItem.WarningErrors = new List<Error>();
                }
                if (SourceFolderItem.ParentItemID != null)
                {
                    // The parent folder is matched on both its source ID and its path. When no
                    // destination folder is found, the item becomes parentless.
                    destParent = converterParam.Folders.FirstOrDefault(
                    f => f.SourceID == SourceFolderItem.ParentItemID &&
                    f.SourcePath == SourceFolderItem.Path

                    );
                }

                if (destParent != null)
                {
                    // When a parent is found, this sets the ID it already matched, so the value is
                    // unchanged. Otherwise the next branch clears it, and the folder becomes
                    // parentless.
                    SourceFolderItem.ParentItemID = destParent.SourceID;
                }
                else
                {
                    SourceFolderItem.ParentItemID = null;
                }

                int folderCounts= 0;

                SourceFolderName = SourceFolderItem.ItemName;

               
                if (SourceFolderItem.FolderType.Equals(FolderType.DOCUMENT))
                {
                    // Document folders whose names are already used get a counter added, so
                    // destination names stay unique. The count is the number of existing folders
                    // with the same source name.
                    folderCounts =converterParam.Folders.Where(f=>f.SourceName == SourceFolderName).Count();
                    if (folderCounts > 0)
                    {
                        SourceFolderName = Helper.PrepareFileFolderNameWithCounter(SourceFolderName, folderCounts);
                    }
                }


                // Built from the source folder for converterParam.DestinationEmailID. The
                // initializer sets the possibly renamed name, the root flag, the type, the
                // resolved parent, the item ID and the path.
                FolderItem = new FolderItem(converterParam.DestinationEmailID, SourceFolderItem)
                {

                    ItemName = SourceFolderName,
                    IsRootFolder = isRootFolder ? isRootFolder : SourceFolderItem.IsRootFolder,
                    FolderType = SourceFolderItem.FolderType,
                    ParentItemID = SourceFolderItem.ParentItemID,
                    ItemID = SourceFolderItem.ItemID,

                    Path = SourceFolderItem.Path
                   

                };



            }
            catch (Exception exe)
            {
                // Any failure, such as a null Folders collection in converterParam, becomes one
                // conversion error for this folder.
                throw new ConvertException("Error converting the folder item", new Error(ErrorCode.CONVERSION_ERROR, exe));
            }
            return FolderItem;
        }
    }
}
