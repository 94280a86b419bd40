/*
 * Converts items read from Google People, Calendar and Gmail into Aspose MAPI contacts, calendar
 * items and messages, and turns Gmail labels, contact groups and calendar lists into destination
 * folder items. Each Convert overload that builds an item casts the wrapper's Item to the expected
 * Google type, builds the MAPI object, wraps it with converterParam.DestinationEmailID, and turns
 * any exception into a ConvertException. Calendar conversion runs GetDateTime for start and end,
 * then GetMapiCalendarTimeZonInfo for each zone, then one Recuurance_* routine per recurrence
 * line; those routines lean on getWeekIndex, GetMultipleWeekDetails and SetFirstDayOfWeek.
 * EmailFolderMappings is filled in the constructor and read by both the email and the folder
 * conversion. Folder conversion finds a folder's parent and any same-named siblings only if they
 * are already listed in converterParam.Folders.
 */
using System;
using System.Text;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.Common;
using Google.Apis.Gmail.v1.Data;
using Aspose.Email.Mapi;
using Aspose.Email.Mime;
using VC = Google.Apis.Calendar.v3.Data;
using Gma = Google.Apis.Gmail.v1.Data;
using Contact = Google.Apis.PeopleService.v1.Data;
using System.Globalization;
using Aspose.Email.Calendar.Recurrences;
using TimeZoneConverter;
using HtmlAgilityPack;
using System.Web;
using Aspose.Email;
using PrinoVex.Web.LotusNotes.NSFServiceContract;
using System.ComponentModel.Design;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// Subclass of ProviderToFileSystem that overrides Convert for each item kind. Documents and
    /// Exchange folders go to the base conversion, and users are returned unchanged. The only
    /// instance state is EmailFolderMappings, which nothing changes after construction.
    /// </summary>
    public class GoogleToPST : ProviderToFileSystem
    {
        /// <summary>
        /// Keys are Gmail system label IDs, plus "Outbox", as they appear in ParentItemID and
        /// folder names. Values are the Outlook folder names used in their place. Email Convert
        /// uses the keys to rename a message's parent. Folder Convert uses the keys to rename root
        /// labels and the values to find user folders that would clash. Lookups use the default
        /// comparer, so they are case-sensitive and "inbox" does not match "INBOX".
        /// </summary>
        private Dictionary<string, string> EmailFolderMappings;

        /// <summary>
        /// Each converter instance builds its own table. The key "Outbox" maps to itself, so it
        /// counts as a system folder with no change of name.
        /// </summary>
        public GoogleToPST()
        {
            EmailFolderMappings = new Dictionary<string, string>()
            {
                { "Outbox", "Outbox" },
                { "INBOX", "Inbox" },
                { "SENT", "Sent Items" },
                { "DRAFT", "Drafts" },
                { "SPAM", "Junk E-mail" },
                { "TRASH", "Deleted Items" }
            };
        }

        #region Common Fields

        /// <summary>
        /// Copies only the date, ID and size estimate from Source onto Destination and returns that
        /// same Destination object, so the call can be used inline. Every other field of
        /// Destination is left as it was.
        /// </summary>
        private ProviderItem Common(ProviderItem Source, ProviderItem Destination)
        {
            Destination.ItemDateTime = Source.ItemDateTime;
            Destination.ItemID = Source.ItemID;
            Destination.SizeEstimate = Source.SizeEstimate;
            return Destination;
        }
        #endregion
        #region Contact
        
        /// <summary>
        /// Converts a People API person into a MapiContact. Only the first name, organization and
        /// birthday, and the last nickname, are mapped. Values that do not fit an Outlook slot are
        /// listed in the notes under "Missing Properties" so that no data is lost.
        /// </summary>
        public override Common.ContactItem Convert(ContactItem SourceContactItem, ConverterParam converterParam)
        {
            // Everything below runs inside one try. A failure at any step, such as a bad cast, an
            // unknown country code or an unparsable birthday text, discards the whole contact and
            // surfaces as a ConvertException carrying ItemConvertError.
            try
            {
                var DestinationcontactItem = new MapiContact();
                Common.ContactItem DestinationItem = null;

                #region Variable           

                // The wrapper's Item must be a People API Person. Any other type throws
                // InvalidCastException, which the catch below wraps.
                Contact.Person SourceContactItem1 = (Contact.Person)SourceContactItem.Item;

                #endregion
                // NameInfo is replaced by an empty set before names are copied. The other property
                // groups (ProfessionalInfo, Telephones, ElectronicAddresses, PhysicalAddresses,
                // Events, PersonalInfo) are written through as the new MapiContact already
                // provides them.
                DestinationcontactItem.NameInfo = new MapiContactNamePropertySet();
                // Collects one line for each value that has no free Outlook slot. Nothing is
                // written from it until the end, where the whole text is appended to the contact
                // notes under a "Missing Properties" header.
                StringBuilder PropertySetInBody = new StringBuilder();
                // Only the first name entry is mapped. Any further Names entries are neither
                // mapped nor sent to the notes. A non-null but empty list leaves the name fields
                // unset, while a null list takes the else branch below.
                if (SourceContactItem1.Names != null)
                {
                    if (SourceContactItem1.Names?.Count > 0)
                    {
                        if (!string.IsNullOrEmpty(SourceContactItem1.Names[0].GivenName))
                        {
                            DestinationcontactItem.NameInfo.GivenName = SourceContactItem1.Names[0].GivenName;
                        }
                        if (!string.IsNullOrEmpty(SourceContactItem1.Names[0].MiddleName))
                        {
                            DestinationcontactItem.NameInfo.MiddleName = SourceContactItem1.Names[0].MiddleName;
                        }
                        if (!string.IsNullOrEmpty(SourceContactItem1.Names[0].HonorificPrefix))
                        {
                            DestinationcontactItem.NameInfo.DisplayNamePrefix = SourceContactItem1.Names[0].HonorificPrefix;
                        }
                        if (!string.IsNullOrEmpty(SourceContactItem1.Names[0].FamilyName))
                        {
                            DestinationcontactItem.NameInfo.Surname = SourceContactItem1.Names[0].FamilyName;
                        }
                        if (!string.IsNullOrEmpty(SourceContactItem1.Names[0].DisplayName))
                        {
                            DestinationcontactItem.NameInfo.DisplayName = SourceContactItem1.Names[0].DisplayName;
                        }
                        if (!string.IsNullOrEmpty(SourceContactItem1.Names[0].HonorificSuffix))
                        {
                            DestinationcontactItem.NameInfo.Generation = SourceContactItem1.Names[0].HonorificSuffix;
                        }

                        // The phonetic name parts have no slot in the name set, so each goes to
                        // the notes on its own line, for example " Phonetic first =" followed by
                        // the value.
                        if (!string.IsNullOrEmpty(SourceContactItem1.Names[0].PhoneticGivenName))
                        {
                            PropertySetInBody.AppendLine(" Phonetic first =" + SourceContactItem1.Names[0].PhoneticGivenName);
                        }
                        if (!string.IsNullOrEmpty(SourceContactItem1.Names[0].PhoneticMiddleName))
                        {
                            PropertySetInBody.AppendLine(" Phonetic Middle =" + SourceContactItem1.Names[0].PhoneticMiddleName);
                        }
                        if (!string.IsNullOrEmpty(SourceContactItem1.Names[0].PhoneticFamilyName))
                        {
                            PropertySetInBody.AppendLine(" Phonetic last =" + SourceContactItem1.Names[0].PhoneticFamilyName);
                        }
                    }
                }
                else
                {
                    // A person with no Names list still gets an explicit empty given name, and the
                    // other name fields stay unset.
                    DestinationcontactItem.NameInfo.GivenName = "";
                }
                // Only the first organization is used. Its four fields are copied even when null,
                // which leaves the matching Outlook field null.
                if (SourceContactItem1.Organizations?.Count > 0)
                {
                    DestinationcontactItem.ProfessionalInfo.CompanyName = SourceContactItem1.Organizations[0].Name;
                    DestinationcontactItem.ProfessionalInfo.Title = SourceContactItem1.Organizations[0].Title;
                    DestinationcontactItem.ProfessionalInfo.DepartmentName = SourceContactItem1.Organizations[0].Department;
                    DestinationcontactItem.ProfessionalInfo.OfficeLocation = SourceContactItem1.Organizations[0].Location;
                }
                // Phone numbers are sorted by FormattedType, which must match the labels in the
                // cases below exactly, including case. Each Outlook slot takes only the first
                // matching number, and a slot counts as free only while it is null. Home and Work
                // have a second slot: three "Home" numbers fill HomeTelephoneNumber, then
                // Home2TelephoneNumber, then write "Home = <third number>" to the notes.
                if (SourceContactItem1.PhoneNumbers?.Count > 0)
                {
                    foreach (Contact.PhoneNumber n in SourceContactItem1.PhoneNumbers)
                    {
                        switch (n.FormattedType)
                        {
                            #region FAX Numbers
                            case "Home Fax":
                                // The three fax labels map to HomeFax, BusinessFax and, for "Other
                                // Fax", PrimaryFax. A second number with the same label goes to
                                // the notes.
                                if (DestinationcontactItem.ElectronicAddresses.HomeFax.FaxNumber == null)
                                    DestinationcontactItem.ElectronicAddresses.HomeFax.FaxNumber = n.Value;
                                else
                                    PropertySetInBody.AppendLine(n.FormattedType + " = " + n.Value);
                                break;
                            case "Work Fax":
                                if (DestinationcontactItem.ElectronicAddresses.BusinessFax.FaxNumber == null)
                                    DestinationcontactItem.ElectronicAddresses.BusinessFax.FaxNumber = n.Value;
                                else
                                    PropertySetInBody.AppendLine(n.FormattedType + " = " + n.Value);
                                break;
                            case "Other Fax":
                                if (DestinationcontactItem.ElectronicAddresses.PrimaryFax.FaxNumber == null)
                                    DestinationcontactItem.ElectronicAddresses.PrimaryFax.FaxNumber = n.Value;
                                else
                                    PropertySetInBody.AppendLine(n.FormattedType + " = " + n.Value);
                                break;
                            #endregion
                            #region Telephone Numbers
                            case "Home":
                                if (DestinationcontactItem.Telephones.HomeTelephoneNumber == null)
                                    DestinationcontactItem.Telephones.HomeTelephoneNumber = n.Value;
                                else if (DestinationcontactItem.Telephones.Home2TelephoneNumber == null)
                                    DestinationcontactItem.Telephones.Home2TelephoneNumber = n.Value;
                                else
                                    PropertySetInBody.AppendLine(n.FormattedType + " = " + n.Value);
                                break;
                            case "Work":
                                if (DestinationcontactItem.Telephones.BusinessTelephoneNumber == null)
                                    DestinationcontactItem.Telephones.BusinessTelephoneNumber = n.Value;
                                else if (DestinationcontactItem.Telephones.Business2TelephoneNumber == null)
                                    DestinationcontactItem.Telephones.Business2TelephoneNumber = n.Value;
                                else
                                    PropertySetInBody.AppendLine(n.FormattedType + " = " + n.Value);
                                break;

                            case "Mobile":
                                if (DestinationcontactItem.Telephones.MobileTelephoneNumber == null)
                                    DestinationcontactItem.Telephones.MobileTelephoneNumber = n.Value;
                                else
                                    PropertySetInBody.AppendLine(n.FormattedType + " = " + n.Value);
                                break;
                            case "Pager":
                                if (DestinationcontactItem.Telephones.PagerTelephoneNumber == null)
                                    DestinationcontactItem.Telephones.PagerTelephoneNumber = n.Value;
                                else
                                    PropertySetInBody.AppendLine(n.FormattedType + " = " + n.Value);
                                break;
                            case "Other":
                                if (DestinationcontactItem.Telephones.OtherTelephoneNumber == null)
                                    DestinationcontactItem.Telephones.OtherTelephoneNumber = n.Value;
                                else
                                    PropertySetInBody.AppendLine(n.FormattedType + " = " + n.Value);
                                break;
                            case "Main":
                                if (DestinationcontactItem.Telephones.PrimaryTelephoneNumber == null)
                                    DestinationcontactItem.Telephones.PrimaryTelephoneNumber = n.Value;
                                else
                                    PropertySetInBody.AppendLine(n.FormattedType + " = " + n.Value);
                                break;
                            case "Assistant":
                                if (DestinationcontactItem.Telephones.AssistantTelephoneNumber == null)
                                    DestinationcontactItem.Telephones.AssistantTelephoneNumber = n.Value;
                                else
                                    PropertySetInBody.AppendLine(n.FormattedType + " = " + n.Value);
                                break;
                            case "Callback":
                                if (DestinationcontactItem.Telephones.CallbackTelephoneNumber == null)
                                    DestinationcontactItem.Telephones.CallbackTelephoneNumber = n.Value;
                                else
                                    PropertySetInBody.AppendLine(n.FormattedType + " = " + n.Value);
                                break;
                            case "Telex":
                                if (DestinationcontactItem.Telephones.TelexNumber == null)
                                    DestinationcontactItem.Telephones.TelexNumber = n.Value;
                                else
                                    PropertySetInBody.AppendLine(n.FormattedType + " = " + n.Value);
                                break;
                            case "ISDN":
                                if (DestinationcontactItem.Telephones.IsdnNumber == null)
                                    DestinationcontactItem.Telephones.IsdnNumber = n.Value;
                                else
                                    PropertySetInBody.AppendLine(n.FormattedType + " = " + n.Value);
                                break;
                            case "Car":
                                if (DestinationcontactItem.Telephones.CarTelephoneNumber == null)
                                    DestinationcontactItem.Telephones.CarTelephoneNumber = n.Value;
                                else
                                    PropertySetInBody.AppendLine(n.FormattedType + " = " + n.Value);
                                break;
                            case "Radio":
                                if (DestinationcontactItem.Telephones.RadioTelephoneNumber == null)
                                    DestinationcontactItem.Telephones.RadioTelephoneNumber = n.Value;
                                else
                                    PropertySetInBody.AppendLine(n.FormattedType + " = " + n.Value);
                                break;
                            case "Company Main":
                                if (DestinationcontactItem.Telephones.CompanyMainTelephoneNumber == null)
                                    DestinationcontactItem.Telephones.CompanyMainTelephoneNumber = n.Value;
                                else
                                    PropertySetInBody.AppendLine(n.FormattedType + " = " + n.Value);
                                break;
                            case "TTY/TDD":
                                if (DestinationcontactItem.Telephones.TtyTddPhoneNumber == null)
                                    DestinationcontactItem.Telephones.TtyTddPhoneNumber = n.Value;
                                else
                                    PropertySetInBody.AppendLine(n.FormattedType + " = " + n.Value);
                                break;

                            #endregion
                            // Any label not listed above, including a custom one, falls here. A
                            // null FormattedType also lands in default, because a null string
                            // matches no case, and its line then starts with " = ".
                            default:
                                PropertySetInBody.AppendLine(n.FormattedType + " = " + n.Value);
                                break;
                        }
                    }
                }

                // The display name is worked out before the slot is chosen, so Email1 to Email3
                // receive the derived name. Overflow addresses go to the notes as the bare
                // address, with no display name.
                if (SourceContactItem1.EmailAddresses?.Count > 0)
                {
                    for (var i = 0; i < SourceContactItem1.EmailAddresses.Count; i++)
                    {
                        // An email with no display name uses the part before the last '@'. The
                        // source list is changed in place.
                        if (string.IsNullOrEmpty(SourceContactItem1.EmailAddresses[i].DisplayName) && SourceContactItem1.EmailAddresses[i].Value.Contains('@'))
                            SourceContactItem1.EmailAddresses[i].DisplayName = SourceContactItem1.EmailAddresses[i].Value.Substring(0, SourceContactItem1.EmailAddresses[i].Value.LastIndexOf('@'));

                        // Up to three addresses fill Email1 to Email3 in source order. Any more go
                        // to the notes.
                        if (DestinationcontactItem.ElectronicAddresses.Email1.EmailAddress == null)
                        {
                            DestinationcontactItem.ElectronicAddresses.Email1.EmailAddress = SourceContactItem1.EmailAddresses[i].Value;
                            DestinationcontactItem.ElectronicAddresses.Email1.DisplayName = SourceContactItem1.EmailAddresses[i].DisplayName;
                        }
                        else if (DestinationcontactItem.ElectronicAddresses.Email2.EmailAddress == null)
                        {
                            DestinationcontactItem.ElectronicAddresses.Email2.EmailAddress = SourceContactItem1.EmailAddresses[i].Value;
                            DestinationcontactItem.ElectronicAddresses.Email2.DisplayName = SourceContactItem1.EmailAddresses[i].DisplayName;
                        }

                        else if (DestinationcontactItem.ElectronicAddresses.Email3.EmailAddress == null)
                        {
                            DestinationcontactItem.ElectronicAddresses.Email3.EmailAddress = SourceContactItem1.EmailAddresses[i].Value;
                            DestinationcontactItem.ElectronicAddresses.Email3.DisplayName = SourceContactItem1.EmailAddresses[i].DisplayName;
                        }
                        else
                            PropertySetInBody.AppendLine(" Email Address= " + SourceContactItem1.EmailAddresses[i].Value);
                    }
                }
                // Earlier nicknames are dropped and do not go to the notes.
                if (SourceContactItem1.Nicknames?.Count > 0)
                {
                    DestinationcontactItem.NameInfo.Nickname = SourceContactItem1.Nicknames[SourceContactItem1.Nicknames.Count - 1].Value;
                }
                // Only the first birthday is read, and there are three cases. A date with a
                // positive year becomes the Outlook birthday. A date with Year 0 or null goes to
                // the notes as month/day, for example " Birthday =7/4". A missing Date falls back
                // to parsing Text strictly as MM-dd-yyyy, and text in any other format throws and
                // fails the contact.
                if (SourceContactItem1.Birthdays?.Count > 0)
                {
                    if (SourceContactItem1.Birthdays[0].Date != null && SourceContactItem1.Birthdays[0].Date.Year > 0)
                        DestinationcontactItem.Events.Birthday = new DateTime((int)SourceContactItem1.Birthdays[0].Date.Year, (int)SourceContactItem1.Birthdays[0].Date.Month, (int)SourceContactItem1.Birthdays[0].Date.Day);
                    else if (SourceContactItem1.Birthdays[0].Date != null)
                        PropertySetInBody.AppendLine(" Birthday =" + SourceContactItem1.Birthdays[0].Date.Month.ToString() + "/" + SourceContactItem1.Birthdays[0].Date.Day.ToString());
                    else
                        DestinationcontactItem.Events.Birthday = System.DateTime.ParseExact(SourceContactItem1.Birthdays[0].Text, "MM-dd-yyyy", null);
                }

                // Events are matched on their lower-case Type. "anniversary" sets the wedding
                // anniversary, so a later anniversary overwrites an earlier one. "other" goes to
                // the notes as month/day/year. Any other type, and any event whose Type is null,
                // is dropped without a trace.
                if (SourceContactItem1.Events?.Count > 0)
                {
                    foreach (var ct in SourceContactItem1.Events)
                    {
                        if (ct.Type != null)
                        {
                            switch (ct.Type)
                            {
                                case "anniversary":
                                    DestinationcontactItem.Events.WeddingAnniversary = new DateTime((int)ct.Date.Year, (int)ct.Date.Month, (int)ct.Date.Day);

                                    break;
                                case "other":
                                    {
                                        PropertySetInBody.AppendLine(" other =" + ct.Date.Month.ToString() + "/" + ct.Date.Day.ToString() + "/" + ct.Date.Year.ToString());
                                        break;
                                    }
                                    
                            }
                        }

                    }
                }
                if (SourceContactItem1.Addresses != null)
                {
                    foreach (var Loc in SourceContactItem1.Addresses)
                    {
                        // The country code is turned into an English country name through
                        // RegionInfo. An unknown code throws and fails the contact.
                        if (Loc.CountryCode != null)
                        {
                            var r = new RegionInfo(Loc.CountryCode);
                            // Because the English name is written back into Loc.Country, both the
                            // slot path and SetAddressInBody below show it instead of the Country
                            // value the source held.
                            Loc.Country = r.EnglishName;
                        }

                        if (Loc.Type != null)
                        {
                            // Only the first address of each type fills the matching Outlook
                            // address. Later ones, and addresses with no type, go to the notes.
                            if (DestinationcontactItem.PhysicalAddresses.WorkAddress.Street == null && Loc.Type == "work" ||
                                DestinationcontactItem.PhysicalAddresses.HomeAddress.Street == null && Loc.Type == "home" ||
                                DestinationcontactItem.PhysicalAddresses.OtherAddress.Street == null && Loc.Type == "other")
                            {
                                switch (Loc.Type)
                                {
                                    case "work":
                                        {
                                            // Street and extended address are joined with one
                                            // space, so with no extended address the street keeps
                                            // a trailing space, as in "1 Main St ". The home and
                                            // other branches below use the same layout.
                                            DestinationcontactItem.PhysicalAddresses.WorkAddress.Street = Loc.StreetAddress + " " + Loc.ExtendedAddress;
                                            DestinationcontactItem.PhysicalAddresses.WorkAddress.StateOrProvince = Loc.Region;
                                            DestinationcontactItem.PhysicalAddresses.WorkAddress.City = Loc.City;
                                            DestinationcontactItem.PhysicalAddresses.WorkAddress.Country = Loc.Country;
                                            DestinationcontactItem.PhysicalAddresses.WorkAddress.PostalCode = Loc.PostalCode;
                                            DestinationcontactItem.PhysicalAddresses.WorkAddress.PostOfficeBox = Loc.PoBox;
                                            // A PO box is stored in PostOfficeBox and, when
                                            // present, also echoed to the notes.
                                            if (!string.IsNullOrEmpty(Loc.PoBox))
                                            {
                                                PropertySetInBody.AppendLine("Pobox = " + Loc.PoBox);
                                            }
                                            break;
                                        }
                                    case "home":
                                        {
                                            DestinationcontactItem.PhysicalAddresses.HomeAddress.Street = Loc.StreetAddress + " " + Loc.ExtendedAddress;
                                            DestinationcontactItem.PhysicalAddresses.HomeAddress.StateOrProvince = Loc.Region;
                                            DestinationcontactItem.PhysicalAddresses.HomeAddress.City = Loc.City;
                                            DestinationcontactItem.PhysicalAddresses.HomeAddress.Country = Loc.Country;
                                            DestinationcontactItem.PhysicalAddresses.HomeAddress.PostalCode = Loc.PostalCode;
                                            DestinationcontactItem.PhysicalAddresses.HomeAddress.PostOfficeBox = Loc.PoBox;
                                            if (!string.IsNullOrEmpty(Loc.PoBox))
                                            {
                                                PropertySetInBody.AppendLine("Pobox = " + Loc.PoBox);
                                            }
                                            break;
                                        }

                                    case "other":
                                        {
                                            DestinationcontactItem.PhysicalAddresses.OtherAddress.Street = Loc.StreetAddress + " " + Loc.ExtendedAddress;
                                            DestinationcontactItem.PhysicalAddresses.OtherAddress.StateOrProvince = Loc.Region;
                                            DestinationcontactItem.PhysicalAddresses.OtherAddress.City = Loc.City;
                                            DestinationcontactItem.PhysicalAddresses.OtherAddress.Country = Loc.Country;
                                            DestinationcontactItem.PhysicalAddresses.OtherAddress.PostalCode = Loc.PostalCode;
                                            DestinationcontactItem.PhysicalAddresses.OtherAddress.PostOfficeBox = Loc.PoBox;
                                            if (!string.IsNullOrEmpty(Loc.PoBox))
                                            {
                                                PropertySetInBody.AppendLine("Pobox = " + Loc.PoBox);
                                            }
                                            break;
                                        }
                                    default:
                                        {
                                            break;
                                        }
                                }
                            }
                            else
                            {
                                // A second address of a type whose slot is already filled is
                                // written in full to the notes.
                                PropertySetInBody = SetAddressInBody(PropertySetInBody, Loc);
                            }
                        }
                        else
                        {
                            // Addresses with a null Type skip the slots entirely and go to the
                            // notes.
                            PropertySetInBody = SetAddressInBody(PropertySetInBody, Loc);
                        }
                    }
                }
                if (SourceContactItem1.ImClients?.Count > 0)
                {
                    for (var i = 0; i < SourceContactItem1.ImClients.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(SourceContactItem1.ImClients[i].FormattedProtocol))
                        {
                            // Text after the last '#' in Protocol, counted from the start of
                            // FormattedProtocol, is used as the label. The two strings need not
                            // line up.
                            PropertySetInBody.AppendLine(SourceContactItem1.ImClients[i].FormattedProtocol.Substring(SourceContactItem1.ImClients[i].Protocol.LastIndexOf('#') + 1) + " =" + SourceContactItem1.ImClients[i].Username);
                        }
                        else
                        {
                            // When FormattedProtocol is empty it is still appended, so the line
                            // reads " Chat =", an empty protocol, a space and then the username.
                            PropertySetInBody.AppendLine(" Chat =" + SourceContactItem1.ImClients[i].FormattedProtocol + " " + SourceContactItem1.ImClients[i].Username);
                        }
                    }
                }
                // URLs are matched on Type, and only "work" has an Outlook slot (BusinessHomePage,
                // where the first one wins). Home page, profile, blog and any other typed URL go
                // to the notes, and URLs with a null Type are dropped.
                if (SourceContactItem1.Urls?.Count > 0)
                {
                    foreach (var Uls in SourceContactItem1.Urls)
                    {
                        if (Uls.Type != null)
                        {
                            switch (Uls.Type)
                            {
                                case "work":
                                    if (DestinationcontactItem.PersonalInfo.BusinessHomePage == null)
                                        DestinationcontactItem.PersonalInfo.BusinessHomePage = Uls.Value;
                                    else
                                        PropertySetInBody.AppendLine(" Business page = " + Uls.Value);
                                    break;
                                case "homePage":
                                    PropertySetInBody.AppendLine(" Home page = " + Uls.Value);
                                    break;
                                case "profile":
                                    PropertySetInBody.AppendLine(" profile = " + Uls.Value);
                                    break;
                                case "blog":
                                    PropertySetInBody.AppendLine(" blog = " + Uls.Value);
                                    break;
                                default:
                                    PropertySetInBody.AppendLine(Uls.Type + " = " + Uls.Value);
                                    break;
                            }
                        }
                    }
                }
                // Relations are matched on the lower-case Type, but their notes lines use
                // FormattedType as the label. Each known type fills one Outlook field and the
                // first one wins. Children is set to a one-element array, so a second child goes
                // to the notes and is not added to the array. Relations with a null Type are
                // dropped.
                if (SourceContactItem1.Relations?.Count > 0)
                {
                    foreach (var Rel in SourceContactItem1.Relations)
                    {
                        if (Rel.Type != null)
                        {
                            switch (Rel.Type)
                            {
                                case "spouse":
                                    if (DestinationcontactItem.PersonalInfo.SpouseName == null)
                                        DestinationcontactItem.PersonalInfo.SpouseName = Rel.Person;
                                    else
                                    {
                                        PropertySetInBody.AppendLine(Rel.FormattedType + " = " + Rel.Person);
                                        break;
                                    }
                                    break;
                                case "child":
                                    if (DestinationcontactItem.PersonalInfo.Children == null)
                                        DestinationcontactItem.PersonalInfo.Children = new string[] { Rel.Person };
                                    else
                                        PropertySetInBody.AppendLine(Rel.FormattedType + " = " + Rel.Person);
                                    break;
                                case "assistant":
                                    if (DestinationcontactItem.ProfessionalInfo.Assistant == null)
                                        DestinationcontactItem.ProfessionalInfo.Assistant = Rel.Person;
                                    else
                                        PropertySetInBody.AppendLine(Rel.FormattedType + " = " + Rel.Person);
                                    break;
                                case "manager":
                                    if (DestinationcontactItem.ProfessionalInfo.ManagerName == null)
                                        DestinationcontactItem.ProfessionalInfo.ManagerName = Rel.Person;
                                    else
                                        PropertySetInBody.AppendLine(Rel.FormattedType + " = " + Rel.Person);
                                    break;
                                case "referred-by":
                                    if (DestinationcontactItem.PersonalInfo.ReferredByName == null)
                                        DestinationcontactItem.PersonalInfo.ReferredByName = Rel.Person;
                                    else
                                        PropertySetInBody.AppendLine(Rel.FormattedType + " = " + Rel.Person);
                                    break;
                                case "hobby":
                                    if (DestinationcontactItem.PersonalInfo.Hobbies == null)
                                        DestinationcontactItem.PersonalInfo.Hobbies = Rel.Person;
                                    else
                                        PropertySetInBody.AppendLine(Rel.FormattedType + " = " + Rel.Person);
                                    break;
                                default:
                                    PropertySetInBody.AppendLine(Rel.FormattedType + " = " + Rel.Person);
                                    break;
                            }
                        }
                    }
                }

                // Each notes line prints the field's Value before its Key, as "Value: Key". The "
                // Custom Fields = " header is written whenever the list is non-empty, even if
                // every field is taken as a hobby and nothing follows it.
                if (SourceContactItem1.UserDefined?.Count > 0)
                {
                    PropertySetInBody.AppendLine(" Custom Fields = ");
                    foreach (var Usd in SourceContactItem1.UserDefined)
                    {
                        // A user-defined field whose value mentions hobby sets Hobbies from the
                        // key. The last such field wins over any relation-based hobby.
                        if (Usd.Value.ToLower().Contains("hobby") || Usd.Value.ToLower().Contains("hobbies"))
                        {
                            DestinationcontactItem.PersonalInfo.Hobbies = Usd.Key;
                        }
                        else
                            PropertySetInBody.AppendLine(Usd.Value + ": " + Usd.Key);
                    }
                }
                // SIP addresses have no Outlook slot, so each one goes to the notes with its type,
                // as "Internet Call(Sip Address) : work = <value>".
                if (SourceContactItem1.SipAddresses?.Count > 0)
                {
                    for (var i = 0; i < SourceContactItem1.SipAddresses.Count; i++)
                    {
                        PropertySetInBody.AppendLine("Internet Call(Sip Address) : " + SourceContactItem1.SipAddresses[i].Type + " = " + SourceContactItem1.SipAddresses[i].Value);
                    }
                }
                // Only the first biography is copied. A non-null but empty list throws.
                if (SourceContactItem1.Biographies != null)
                {
                    PropertySetInBody.AppendLine(" Notes = " + SourceContactItem1.Biographies[0].Value);
                }

                // PropertySetInBody is never null at this point, so the length check alone decides
                // whether a notes block is added. A contact whose values all found a slot gets no
                // block.
                if (PropertySetInBody?.Length > 0)
                {

                    // Any existing notes text comes first. A null Notes concatenates as empty, so
                    // the block then starts with a line break, followed by a dashed rule, the "
                    // Missing Properties " header, a blank line and the collected lines.
                    DestinationcontactItem.PersonalInfo.Notes = DestinationcontactItem.PersonalInfo.Notes + Environment.NewLine + "--------------------------------" + Environment.NewLine + " Missing Properties " +
                        Environment.NewLine + Environment.NewLine + (PropertySetInBody != null ? PropertySetInBody.ToString() : null);
                }


                // Photo bytes come from the wrapper, not from the Person, and are always labelled
                // Jpeg whatever their real format.
                if (SourceContactItem.Photobytes != null)
                {
                    DestinationcontactItem.Photo = new MapiContactPhoto(SourceContactItem.Photobytes, MapiContactPhotoImageFormat.Jpeg);
                }

                // Title is the fallback item name used below when the source wrapper has no usable
                // name.
                string Title = null;

                // DefaultEmailAddress is expected to be present. A value containing "N/A" falls
                // back to Email1 for the item title.
                if (DestinationcontactItem.ElectronicAddresses.DefaultEmailAddress.EmailAddress.Contains("N/A"))
                {
                    Title = DestinationcontactItem.ElectronicAddresses.Email1.EmailAddress;
                }
                else
                    Title = DestinationcontactItem.ElectronicAddresses.DefaultEmailAddress.EmailAddress;
                // The creation time is taken from the source item date so the mailbox shows when
                // it was first made and not when it was imported.
                var pro = new MapiProperty(MapiPropertyTag.PR_CREATION_TIME, convertDateTime(SourceContactItem.ItemDateTime));
                // The property value is the eight-byte little-endian FILETIME built by
                // convertDateTime, so Outlook reads it as a creation time.
                DestinationcontactItem.SetProperty(pro);

                // The destination wrapper keeps the source parent and date. ItemName falls back to
                // Title only when the source name is null, empty or whitespace.
                DestinationItem = new Common.ContactItem(converterParam.DestinationEmailID, DestinationcontactItem);
                DestinationItem.ParentItemID = SourceContactItem.ParentItemID;
                DestinationItem.ItemDateTime = SourceContactItem.ItemDateTime;
                DestinationItem.ItemName = string.IsNullOrEmpty(SourceContactItem.ItemName) || string.IsNullOrWhiteSpace(SourceContactItem.ItemName) ? Title : SourceContactItem.ItemName;
                return DestinationItem;

            }
            catch (Exception Ex)
            {
                // The original exception is kept inside the Error, so the caller can still see
                // which step failed.
                throw new ConvertException("Error convert folder item", new Error(ErrorCode.ItemConvertError, Ex));
            }

        }
        /// <summary>
        /// Writes an address that has no free Outlook slot into the notes, one field per line, and
        /// returns the same builder.
        /// </summary>
        public StringBuilder SetAddressInBody(StringBuilder PropertySetInBody, Contact.Address Addresses)
        {
            // Always writes eight lines: a separator, then Type, Street, State, City,
            // CountryOrRegion, PostalCode and Pobox. Null values print as nothing after the '='.
            PropertySetInBody.AppendLine(" ---------Address---------- ");
            PropertySetInBody.AppendLine("Type = " + Addresses.Type);
            // Here the street and extended address are joined with no separator, unlike the slot
            // path, which inserts a space.
            PropertySetInBody.AppendLine("Street = " + Addresses.StreetAddress + Addresses.ExtendedAddress);
            PropertySetInBody.AppendLine("State = " + Addresses.Region);
            PropertySetInBody.AppendLine("City = " + Addresses.City);
            PropertySetInBody.AppendLine("CountryOrRegion = " + Addresses.Country);
            PropertySetInBody.AppendLine("PostalCode = " + Addresses.PostalCode);
            PropertySetInBody.AppendLine("Pobox = " + Addresses.PoBox);
            return PropertySetInBody;
        }

        #endregion
        #region Document
        /// <summary>
        /// Documents need no Google-specific mapping, so the base class conversion is used as is.
        /// </summary>
        public override PrinoVex.Web.Common.DocumentItem Convert(Common.DocumentItem SourceDocumentItem, ConverterParam converterParam)
        {
            Common.DocumentItem DestinationItem = base.Convert(SourceDocumentItem, converterParam);

            return DestinationItem;
        }
        #endregion
        #region User

        /// <summary>
        /// User items pass through with no conversion, and the same instance is returned.
        /// </summary>
        public override UserItem Convert(UserItem UserItem, ConverterParam converterParam)
        {
            return UserItem;
        }

        #endregion

        #region CalendarEvent
        /// <summary>
        /// Returns the start or end instant of a calendar event as the MAPI calendar expects it.
        /// Timed values are returned in UTC, and date-only values are returned in UTC only for
        /// single events.
        /// </summary>
        private DateTime GetDateTime(VC.Event SourceCalendar, VC.EventDateTime SourceDatetime)
        {
            DateTime dateTime = DateTime.MinValue;

            // Sources are tried in a fixed order: the raw string, then the parsed DateTime, then
            // the date-only value. If none is set, DateTime.MinValue is returned unchanged.
            if (SourceDatetime.DateTimeRaw != null)
            {
                var datetimeString = SourceDatetime.DateTimeRaw;
                // DateTimeRaw is parsed together with its own offset. For example
                // "2021-03-05T09:30:00-05:00" becomes 14:30 UTC, whatever the machine's offset is.
                dateTime = DateTimeOffset.Parse(datetimeString, CultureInfo.InvariantCulture).UtcDateTime;
            }
            else if (SourceDatetime.DateTime != null)
            {
                // The parsed DateTime is used only when DateTimeRaw is missing. ToUniversalTime
                // treats a value of Local or Unspecified kind as machine-local time, so unlike the
                // raw path this result depends on the host's offset.
                dateTime = SourceDatetime.DateTime.Value.ToUniversalTime();
            }
            else if (SourceDatetime.Date != null)
            {
                // Date-only values come from all-day events. When the event recurs, the date is
                // kept as local midnight and not shifted to UTC, so the recurrence ClipStart
                // (taken from its .Date) stays on the same calendar day.
                dateTime = System.Convert.ToDateTime(SourceDatetime.Date);
                if (SourceCalendar.Recurrence == null)
                {
                    // For a single all-day event, the Unspecified midnight is taken as
                    // machine-local. On a host at UTC+02:00 the stored start is therefore 22:00
                    // UTC on the previous day.
                    dateTime = dateTime.ToUniversalTime();
                }
            }

            return dateTime;
        }
        /// <summary>
        /// Builds the MAPI time-zone rule for a source zone name and returns the resolved system
        /// zone through the ref argument. The caller needs that zone's Id as the KeyName, so both
        /// results must be used together. The incoming mapiCalendarTimeZoneInfo value is ignored
        /// and replaced.
        /// </summary>
        private MapiCalendarTimeZoneInfo GetMapiCalendarTimeZonInfo(MapiCalendarTimeZoneInfo mapiCalendarTimeZoneInfo, string sourceTimeZone, ref TimeZoneInfo DestinationTimeZoneInfo, MapiCalendarTimeZoneRule daylightTransitionTime, MapiCalendarTimeZoneRule standardTransitionTime)
        {
            // The helper's result is used when it is non-empty. An empty result falls through to
            // the IANA or raw-id fallback below.
            var destinationTimeZone = Helper.OslonTimeZoneToSystemTimeZoneName(sourceTimeZone);
            // After the name lookup these two results are swapped for other Windows zone ids.
            // Changing or removing the swap changes which zone, and therefore which offset rules,
            // are written for those sources.
            if (!string.IsNullOrEmpty(destinationTimeZone) && destinationTimeZone == "Mountain Standard Time")
            {
                destinationTimeZone = "US Mountain Standard Time";
            }
            else if (!string.IsNullOrEmpty(destinationTimeZone) && destinationTimeZone == "Mexico Standard Time")
            {
                destinationTimeZone = "Central Standard Time (Mexico)";
            }
            if (string.IsNullOrEmpty(destinationTimeZone))
            {
                // An IANA name such as "Europe/Berlin" contains a slash and is mapped by
                // TimeZoneConverter. Any other string is passed on as if it were already a Windows
                // id. If it is not one, FindSystemTimeZoneById throws and the whole event
                // conversion fails.
                if (sourceTimeZone.Contains('/'))
                {
                    destinationTimeZone = TZConvert.IanaToWindows(sourceTimeZone);
                }
                else
                {
                    destinationTimeZone = sourceTimeZone;
                }
            }

            // The ref parameter hands the resolved zone back to the caller, which reads its Id as
            // the KeyName. Only the zone's base offset is used below; its own daylight rules are
            // not copied.
            DestinationTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(destinationTimeZone);

            // The bias is built only from BaseUtcOffset. For UTC+05:30, 60*5 + 30 = 330, which is
            // stored as Bias = -330. Hours and Minutes share the offset's sign, so UTC-03:30 gives
            // -180 + -30 = -210, which is stored as Bias = 210.
            int bias = 60 * DestinationTimeZoneInfo.BaseUtcOffset.Hours + DestinationTimeZoneInfo.BaseUtcOffset.Minutes;

            // StandardBias and DaylightBias are both 0, so the transition rules passed in move no
            // clock time. The zone is written as a fixed offset plus a KeyName that Outlook can
            // resolve in the registry.
            mapiCalendarTimeZoneInfo = new MapiCalendarTimeZoneInfo
            {
                Bias = -bias,
                StandardBias = 0,
                DaylightBias = 0,
                DaylightDate = daylightTransitionTime,
                StandardDate = standardTransitionTime,
                Year = 2015,
                TimeZoneFlags = MapiCalendarTimeZoneFlags.TZRULE_FLAG_EFFECTIVE_TZREG
            };

            return mapiCalendarTimeZoneInfo;
        }
        /// <summary>
        /// Converts a calendar event into a MapiCalendar. Attendees marked optional become CC and
        /// the rest become TO. An attendee with no email uses the display name as its address. Any
        /// failure is wrapped in a ConvertException.
        /// </summary>
        public override Common.CalendarItem Convert(Common.CalendarItem SourceCalendarItem, ConverterParam converterParam)
        {
            // Set only by the weekly, monthly and yearly routines through their out parameter; the
            // daily routine never touches it. It ends up holding the list from the last non-daily
            // rule processed, or null if there was none, and that list is attached as warnings at
            // the end.
            List<Error> RecurrenceError = null;

            MapiCalendar DestinationMapiCalendar = null;
            // The "1" variables belong to the start zone and the "2" variables to the end zone.
            // The start pair is reused as the recurrence's time zone, so it must be filled before
            // the recurrence loop.
            MapiCalendarTimeZoneInfo timeZoneInfo1 = null;
            MapiCalendarTimeZoneInfo timeZoneInfo2 = null;
            TimeZoneInfo timeZone1 = null;
            TimeZoneInfo timeZone2 = null;

            Common.CalendarItem DestinationItem = null;

            #region Variable           

            // Both are overwritten by GetDateTime before use. GetDateTime returns
            // DateTime.MinValue when its side of the event has no value at all.
            DateTime Datetime1 = DateTime.MinValue, Datetime2 = DateTime.MaxValue;

            #endregion

            try
            {
                // Item must be a Calendar API Event. Another type throws here and is wrapped by
                // the catch below.
                VC.Event SourceCalendarItem1 = (VC.Event)SourceCalendarItem.Item;

                #region Normal Event

                // Recipients are collected first because the MapiCalendar constructor takes the
                // finished collection.
                MapiRecipientCollection AttendeeAgenda = new MapiRecipientCollection();

                if (SourceCalendarItem1.Attendees != null && SourceCalendarItem1.Attendees.Count > 0)
                {
                    foreach (var attendee in SourceCalendarItem1.Attendees)
                    {
                        MapiRecipientType mapiRecipientOption = MapiRecipientType.MAPI_TO;

                        // A null Optional counts as required, so the attendee becomes TO.
                        if (attendee.Optional != null && attendee.Optional == true)
                        {
                            mapiRecipientOption = MapiRecipientType.MAPI_CC;
                        }
                        if (!string.IsNullOrEmpty(attendee.Email))
                        {
                            AttendeeAgenda.Add(attendee.Email, attendee.DisplayName, mapiRecipientOption);
                        }
                        else
                        {
                            // With no email, the display name fills both the address and the name,
                            // so the attendee is kept but has no real address.
                            AttendeeAgenda.Add(attendee.DisplayName, attendee.DisplayName, mapiRecipientOption);
                        }
                    }
                }

                // Both ends go through the same routine. A timed event gets UTC values, and a
                // single all-day event gets midnights shifted to UTC.
                Datetime1 = GetDateTime(SourceCalendarItem1, SourceCalendarItem1.Start);
                Datetime2 = GetDateTime(SourceCalendarItem1, SourceCalendarItem1.End);

                // Organizer must be present, because its Email is read with no null check.
                DestinationMapiCalendar = new MapiCalendar(SourceCalendarItem1.Location, SourceCalendarItem.ItemName, null, Datetime1, Datetime2, SourceCalendarItem1.Organizer.Email, AttendeeAgenda);

                // An event counts as all-day whenever Start.DateTime is null, which means it has a
                // date only.
                DestinationMapiCalendar.IsAllDay = SourceCalendarItem1.Start.DateTime != null ? false : true;
                if (DestinationMapiCalendar.IsAllDay == true)
                {
                    // When the source gives the same start and end date for an all-day event, the
                    // end is set to start + 24h. Outlook then shows one full day and not a
                    // zero-length item.
                    if (SourceCalendarItem1.Start.DateTime == null && SourceCalendarItem1.Start.Date == SourceCalendarItem1.End.Date)
                    {
                        // For example, an all-day event whose converted start is midnight T gets
                        // its end at T plus 24 hours. The start itself is not changed.
                        DestinationMapiCalendar.EndDate = Datetime1.AddHours(24);
                    }
                }


                // Only the "transparent" value sets Free. Any other non-null value leaves the busy
                // status as MapiCalendar set it, and only a null transparency forces Busy
                // explicitly.
                if (SourceCalendarItem1.Transparency != null)
                {
                    if (SourceCalendarItem1.Transparency.ToString().Equals("transparent"))
                    {
                        // Equals here is an ordinal, case-sensitive comparison, so only the exact
                        // lower-case "transparent" marks the event Free.
                        DestinationMapiCalendar.BusyStatus = MapiCalendarBusyStatus.Free;
                    }
                }
                else
                    DestinationMapiCalendar.BusyStatus = MapiCalendarBusyStatus.Busy;

                // Visibility values other than "private" and "public" (for example "default" or
                // null) leave Sensitivity untouched.
                switch (SourceCalendarItem1.Visibility)
                {
                    case "private":
                        DestinationMapiCalendar.Sensitivity = Aspose.Email.Storage.Pst.MapiSensitivity.Private;
                        break;
                    case "public":
                        DestinationMapiCalendar.Sensitivity = Aspose.Email.Storage.Pst.MapiSensitivity.None;
                        break;
                }
                // The description is set as HTML. A null description leaves the body as the
                // constructor set it.
                if (SourceCalendarItem1.Description != null)
                {
                    DestinationMapiCalendar.SetBodyContent(SourceCalendarItem1.Description, BodyContentType.Html);
                }
                // These rules are fixed and do not come from the source zone: daylight starts on
                // the last Sunday of March at 02:00, and the standard rule names the last Sunday
                // of January at 02:00. With both biases at 0 in GetMapiCalendarTimeZonInfo, they
                // add no offset change.
                MapiCalendarTimeZoneRule daylightTransitionTime = new MapiCalendarTimeZoneRule
                {
                    Hour = 2,
                    Milliseconds = 0,
                    Minute = 0,
                    Month = 3,
                    Seconds = 0,
                    Year = 0,
                    DayOfWeek = DayOfWeek.Sunday,
                    Position = DayPosition.Last
                };

                // This rule has the same fields as the daylight rule except Month (1 instead of
                // 3). Both rule objects are passed to the start zone, the end zone and, through
                // timeZoneInfo1, the recurrence zone.
                MapiCalendarTimeZoneRule standardTransitionTime = new MapiCalendarTimeZoneRule
                {
                    Hour = 2,
                    Milliseconds = 0,
                    Minute = 0,
                    Month = 1,
                    Seconds = 0,
                    Year = 0,
                    DayOfWeek = DayOfWeek.Sunday,
                    Position = DayPosition.Last
                };

                // An explicit start or end zone on the event wins. Otherwise the item-level zone
                // is used. If both are empty, no zone is attached and the UTC times stand alone.
                var sourceStartTimezone = SourceCalendarItem1.Start.TimeZone == null ? SourceCalendarItem.TimeZone : SourceCalendarItem1.Start.TimeZone;
                if (!string.IsNullOrEmpty(sourceStartTimezone))
                {
                    // timeZone1 receives the resolved system zone through ref, and its Id becomes
                    // the KeyName. timeZoneInfo1 carries the bias rule.
                    timeZoneInfo1 = GetMapiCalendarTimeZonInfo(timeZoneInfo1, sourceStartTimezone, ref timeZone1, daylightTransitionTime, standardTransitionTime);
                    MapiCalendarTimeZone StartTimeZone = new MapiCalendarTimeZone();
                    StartTimeZone.KeyName = timeZone1.Id;
                    StartTimeZone.TimeZoneRules.Add(timeZoneInfo1);
                    DestinationMapiCalendar.StartDateTimeZone = StartTimeZone;
                }

                // The end zone is resolved on its own and may differ from the start zone. It is
                // not used for the recurrence.
                var sourceEndTimezone = SourceCalendarItem1.End.TimeZone == null ? SourceCalendarItem.TimeZone : SourceCalendarItem1.End.TimeZone;
                if (!string.IsNullOrEmpty(sourceEndTimezone))
                {
                    timeZoneInfo2 = GetMapiCalendarTimeZonInfo(timeZoneInfo2, sourceEndTimezone, ref timeZone2, daylightTransitionTime, standardTransitionTime);
                    MapiCalendarTimeZone EndTimeZone = new MapiCalendarTimeZone();
                    EndTimeZone.KeyName = timeZone2.Id;
                    EndTimeZone.TimeZoneRules.Add(timeZoneInfo2);
                    DestinationMapiCalendar.EndDateTimeZone = EndTimeZone;
                }
                VC.Event.RemindersData reminders = SourceCalendarItem1.Reminders;
                // When overrides exist, each one with minutes overwrites the last, so the final
                // override in the list decides ReminderDelta. Missing Reminders leave the reminder
                // unset.
                if (reminders != null && reminders.Overrides != null)
                {
                    foreach (VC.EventReminder rm in reminders.Overrides)
                    {
                        // Minutes is nullable, and an override without minutes is skipped. If
                        // every override lacks minutes, ReminderSet stays as it was. When
                        // Overrides is non-null, UseDefault is not looked at.
                        int? minutes = rm.Minutes;
                        if (minutes != null)
                        {
                            DestinationMapiCalendar.ReminderDelta = System.Convert.ToInt32(minutes);
                            DestinationMapiCalendar.ReminderSet = true;
                        }
                    }
                }
                else if (reminders != null && reminders.UseDefault == true)
                {
                    {
                        DestinationMapiCalendar.ReminderDelta = 10;       //Default reminder has 10 minute interval in Outlook and gmail doesn't have default value
                        DestinationMapiCalendar.ReminderSet = true;
                    }
                }
                else //If Reminder UseDefault property is false, then we do not set the reminder                
                {
                    // Reached both when Reminders is null and when it has no overrides and
                    // UseDefault is not true.
                    DestinationMapiCalendar.ReminderSet = false;
                }
                // Every RRULE line is converted, and each one replaces
                // DestinationMapiCalendar.Recurrence. Only the last line in Recurrence takes
                // effect. Lines without "FREQ=", such as EXDATE, still produce an empty recurrence
                // that overwrites an earlier one.
                if (SourceCalendarItem1.Recurrence != null)
                {
                    foreach (var recPattern in SourceCalendarItem1.Recurrence)
                    {
                        // A fresh recurrence is built for each line, so nothing from an earlier
                        // rule carries over to the next one.
                        MapiCalendarEventRecurrence destrecurrence = new MapiCalendarEventRecurrence();
                        // ClipStart is the date part of Datetime1, which for a timed event is the
                        // UTC start. An event at 23:30 at UTC-05:00 is 04:30 UTC, so ClipStart
                        // falls on the following day. The start-day correction further down
                        // handles this for monthly and yearly rules.
                        destrecurrence.ClipStart = Datetime1.Date;
                        if (recPattern.Contains("FREQ="))
                        {
                            // Matching uses Contains on the whole line, so the checks run in this
                            // order: WEEKLY, DAILY, MONTHLY, YEARLY. A failed pattern leaves the
                            // recurrence without a RecurrencePattern; the errors reported through
                            // RecurrenceError for the last rule become the item's warnings.
                            if (recPattern.Contains("WEEKLY"))
                            {
                                Recuurance_WEEKLY(recPattern, ref destrecurrence, Datetime1, out RecurrenceError);
                            }
                            else if (recPattern.Contains("DAILY"))
                            {
                                Recuurance_DAILY(recPattern, Datetime1, ref destrecurrence);
                            }
                            else if (recPattern.Contains("MONTHLY"))
                            {
                                Recuurance_MONTHLY(recPattern, ref destrecurrence, Datetime1, out RecurrenceError);
                            }
                            else if (recPattern.Contains("YEARLY"))
                            {
                                Recuurance_YEARLY(recPattern, ref destrecurrence, Datetime1, out RecurrenceError);
                            }
                        }
                        // The recurrence borrows the start zone only. If the event has no start
                        // zone, the recurrence is written without TimeZoneStruct.
                        if (timeZone1 != null)
                        {
                            destrecurrence.TimeZoneStruct = new MapiCalendarTimeZone();
                            destrecurrence.TimeZoneStruct.KeyName = timeZone1.Id;
                            destrecurrence.TimeZoneStruct.TimeZoneRules.Add(timeZoneInfo1);
                            // For BYMONTHDAY or BYDAY rules the start may fall on the wrong day
                            // after the UTC shift. It is moved into the recurrence zone and kept
                            // only if the day matches the source day; otherwise the source's own
                            // DateTime is used. The cast fails for weekly and daily patterns, and
                            // all-day events have no Start.DateTime; in those cases the exception
                            // is swallowed and the start stays as it is.
                            if (recPattern.Contains("BYMONTHDAY") || recPattern.Contains("BYDAY"))
                            {
                                try
                                {
                                    var Mo = (MapiCalendarMonthlyRecurrencePattern)destrecurrence.RecurrencePattern;
                                    if (!(DestinationMapiCalendar.StartDate.Day == Mo?.Day && destrecurrence.ClipStart.DayOfWeek == SourceCalendarItem1.Start.DateTime.Value.DayOfWeek))
                                    {
                                        // ConvertTimeBySystemTimeZoneId moves the current start
                                        // into the recurrence zone named by KeyName. The next line
                                        // keeps that value only when its day of month equals the
                                        // day of the source start.
                                        DateTime DestinationStartTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DestinationMapiCalendar.StartDate, destrecurrence.TimeZoneStruct.KeyName);
                                        DestinationMapiCalendar.StartDate = DestinationStartTime.Day == SourceCalendarItem1.Start.DateTime.Value.Day ? DestinationStartTime : SourceCalendarItem1.Start.DateTime.Value;
                                    }
                                }

                                catch (Exception ex)
                                {

                                }
                            }
                        }
                        DestinationMapiCalendar.Recurrence = destrecurrence;
                    }
                }
                // Only attachments that carry file data are copied. Items that have just a name
                // are dropped.
                if (SourceCalendarItem.Attachments.Count > 0)
                {
                    // The Attachments list must exist, because its Count is read with no null
                    // check. Each kept entry is added under its ItemName.
                    foreach (DocumentItem attach in SourceCalendarItem.Attachments)
                    {
                        if (attach.FileData != null)
                        {
                            DestinationMapiCalendar.Attachments.Add(attach.ItemName, attach.FileData);
                        }
                    }
                }

                #endregion
                // Only ParentItemID is copied onto the wrapper here. The recurrence warnings are
                // attached on the next line.
                DestinationItem = new Common.CalendarItem(converterParam.DestinationEmailID, DestinationMapiCalendar);
                DestinationItem.ParentItemID = SourceCalendarItem.ParentItemID;
                // RecurrenceError may be null for events with no recurrence or with only daily
                // rules.
                Helper.AddWarningErrortoItem(DestinationItem, RecurrenceError);
            }
            catch (Exception exp)
            {
                // Any failure above, including time zone lookup, parsing in the daily routine or a
                // missing Organizer, ends here, and the whole event is discarded.
                throw new ConvertException("Error convert CalendarEvent item", new Error(ErrorCode.ItemConvertError, exp));
            }
            return DestinationItem;
        }

        /// <summary>
        /// Maps a YEARLY RRULE onto a monthly MAPI pattern. A year is expressed as a period of 12
        /// months, so INTERVAL=2 gives Period = 24.
        /// </summary>
        private void Recuurance_YEARLY(string recPattern, ref MapiCalendarEventRecurrence Destrecurrence, DateTime StartDateTime, out List<Error> RecurrenceError)
        {
            // The list is created before the try, so the caller always gets a non-null list. It is
            // empty when parsing succeeds and holds one error when parsing throws.
            RecurrenceError = new List<Error>();
            try
            {
                MapiCalendarMonthlyRecurrencePattern Rec = new MapiCalendarMonthlyRecurrencePattern();
                // This is only a starting value. The BYDAY branch below chooses MonthNth or Month.
                Rec.PatternType = MapiCalendarRecurrencePatternType.MonthNth;
                // The value after "COUNT=" is cut at the next ';', so
                // "FREQ=YEARLY;COUNT=5;BYMONTHDAY=3" gives "5". A non-numeric value throws in
                // uint.Parse and ends up in RecurrenceError.
                if (recPattern.Contains("COUNT"))
                {
                    string CountOccur1 = recPattern.Substring(recPattern.IndexOf("COUNT=") + "COUNT=".Length);
                    if (CountOccur1.Contains(";"))
                    {
                        CountOccur1 = CountOccur1.Substring(0, CountOccur1.IndexOf(';'));
                    }
                    // COUNT is capped at 999 occurrences. A larger source value is cut down and
                    // not rejected.
                    Rec.OccurrenceCount = uint.Parse(CountOccur1);

                    if (Rec.OccurrenceCount > 999)
                    {
                        Rec.OccurrenceCount = 999;
                    }
                    Rec.EndType = MapiCalendarRecurrenceEndType.EndAfterNOccurrences;
                }
                if (recPattern.Contains("UNTIL"))
                {
                    string endtime = recPattern.Substring(recPattern.IndexOf("UNTIL=") + "UNTIL=".Length);
                    string lMilliSeconds = null;
                    if (endtime.Contains(";"))
                    {
                        endtime = endtime.Substring(0, endtime.IndexOf(';'));
                    }
                    // UNTIL is read as yyyyMMdd from fixed positions. For "20241231T235959Z" the
                    // date is 2024-12-31. Characters 9 onward without the trailing 'Z' ("235959")
                    // form the extra part.
                    string year = endtime.Substring(0, 4);
                    string Month = endtime.Substring(4, 2);
                    string Day = endtime.Substring(6, 2);
                    if (endtime.Length > 8)
                    {
                        lMilliSeconds = endtime.Substring(9);
                        lMilliSeconds = lMilliSeconds.Substring(0, lMilliSeconds.Length - 1);
                    }
                    DateTime RecEnd = new DateTime(int.Parse(year), int.Parse(Month), int.Parse(Day));
                    if (!string.IsNullOrEmpty(lMilliSeconds))
                    {
                        // AddTicks returns a new DateTime and its result is not stored, so ClipEnd
                        // is always midnight of the UNTIL date.
                        RecEnd.AddTicks(long.Parse(lMilliSeconds));
                    }
                    // When a rule has both COUNT and UNTIL, UNTIL wins: EndType is overwritten
                    // with EndAfterDate and ClipEnd is set.
                    Rec.EndType = MapiCalendarRecurrenceEndType.EndAfterDate;
                    Destrecurrence.ClipEnd = RecEnd;
                    // The rrule string rebuilt here is not used later. It only feeds the unused
                    // GetOccurrenceCount format.
                    string rrule = "FREQ=" + recPattern.Substring(recPattern.IndexOf("FREQ=") + "FREQ=".Length);
                    if (rrule.Contains(";"))
                    {
                        rrule = rrule.Substring(0, rrule.IndexOf(';'));
                    }
                    if (recPattern.Contains("BYDAY"))
                    {
                        rrule += ";BYDAY=" + recPattern.Substring(recPattern.IndexOf("BYDAY=") + "BYDAY=".Length);
                    }
                    if (recPattern.Contains("INTERVAL"))
                    {
                        rrule += ";INTERVAL=" + recPattern.Substring(recPattern.IndexOf("INTERVAL=") + "INTERVAL=".Length);
                    }
                    else
                    {
                        rrule += ";INTERVAL=1";
                    }
                }
                else if (!recPattern.Contains("COUNT"))
                {
                    // NeverEnd is used only when the rule has neither COUNT nor UNTIL.
                    Rec.EndType = MapiCalendarRecurrenceEndType.NeverEnd;
                }

                if (recPattern.Contains("INTERVAL"))
                {
                    string IntervalOccur = recPattern.Substring(recPattern.IndexOf("INTERVAL=") + "INTERVAL=".Length);
                    if (IntervalOccur.Contains(";"))
                    {
                        IntervalOccur = IntervalOccur.Substring(0, IntervalOccur.IndexOf(';'));
                    }
                    // INTERVAL is cut at ';' like COUNT. BYMONTH is never read here, so the month
                    // of the year is not taken from the rule text.
                    Rec.Period = uint.Parse(IntervalOccur) * 12;
                }
                else
                {
                    Rec.Period = 12;
                }

                if (recPattern.Contains("BYDAY"))
                {
                    string noofweekday = recPattern.Substring(recPattern.IndexOf("BYDAY=") + "BYDAY=".Length);

                    if (noofweekday.Contains(";"))
                    {
                        noofweekday = noofweekday.Substring(0, noofweekday.IndexOf(';'));
                    }

                    // Only one leading character is checked as the week number, so "2SU" gives
                    // position 2 and day SU. A negative prefix such as "-1SU" keeps the whole
                    // text, and getWeekIndex("-") returns 0.
                    string noofweek = noofweekday.Substring(0, 1);
                    // For example, "2SU" gives position Second and day Sunday. A plain "SU" has no
                    // digit and keeps its text, and getWeekIndex("S") gives position 0.
                    if (noofweek.Any(char.IsDigit) && int.Parse(noofweek) != 0)
                    {
                        noofweekday = noofweekday.Substring(1);
                    }

                    // Day codes are combined by GetMultipleWeekDetails. A code that still carries
                    // a negative prefix, such as "-1SU", is not recognised there and gives no day
                    // flag.
                    Rec.DayOfWeek = GetMultipleWeekDetails(noofweekday);
                    Rec.Position = getWeekIndex(noofweek);
                    Rec.PatternType = MapiCalendarRecurrencePatternType.MonthNth;
                }
                else
                {
                    // Without BYDAY the pattern is a fixed day of the month, and that day comes
                    // from BYMONTHDAY when it is present.
                    Rec.PatternType = MapiCalendarRecurrencePatternType.Month;
                }

                if (recPattern.Contains("BYSETPOS"))
                {
                    // BYSETPOS is read to the end of the line and not cut at ';'. It only maps to
                    // a position when it is the last rule part, or when the rest happens to match
                    // one of getWeekIndex's values.
                    string On_Set_pos = recPattern.Substring(recPattern.IndexOf("BYSETPOS=") + "BYSETPOS=".Length);
                    // This runs after BYDAY, so a BYSETPOS position overrides the one parsed from
                    // BYDAY, and it forces MonthNth even when there is no BYDAY.
                    Rec.Position = getWeekIndex(On_Set_pos);
                    Rec.PatternType = MapiCalendarRecurrencePatternType.MonthNth;
                }

                if (recPattern.Contains("BYMONTHDAY"))
                {
                    string OccurDay = recPattern.Substring(recPattern.IndexOf("BYMONTHDAY=") + "BYMONTHDAY=".Length);
                    if (OccurDay.Contains(";"))
                    {
                        OccurDay = OccurDay.Substring(0, OccurDay.IndexOf(';'));
                    }
                    // A BYMONTHDAY of 0 is ignored. A negative day such as "-1" throws in
                    // uint.Parse and ends up in RecurrenceError.
                    uint Day = uint.Parse(OccurDay);

                    if (Day > 0)
                    {
                        Rec.Day = Day;
                    }
                }

                // Reached only if every parse above succeeded. After an exception the recurrence
                // keeps no RecurrencePattern.
                Destrecurrence.RecurrencePattern = Rec;
            }

            catch (Exception ex)
            {
                // The original exception sits two levels deep: inside the Error of a
                // ProviderException, which is itself inside the Error that is reported.
                RecurrenceError.Add(new Error(ErrorCode.Exception_Error_Code, new ProviderException("Error in Recurrence", new Error(ErrorCode.Exception_Error_Code, ex))));
            }
        }
        /// <summary>
        /// Maps a MONTHLY RRULE onto a monthly MAPI pattern. It starts as MonthNth and falls back
        /// to Month (fixed day) only when there is no BYDAY.
        /// </summary>
        private void Recuurance_MONTHLY(string recPattern, ref MapiCalendarEventRecurrence Destrecurrence, DateTime StartDate, out List<Error> RecurrenceError)
        {
            // Same contract as the yearly routine: the caller always gets a non-null list, holding
            // one error if parsing threw.
            RecurrenceError = new List<Error>();
            try
            {
                MapiCalendarMonthlyRecurrencePattern Rec = new MapiCalendarMonthlyRecurrencePattern();
                Rec.PatternType = MapiCalendarRecurrencePatternType.MonthNth;
                // COUNT is handled as in the yearly routine, including the cap at 999.
                if (recPattern.Contains("COUNT"))
                {
                    string CountOccur1 = recPattern.Substring(recPattern.IndexOf("COUNT=") + "COUNT=".Length);
                    if (CountOccur1.Contains(";"))
                    {
                        CountOccur1 = CountOccur1.Substring(0, CountOccur1.IndexOf(';'));
                    }
                    Rec.OccurrenceCount = uint.Parse(CountOccur1);

                    if (Rec.OccurrenceCount > 999)
                    {
                        Rec.OccurrenceCount = 999;
                    }
                    Rec.EndType = MapiCalendarRecurrenceEndType.EndAfterNOccurrences;
                }
                // Unlike the weekly and daily routines, UNTIL is not compared with ClipStart here,
                // so an UNTIL before the start still gives EndAfterDate.
                if (recPattern.Contains("UNTIL"))
                {
                    string lMilliSeconds = null;
                    string endtime = recPattern.Substring(recPattern.IndexOf("UNTIL=") + "UNTIL=".Length);
                    if (endtime.Contains(";"))
                    {
                        endtime = endtime.Substring(0, endtime.IndexOf(';'));
                    }
                    string year = endtime.Substring(0, 4);
                    string Month = endtime.Substring(4, 2);
                    string Day = endtime.Substring(6, 2);
                    if (endtime.Length > 8)
                    {
                        lMilliSeconds = endtime.Substring(9);
                        lMilliSeconds = lMilliSeconds.Substring(0, lMilliSeconds.Length - 1);
                    }
                    DateTime RecEnd = new DateTime(int.Parse(year), int.Parse(Month), int.Parse(Day));
                    if (!string.IsNullOrEmpty(lMilliSeconds))
                    {
                        RecEnd.AddTicks(long.Parse(lMilliSeconds));
                    }
                    Rec.EndType = MapiCalendarRecurrenceEndType.EndAfterDate;
                    Destrecurrence.ClipEnd = RecEnd;
                    string rrule = "FREQ=" + recPattern.Substring(recPattern.IndexOf("FREQ=") + "FREQ=".Length);
                    if (rrule.Contains(";"))
                    {
                        rrule = rrule.Substring(0, rrule.IndexOf(';'));
                    }
                    if (recPattern.Contains("BYDAY"))
                    {
                        rrule += ";BYDAY=" + recPattern.Substring(recPattern.IndexOf("BYDAY=") + "BYDAY=".Length);
                    }
                    // Rec.Period is still at its default here, because INTERVAL is parsed further
                    // down. The unused rrule gets whatever that default is and not the source
                    // interval.
                    rrule += ";INTERVAL=" + Rec.Period.ToString();
                }
                else if (!recPattern.Contains("COUNT"))
                {
                    Rec.EndType = MapiCalendarRecurrenceEndType.NeverEnd;
                }

                if (recPattern.Contains("INTERVAL"))
                {
                    string IntervalOccur = recPattern.Substring(recPattern.IndexOf("INTERVAL=") + "INTERVAL=".Length);
                    if (IntervalOccur.Contains(";"))
                    {
                        IntervalOccur = IntervalOccur.Substring(0, IntervalOccur.IndexOf(';'));
                    }
                    // In the monthly pattern Period counts months directly, so INTERVAL=3 gives
                    // Period 3, every third month. The yearly routine multiplies by 12 instead.
                    Rec.Period = uint.Parse(IntervalOccur);
                }
                else
                {
                    Rec.Period = 1;
                }

                if (recPattern.Contains("BYDAY"))
                {
                    string noofweek = null;

                    string noofweekday = recPattern.Substring(recPattern.IndexOf("BYDAY=") + "BYDAY=".Length);
                    if (noofweekday.Contains(";"))
                    {
                        noofweekday = noofweekday.Substring(0, noofweekday.IndexOf(';'));
                    }
                    // A positive example: "3TH" gives noofweek "3", and Replace leaves "TH", so
                    // the pattern is the third Thursday. With "1MO,1FR" every "1" is removed,
                    // leaving "MO,FR" with position First. A BYDAY with no digits leaves noofweek
                    // null, and getWeekIndex(null) returns 0.
                    if (noofweekday.Any(char.IsDigit))
                    {
                        // A negative ordinal uses two characters: "-1FR" gives noofweek "-1" and
                        // day "FR". Replace removes every copy of that text from the day list, not
                        // only the prefix.
                        if (noofweekday.Contains('-'))
                        {
                            noofweek = noofweekday.Substring(0, 2);
                            noofweekday = noofweekday.Replace(noofweek, String.Empty);
                        }
                        else
                        {
                            noofweek = noofweekday.Substring(0, 1);
                            noofweekday = noofweekday.Replace(noofweek, String.Empty);
                        }
                    }

                    Rec.DayOfWeek = GetMultipleWeekDetails(noofweekday);
                    Rec.Position = getWeekIndex(noofweek);
                }
                else
                {
                    // Without BYDAY this becomes a fixed-day monthly pattern.
                    Rec.PatternType = MapiCalendarRecurrencePatternType.Month;
                }

                if (recPattern.Contains("BYSETPOS"))
                {
                    Rec.PatternType = MapiCalendarRecurrencePatternType.MonthNth;
                    // For example, "FREQ=MONTHLY;BYDAY=MO,TU,WE,TH,FR;BYSETPOS=-1" yields "-1".
                    // The position becomes Last, with the five weekdays as flags, which is the
                    // last weekday of the month. As in the yearly routine, the value runs to the
                    // end of the line.
                    string SetPos = recPattern.Substring(recPattern.IndexOf("BYSETPOS=") + "BYSETPOS=".Length);
                    Rec.Position = getWeekIndex(SetPos);
                }

                if (recPattern.Contains("BYMONTHDAY"))
                {
                    string OccurDay = recPattern.Substring(recPattern.IndexOf("BYMONTHDAY=") + "BYMONTHDAY=".Length);
                    if (OccurDay.Contains(";"))
                    {
                        OccurDay = OccurDay.Substring(0, OccurDay.IndexOf(';'));
                    }
                    // A BYMONTHDAY of 0 leaves Rec.Day unset. A negative value throws in
                    // uint.Parse and is reported through RecurrenceError.
                    uint Day = uint.Parse(OccurDay);

                    if (Day > 0)
                    {
                        Rec.Day = Day;
                    }
                }

                // WKST is read only by the monthly and weekly routines. SetFirstDayOfWeek falls
                // back to Sunday for an unknown code.
                if (recPattern.Contains("WKST"))
                {
                    string week = recPattern.Substring(recPattern.IndexOf("WKST=") + "WKST=".Length);
                    if (week.Contains(";"))
                    {
                        week = week.Substring(0, week.IndexOf(';'));
                    }
                    Rec.WeekStartDay = SetFirstDayOfWeek(week);
                }
                // Assigned only after every parse above has succeeded. A failure leaves the
                // recurrence without a pattern.
                Destrecurrence.RecurrencePattern = Rec;
            }

            catch (Exception ex)
            {
                RecurrenceError.Add(new Error(ErrorCode.Exception_Error_Code, new ProviderException("Error in Recurrence", new Error(ErrorCode.Exception_Error_Code, ex))));
            }
        }

        /// <summary>
        /// Turns an RRULE ordinal into a MAPI week position. Only 1 to 4 and -1 are known. Anything
        /// else, including null or "5", gives 0.
        /// </summary>
        private static DayPosition getWeekIndex(string noofweekinmonth)
        {
            DayPosition Position = 0;
            switch (noofweekinmonth)
            {
                case "1":
                    Position = DayPosition.First;
                    break;
                case "2":
                    Position = DayPosition.Second;
                    break;
                case "3":
                    Position = DayPosition.Third;
                    break;
                case "4":
                    Position = DayPosition.Fourth;
                    break;
                case "-1":
                    Position = DayPosition.Last;
                    break;
                default:
                    break;
            }

            return Position;
        }

        /// <summary>
        /// Maps a DAILY RRULE. Unlike the other frequencies it reports no errors: a malformed
        /// COUNT, UNTIL or INTERVAL throws straight to the calendar Convert, and the whole event
        /// fails.
        /// </summary>
        private void Recuurance_DAILY(string recPattern, DateTime StartDate, ref MapiCalendarEventRecurrence Destrecurrence)
        {
            // BYDAY in a daily rule is only copied into the local rrule text; it sets no day
            // filter on this pattern.
            MapiCalendarDailyRecurrencePattern Rec = new MapiCalendarDailyRecurrencePattern();
            Rec.PatternType = MapiCalendarRecurrencePatternType.Day;
            // COUNT is read as in the other routines and capped at 999.
            if (recPattern.Contains("COUNT"))
            {
                string CountOccur1 = recPattern.Substring(recPattern.IndexOf("COUNT=") + "COUNT=".Length);
                if (CountOccur1.Contains(";"))
                {
                    CountOccur1 = CountOccur1.Substring(0, CountOccur1.IndexOf(';'));
                }
                Rec.OccurrenceCount = uint.Parse(CountOccur1);

                if (Rec.OccurrenceCount > 999)
                {
                    Rec.OccurrenceCount = 999;
                }

                Rec.EndType = MapiCalendarRecurrenceEndType.EndAfterNOccurrences;
            }
            if (recPattern.Contains("UNTIL"))
            {
                string lMilliSeconds = null;
                string endtime = recPattern.Substring(recPattern.IndexOf("UNTIL=") + "UNTIL=".Length);
                if (endtime.Contains(";"))
                {
                    endtime = endtime.Substring(0, endtime.IndexOf(';'));
                }
                string year = endtime.Substring(0, 4);
                string Month = endtime.Substring(4, 2);
                string Day = endtime.Substring(6, 2);
                if (endtime.Length > 8)
                {
                    lMilliSeconds = endtime.Substring(9);
                    lMilliSeconds = lMilliSeconds.Substring(0, lMilliSeconds.Length - 1);
                }
                DateTime RecEnd = new DateTime(int.Parse(year), int.Parse(Month), int.Parse(Day));
                if (!string.IsNullOrEmpty(lMilliSeconds))
                {
                    RecEnd.AddTicks(long.Parse(lMilliSeconds));
                }
                // If UNTIL falls before the start day, only ClipEnd is set. It comes from
                // Convert.ToDateTime on the raw UNTIL text, and that compact form may not parse.
                // EndType is not set to EndAfterDate on this path.
                if (Destrecurrence.ClipStart > RecEnd)
                {
                    Destrecurrence.ClipEnd = System.Convert.ToDateTime(endtime);
                }
                else
                {
                    // Only an UNTIL on or after ClipStart sets EndAfterDate. Otherwise EndType
                    // stays as set before: EndAfterNOccurrences if COUNT was present, or the
                    // pattern's default.
                    Rec.EndType = MapiCalendarRecurrenceEndType.EndAfterDate;
                    Destrecurrence.ClipEnd = RecEnd;
                    string rrule = "FREQ=" + recPattern.Substring(recPattern.IndexOf("FREQ=") + "FREQ=".Length);
                    if (rrule.Contains(";"))
                    {
                        rrule = rrule.Substring(0, rrule.IndexOf(';'));
                    }
                    if (recPattern.Contains("BYDAY"))
                    {
                        rrule += ";BYDAY=" + recPattern.Substring(recPattern.IndexOf("BYDAY=") + "BYDAY=".Length);
                    }
                    // As in the monthly routine, Rec.Period has not been parsed yet at this point,
                    // so the appended value is its default.
                    rrule += ";INTERVAL=" + Rec.Period.ToString();
                }
            }
            else if (!recPattern.Contains("COUNT"))
            {
                Rec.EndType = MapiCalendarRecurrenceEndType.NeverEnd;
            }

            // Period counts days: INTERVAL=2 means every other day, and a missing INTERVAL gives
            // 1.
            if (recPattern.Contains("INTERVAL"))
            {
                string IntervalOccur = recPattern.Substring(recPattern.IndexOf("INTERVAL=") + "INTERVAL=".Length);
                if (IntervalOccur.Contains(";"))
                {
                    IntervalOccur = IntervalOccur.Substring(0, IntervalOccur.IndexOf(';'));
                }
                Rec.Period = uint.Parse(IntervalOccur);
            }
            else
            {
                Rec.Period = 1;
            }
            // There is no try here, so an exception from this routine goes straight to the catch
            // in the calendar Convert.
            Destrecurrence.RecurrencePattern = Rec;
        }
        /// <summary>
        /// Maps a WEEKLY RRULE. BYDAY here lists plain weekdays, such as "MO,WE,FR", which are
        /// combined into one flag set.
        /// </summary>
        private void Recuurance_WEEKLY(string recPattern, ref MapiCalendarEventRecurrence Destrecurrence, DateTime StartDate, out List<Error> RecurrenceError)
        {
            // Same contract as the monthly and yearly routines: a non-null list, holding one error
            // if parsing threw.
            RecurrenceError = new List<Error>();
            try
            {
                // The weekly pattern type is fixed. COUNT, UNTIL and INTERVAL are parsed as in the
                // daily routine, including the ClipStart check on UNTIL.
                MapiCalendarWeeklyRecurrencePattern Rec = new MapiCalendarWeeklyRecurrencePattern();
                Rec.PatternType = MapiCalendarRecurrencePatternType.Week;
                if (recPattern.Contains("COUNT"))
                {
                    string CountOccur1 = recPattern.Substring(recPattern.IndexOf("COUNT=") + "COUNT=".Length);
                    if (CountOccur1.Contains(";"))
                    {
                        CountOccur1 = CountOccur1.Substring(0, CountOccur1.IndexOf(';'));
                    }
                    Rec.OccurrenceCount = uint.Parse(CountOccur1);

                    if (Rec.OccurrenceCount > 999)
                    {
                        Rec.OccurrenceCount = 999;
                    }
                    Rec.EndType = MapiCalendarRecurrenceEndType.EndAfterNOccurrences;
                }
                if (recPattern.Contains("UNTIL"))
                {
                    string lMilliSeconds = null;
                    string endtime = recPattern.Substring(recPattern.IndexOf("UNTIL=") + "UNTIL=".Length);
                    if (endtime.Contains(";"))
                    {
                        endtime = endtime.Substring(0, endtime.IndexOf(';'));
                    }
                    string year = endtime.Substring(0, 4);
                    string Month = endtime.Substring(4, 2);
                    string Day = endtime.Substring(6, 2);
                    if (endtime.Length > 8)
                    {
                        lMilliSeconds = endtime.Substring(9);
                        lMilliSeconds = lMilliSeconds.Substring(0, lMilliSeconds.Length - 1);
                    }
                    DateTime RecEnd = new DateTime(int.Parse(year), int.Parse(Month), int.Parse(Day));
                    if (!string.IsNullOrEmpty(lMilliSeconds))
                    {
                        RecEnd.AddTicks(long.Parse(lMilliSeconds));
                    }
                    if (Destrecurrence.ClipStart > RecEnd)
                    {
                        Destrecurrence.ClipEnd = System.Convert.ToDateTime(endtime);
                    }
                    else
                    {
                        Rec.EndType = MapiCalendarRecurrenceEndType.EndAfterDate;
                        Destrecurrence.ClipEnd = RecEnd;
                        string rrule = "FREQ=" + recPattern.Substring(recPattern.IndexOf("FREQ=") + "FREQ=".Length);
                        if (rrule.Contains(";"))
                        {
                            rrule = rrule.Substring(0, rrule.IndexOf(';'));
                        }
                        if (recPattern.Contains("BYDAY"))
                        {
                            rrule += ";BYDAY=" + recPattern.Substring(recPattern.IndexOf("BYDAY=") + "BYDAY=".Length);
                        }
                        if (recPattern.Contains("INTERVAL"))
                        {
                            rrule += ";INTERVAL=" + recPattern.Substring(recPattern.IndexOf("INTERVAL=") + "INTERVAL=".Length);
                        }
                        else
                        {
                            rrule += ";INTERVAL=1";
                        }
                    }
                }
                else if (!recPattern.Contains("COUNT"))
                {
                    Rec.EndType = MapiCalendarRecurrenceEndType.NeverEnd;
                }
                if (recPattern.Contains("INTERVAL"))
                {
                    string IntervalOccur = recPattern.Substring(recPattern.IndexOf("INTERVAL=") + "INTERVAL=".Length);
                    if (IntervalOccur.Contains(";"))
                    {
                        IntervalOccur = IntervalOccur.Substring(0, IntervalOccur.IndexOf(';'));
                    }
                    // Period counts weeks: INTERVAL=2 gives every second week, and a missing
                    // INTERVAL gives 1.
                    Rec.Period = uint.Parse(IntervalOccur);
                }
                else
                {
                    Rec.Period = 1;
                }

                if (recPattern.Contains("BYDAY"))
                {
                    string noofweekday = recPattern.Substring(recPattern.IndexOf("BYDAY=") + "BYDAY=".Length);
                    if (noofweekday.Contains(";"))
                    {
                        noofweekday = noofweekday.Substring(0, noofweekday.IndexOf(';'));
                    }
                    // For example, "MO,WE,FR" gives Monday | Wednesday | Friday. Without BYDAY,
                    // DayOfWeek keeps the pattern's default.
                    Rec.DayOfWeek = GetMultipleWeekDetails(noofweekday);
                }

                // WKST=MO makes Monday the first day of the week. Without WKST, WeekStartDay keeps
                // its default.
                if (recPattern.Contains("WKST"))
                {
                    string week = recPattern.Substring(recPattern.IndexOf("WKST=") + "WKST=".Length);
                    if (week.Contains(";"))
                    {
                        week = week.Substring(0, week.IndexOf(';'));
                    }
                    Rec.WeekStartDay = SetFirstDayOfWeek(week);
                }
                Destrecurrence.RecurrencePattern = Rec;
            }
            catch (Exception ex)
            {
                // Wrapped the same way as in the monthly and yearly routines, so the event still
                // converts but carries this as a warning.
                RecurrenceError.Add(new Error(ErrorCode.Exception_Error_Code, new ProviderException("Error in Recurrence", new Error(ErrorCode.Exception_Error_Code, ex))));
            }
        }
        /// <summary>
        /// Counts the occurrences of an RRULE between two dates with Aspose's recurrence engine.
        /// The DTSTART written is a date with no time, so occurrences are whole days.
        /// </summary>
        private static uint GetOccurrenceCount(DateTime start, DateTime endBy, string rrule)
        {
            // For example, with rrule "FREQ=WEEKLY;INTERVAL=2" the text is "DTSTART:" plus the
            // start as yyyyMMdd, then a CRLF, then "RRULE:FREQ=WEEKLY;INTERVAL=2".
            var iCalendarData = string.Join("\r\n", new[]
            {
                $"DTSTART:{start.ToString("yyyyMMdd")}",
                $"RRULE:{rrule}"
            });
            Aspose.Email.Calendar.Recurrences.CalendarRecurrence recurrence = new Aspose.Email.Calendar.Recurrences.CalendarRecurrence(iCalendarData);
            // The result is the number of occurrences generated between start and endBy, cast to
            // uint.
            var Total_list = recurrence.GenerateOccurrences(start, endBy);
            return (uint)Total_list.Count;
        }

        /// <summary>
        /// Turns an RRULE WKST code into a DayOfWeek. Unknown or missing codes fall back to Sunday.
        /// </summary>
        private DayOfWeek SetFirstDayOfWeek(string f_day)
        {
            DayOfWeek dayOfWeek = DayOfWeek.Sunday;
            switch (f_day)
            {
                case "MO":
                    dayOfWeek = DayOfWeek.Monday;
                    break;
                case "TU":
                    dayOfWeek = DayOfWeek.Tuesday;
                    break;
                case "WE":
                    dayOfWeek = DayOfWeek.Wednesday;
                    break;
                case "TH":
                    dayOfWeek = DayOfWeek.Thursday;
                    break;
                case "FR":
                    dayOfWeek = DayOfWeek.Friday;
                    break;
                case "SA":
                    dayOfWeek = DayOfWeek.Saturday;
                    break;
                case "SU":
                    dayOfWeek = DayOfWeek.Sunday;
                    break;
                default:
                    break;
            }
            return dayOfWeek;
        }
        /// <summary>
        /// ORs together every weekday code in a list separated by ',' or ';'. Unknown codes repeat
        /// the previous day's flag, and an empty or null input gives 0.
        /// </summary>
        private MapiCalendarDayOfWeek GetMultipleWeekDetails(string f_day)
        {
            MapiCalendarDayOfWeek dayOfWeek = 0;
            MapiCalendarDayOfWeek tmp = 0;
            if (!string.IsNullOrEmpty(f_day))
            {
                // A list is split on both ',' and ';'. Parts that are empty after trimming are
                // skipped, so "MO,,FR" gives Monday | Friday.
                if (f_day.Contains(";") || f_day.Contains(","))
                {
                    var weekdays = f_day.Split(new char[] { ';', ',' });
                    for (int i = 0; i < weekdays.Length; i++)
                    {
                        string d = weekdays[i];
                        if (!string.IsNullOrEmpty(d.Trim()))
                        {
                            string day = d.Trim();
                            switch (day)
                            {
                                case "MO":
                                    tmp = MapiCalendarDayOfWeek.Monday;
                                    break;
                                case "TU":
                                    tmp = MapiCalendarDayOfWeek.Tuesday;
                                    break;
                                case "WE":
                                    tmp = MapiCalendarDayOfWeek.Wednesday;
                                    break;
                                case "TH":
                                    tmp = MapiCalendarDayOfWeek.Thursday;
                                    break;
                                case "FR":
                                    tmp = MapiCalendarDayOfWeek.Friday;
                                    break;
                                case "SA":
                                    tmp = MapiCalendarDayOfWeek.Saturday;
                                    break;
                                case "SU":
                                    tmp = MapiCalendarDayOfWeek.Sunday;
                                    break;
                            }
                            dayOfWeek |= tmp;
                        }
                    }
                }
                else
                {
                    // A single code is matched after trimming. An unknown single code gives 0, not
                    // a repeated flag.
                    if (!string.IsNullOrEmpty(f_day.Trim()))
                    {
                        string day = f_day.Trim();
                        switch (day)
                        {
                            case "MO":
                                dayOfWeek = MapiCalendarDayOfWeek.Monday;
                                break;
                            case "TU":
                                dayOfWeek = MapiCalendarDayOfWeek.Tuesday;
                                break;
                            case "WE":
                                dayOfWeek = MapiCalendarDayOfWeek.Wednesday;
                                break;
                            case "TH":
                                dayOfWeek = MapiCalendarDayOfWeek.Thursday;
                                break;
                            case "FR":
                                dayOfWeek = MapiCalendarDayOfWeek.Friday;
                                break;
                            case "SA":
                                dayOfWeek = MapiCalendarDayOfWeek.Saturday;
                                break;
                            case "SU":
                                dayOfWeek = MapiCalendarDayOfWeek.Sunday;
                                break;
                        }
                    }
                }
            }

            return dayOfWeek;
        }
        /// <summary>
        /// Encodes the time as a FILETIME (100-ns ticks since 1601 UTC) in little-endian byte
        /// order, which is how PR_CREATION_TIME is stored. The unchecked cast is needed because the
        /// top-byte mask does not fit in a signed long.
        /// </summary>
        private static byte[] convertDateTime(DateTime t)
        {
            // ToFileTime converts to UTC first and treats an Unspecified value as local, so the
            // stored value depends on the DateTime's Kind.
            long lTicks = t.ToFileTime();
            // Byte i holds bits 8*i to 8*i+7, lowest first. For example, ticks 0x0102030405060708
            // become the bytes 08 07 06 05 04 03 02 01.
            return new byte[] {
                (byte)((lTicks & 0x00000000000000FF)),
                (byte)((lTicks & 0x000000000000FF00) >> 8),
                (byte)((lTicks & 0x0000000000FF0000) >> 16),
                (byte)((lTicks & 0x00000000FF000000) >> 24),
                (byte)((lTicks & 0x000000FF00000000) >> 32),
                (byte)((lTicks & 0x0000FF0000000000) >> 40),
                (byte)((lTicks & 0x00FF000000000000) >> 48),
                (byte)((lTicks & unchecked((long)0xFF00000000000000)) >> 56),
                };
        }
        #endregion
        #region Email


        /// <summary>
        /// Converts a Gmail message fetched in raw form. The raw MIME is decoded once, then read as
        /// text for the subject, the creation date and the Raw copy, and also loaded as a
        /// MailMessage. Attachment types and priority are changed before FromMailMessage, so the
        /// changes are part of what it converts. The result is wrapped, its parent label is renamed
        /// through EmailFolderMappings, and the read flag is cleared for UNREAD messages. A null
        /// Raw throws and is wrapped like any other failure.
        /// </summary>
        public override Common.EmailItem Convert(EmailItem SourceEmailItem, ConverterParam converterParam)
        {
            Common.EmailItem DestinationItem = null;
            try
            {
                // Messages with no label are placed under CATEGORY_PERSONAL. Because of this
                // assignment, the empty check just below can never throw.
                if (string.IsNullOrEmpty(SourceEmailItem.ParentItemID))
                    SourceEmailItem.ParentItemID = "CATEGORY_PERSONAL";
                if (string.IsNullOrEmpty(SourceEmailItem.ParentItemID))
                {
                    throw new InvalidArguementException("ParentId of the Item is null or empty");
                }

                #region Variable           

                // The wrapper's Item must be a Gmail Message; any other type throws and is
                // wrapped.
                Message SourceMessage = (Message)SourceEmailItem.Item;

                #endregion

                // Gmail returns Raw as base64url. '-' and '_' are mapped back to '+' and '/'
                // before standard base64 decoding.
                byte[] Byte = System.Convert.FromBase64String(SourceMessage.Raw.Replace("-", "+").Replace("_", "/"));
                // The bytes are also read as UTF-8 text, which is used for header lookups and
                // stored as Raw. MailMessage.Load below parses the original bytes, so content that
                // is not UTF-8 only affects the text copy.
                string Properties = Encoding.UTF8.GetString(Byte, 0, Byte.Length);
                // An empty subject here makes ItemName fall back to the source wrapper's name.
                var EmailSubject = Helper.GetEmailSubject(Properties);
                MailMessage mmsg = MailMessage.Load(new MemoryStream(Byte));
                foreach (var attachment in mmsg.Attachments)
                {
                    // Attached .eml files are forced to application/octet-stream so they stay
                    // attachments. Otherwise they could be embedded as message parts when
                    // converted to MAPI.
                    if (Path.GetExtension(attachment.Name).ToLower() == ".eml" && attachment.ContentType.MediaType != "application/octet-stream")
                        attachment.ContentType.MediaType = "application/octet-stream";
                }

                // Must run before FromMailMessage below so the High priority is part of the
                // converted message.
                if (SourceMessage.LabelIds != null && SourceMessage.LabelIds.Contains("IMPORTANT"))
                    mmsg.Priority = MailPriority.High;

                var destMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(mmsg);

                // A missing or unparsable creation date in the MIME headers is ignored. The
                // message keeps whatever creation time the MAPI conversion gave it.
                try
                {                    
                    var CreationTime = System.Convert.ToDateTime(Helper.GetCreationDateFromMimeContent(Properties));
                    var pro1 = new MapiProperty(MapiPropertyTag.PR_CREATION_TIME, convertDateTime(CreationTime));
                    destMessage.SetProperty(pro1);
                }
                catch (Exception ex)
                {
                }
                #region  GetEmailBodyFromSource

                // The wrapper takes its name from the parsed subject, and its date and size from
                // the source wrapper.
                DestinationItem = new Common.EmailItem(converterParam.DestinationEmailID, destMessage)
                {
                    ItemName = string.IsNullOrEmpty(EmailSubject) ? SourceEmailItem.ItemName : EmailSubject,
                    ItemDateTime = SourceEmailItem.ItemDateTime,
                    SizeEstimate = SourceEmailItem.SizeEstimate
                };
                #endregion

                // System labels such as INBOX or SENT are renamed to the Outlook folder names from
                // EmailFolderMappings. User labels pass through unchanged.
                if (!string.IsNullOrEmpty(SourceEmailItem.ParentItemID) && EmailFolderMappings.Keys.Contains(SourceEmailItem.ParentItemID))
                    SourceEmailItem.ParentItemID = EmailFolderMappings[SourceEmailItem.ParentItemID];
                // The source wrapper's ParentItemID was overwritten on the line above as well.
                // After this call it holds the Outlook folder name, not the Gmail label ID, for
                // mapped labels.
                DestinationItem.ParentItemID = SourceEmailItem.ParentItemID;


                // Raw holds the decoded MIME text, not the base64url form.
                DestinationItem.Raw = Properties;
                // The read flag is cleared only for messages labelled UNREAD. Others keep the
                // flags that FromMailMessage set.
                if (SourceMessage.LabelIds != null && SourceMessage.LabelIds.Contains("UNREAD"))
                {
                    destMessage.SetMessageFlags(destMessage.Flags & ~Aspose.Email.Mapi.MapiMessageFlags.MSGFLAG_READ);
                }
            }
            catch (Exception exp)
            {
                // Any failure, from decoding through MAPI conversion, discards the message and
                // reports ItemConvertError with the original exception inside.
                throw new ConvertException("Error convert Email item", new Error(ErrorCode.ItemConvertError, exp));
            }
            return DestinationItem;
        }

        #endregion
        #region Folder

        /// <summary>
        /// Converts a folder or label. For email, a path "A/B/C" is given its parent from the
        /// folder already mapped at "A/B". Its name is made relative to that parent, and a counter
        /// is added when the same name already exists under the same parent.
        /// </summary>
        public override Common.FolderItem Convert(Common.FolderItem SourceFolderItem, ConverterParam converterParam)
        {
            #region Validation
            // Filled only for nested email folders, and used to make the name relative to the
            // parent.
            PrinoVex.Web.DataProvider.Model.Resource.Folder EmailDestinationParentFolder = null;
            #endregion

            Common.FolderItem DestinationFolderItem = null;
            // Used only when a root-level user folder has the same name as an Outlook system
            // folder.
            int _AppendCounter = 0;

            try
            {
                // Makes sure a warnings list exists on the source folder before any branch runs.
                if (SourceFolderItem.WarningErrors == null)
                {
                    SourceFolderItem.WarningErrors = new List<Error>();
                }
                switch (SourceFolderItem.FolderType)
                {
                    #region Email Folder
                    case FolderType.EmailFolder:
                        {
                            if (SourceFolderItem.Path.Contains('/'))
                            {
                                // For "Work/2023/Q1" the parent path is "Work/2023", everything
                                // before the last '/'.
                                string parentPath = SourceFolderItem.Path.Substring(0, SourceFolderItem.Path.LastIndexOf('/'));

                                // The parent's source ID is looked up by source path among the
                                // folders already listed. If the parent is not listed yet,
                                // ParentItemID becomes null, and the folder is then treated as
                                // root-level below.
                                SourceFolderItem.ParentItemID = converterParam.Folders.Where(folder => folder.SourcePath == parentPath).Select(folder => folder.SourceID).FirstOrDefault();
                                EmailDestinationParentFolder = HandlerHelper.GetEmailDestinationParentFolder(SourceFolderItem, converterParam);
                                if (EmailDestinationParentFolder != null)
                                {
                                    // The +1 skips the '/' after the parent path. With parent
                                    // "Work" and path "Work/2023/Q1", the name becomes "2023/Q1".
                                    SourceFolderItem.ItemName = SourceFolderItem.Path.Substring(EmailDestinationParentFolder.SourcePath.Length + 1);
                                }
                                else
                                {
                                    SourceFolderItem.ItemName = SourceFolderItem.Path;
                                }
                            }
                            else
                            {
                                // A top-level email folder must carry a Gmail Label, and its Name
                                // becomes the item name.
                                SourceFolderItem.ItemName = ((Gma.Label)SourceFolderItem.Item).Name;
                            }
                            // Counts listed folders with the same destination name and the same
                            // source parent. For example, two existing "Projects" folders under
                            // that parent give 2, and the name is passed with 2 to
                            // PrepareFileFolderNameWithCounter.
                            int DuplicateFolerCounter = converterParam.Folders.Where(folder => folder.DestinationName == SourceFolderItem.ItemName && folder.SourceParentID == SourceFolderItem.ParentItemID).Count();
                            if (DuplicateFolerCounter > 0)
                            {
                                SourceFolderItem.ItemName = Helper.PrepareFileFolderNameWithCounter(SourceFolderItem.ItemName, DuplicateFolerCounter);
                            }
                            DestinationFolderItem = new Common.FolderItem(converterParam.DestinationEmailID, SourceFolderItem) { ItemName = SourceFolderItem.ItemName };
                        }
                        break;
                    case FolderType.Exchange:
                        {
                            // Exchange folders are converted entirely by the base class and skip
                            // the renaming block below.
                            DestinationFolderItem = base.Convert(SourceFolderItem, converterParam);
                        }
                        break;
                    #endregion
                    #region Contact Folder

                    case FolderType.Contacts:
                        // A contact folder whose Item is not a ContactGroup produces no
                        // destination item here.
                        if (SourceFolderItem.Item is Contact.ContactGroup)
                        {
                            var SourceContactGroup = (Contact.ContactGroup)SourceFolderItem.Item;
                            // Only the group name is carried into a new group object. Nothing else
                            // on the source group is copied.
                            Contact.ContactGroup DestinationContactGroup = new Contact.ContactGroup
                            {
                                Name = SourceContactGroup.Name
                            };

                            DestinationFolderItem = new Common.FolderItem(converterParam.DestinationEmailID, DestinationContactGroup);
                        }
                        break;

                    #endregion
                    #region CalendarEvent Folder
                    case FolderType.CalendarEvents:
                    case FolderType.Tasks:
                        if (SourceFolderItem.Item is VC.CalendarListEntry)
                        {
                            var SourceCalendarListEntry = (VC.CalendarListEntry)SourceFolderItem.Item;

                            // The source entry object itself is reused, not copied. Clearing Id
                            // and ETag also changes SourceFolderItem.Item.
                            var DestinationCalendarListEntry = SourceCalendarListEntry;
                            // After this the entry has no source Id or ETag, and the source
                            // wrapper's Item sees the same change.
                            DestinationCalendarListEntry.Id = null;
                            DestinationCalendarListEntry.ETag = null;
                            DestinationFolderItem = new Common.FolderItem(converterParam.DestinationEmailID, DestinationCalendarListEntry);
                        }
                        break;
                        #endregion CalendarEvent Folder
                }

                // Root-level folders whose names match a system label are renamed and marked root.
                // A user folder that already has an Outlook reserved name, such as "Inbox", gets a
                // counter suffix so it does not merge with the system folder. This block assumes
                // the switch above produced a DestinationFolderItem; contact or calendar items of
                // other types leave it null.
                if (SourceFolderItem.FolderType != FolderType.Exchange)
                {
                    // Only folders with a non-empty path and no resolved parent are checked
                    // against the system names.
                    if (SourceFolderItem.Path.Length != 0 && SourceFolderItem.ParentItemID == null)
                    {
                        // A root label named by a system key, such as "SENT", is renamed to "Sent
                        // Items" and flagged as a root folder.
                        if (EmailFolderMappings.Keys.Contains(SourceFolderItem.ItemName))
                        {
                            SourceFolderItem.ItemName = EmailFolderMappings[SourceFolderItem.ItemName];
                            DestinationFolderItem.IsRootFolder = true;
                        }
                        else if (EmailFolderMappings.Values.Contains(SourceFolderItem.ItemName))
                        {
                            // A user folder named like an Outlook folder, such as "Inbox", gets a
                            // counter one higher than the number of listed folders already using
                            // that name. With none listed yet, the counter is 1.
                            _AppendCounter = converterParam.Folders.Where(folder => folder.DestinationName == SourceFolderItem.ItemName).Count();
                            SourceFolderItem.ItemName = Helper.PrepareFileFolderNameWithCounter(SourceFolderItem.ItemName, _AppendCounter = _AppendCounter + 1);
                        }
                    }
                    // A root flag set by the mapping above is kept. Otherwise the source's flag is
                    // copied.
                    DestinationFolderItem.IsRootFolder = DestinationFolderItem.IsRootFolder ? DestinationFolderItem.IsRootFolder : SourceFolderItem.IsRootFolder;
                    DestinationFolderItem.FolderType = SourceFolderItem.FolderType;

                    // Path, parent, date, ID and the final, possibly renamed, name are copied
                    // last, so the destination reflects every rename made above.
                    DestinationFolderItem.Path = SourceFolderItem.Path;
                    DestinationFolderItem.ParentItemID = SourceFolderItem.ParentItemID;
                    DestinationFolderItem.ItemDateTime = SourceFolderItem.ItemDateTime;
                    DestinationFolderItem.ItemID = SourceFolderItem.ItemID;
                    DestinationFolderItem.ItemName = SourceFolderItem.ItemName;
                }
            }
            catch (Exception exp)
            {
                // Any failure, including a lookup or cast above, discards the folder and is
                // reported as ItemConvertError.
                throw new ConvertException("Error convert folder item", new Error(ErrorCode.ItemConvertError, exp));
            }
            // For email, contact and calendar folders this is the item built in the switch, with
            // its fields overwritten by the block above.
            return DestinationFolderItem;
        }

        #endregion
    }
}
