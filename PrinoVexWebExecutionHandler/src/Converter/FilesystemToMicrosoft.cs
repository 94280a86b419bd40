/*
 * Converts items read from a file-system backup into Microsoft destination objects: raw email text
 * becomes an EWS message or an .eml drive item, files and directories become Graph drive items,
 * vCards become Graph contacts and appointments become Graph events. Each Convert override finds
 * the destination parent through GetFolder or the converterParam.Folders mappings and wraps the
 * result for converterParam.DestinationEmailID. Calendar items pass through an MSG round trip into
 * a MapiCalendar, and SetDateTimezone must run before SetRecurrence, which reads the zones it
 * sets. ParentFolder and the registry zone cache in TimezoneCollection are instance state shared
 * across calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Email.Calendar;
using Aspose.Email.Mapi;
using Aspose.Email.PersonalInfo.VCard;
using log4net;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Newtonsoft.Json;
using PrinoVex.Forensic.IndexerItems;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Resource;
using PrinoVex.Web.LotusNotes.NSFServiceContract;
using PrinoVex.Web.ExecutionHandler.Converter;
using File = System.IO.File;
using Error = PrinoVex.Web.Common.Error;
using Folder = PrinoVex.Web.DataProvider.Model.Resource.Folder;
using FolderItem = PrinoVex.Web.Common.FolderItem;
using CalendarItem = PrinoVex.Web.Common.CalendarItem;
using FolderType = PrinoVex.Web.Common.FolderType;

namespace PrinoVex.Web.ExecutionHandler.Converter
{
    /// <summary>
    /// Overrides the BaseImportConverter Convert methods, one per item kind. A single instance
    /// keeps its zone cache between calls, so reusing one converter avoids re-reading the registry
    /// for every calendar item.
    /// </summary>
    public class FilesystemToMicrosoft : BaseImportConverter
    {
        /// <summary>
        /// Written by the email Convert on every call from GetFolder and read back in the same
        /// call. A later email conversion on the same instance overwrites it.
        /// </summary>
        Folder ParentFolder;
        /// <summary>
        /// A regex character class used by ConvertEMLMime. Each listed character matches on its
        /// own, so a name can have several separate matches.
        /// </summary>
        string InvalidCharacterSet;
        /// <summary>
        /// Each match is replaced by this single character, so sanitising never changes the length
        /// of a name. For example, "a:b*c.eml" becomes "a_b_c.eml".
        /// </summary>
        string ReplaceString;
        /// <summary>
        /// Holds one entry per registry time zone, pairing its display text with its key name. It
        /// stays empty until the first GetTimeZone call fills it.
        /// </summary>
        protected List<StructTimeZone> TimezoneCollection;

        /// <summary>
        /// Every field is set here. The zone list starts empty, which is the signal GetTimeZone
        /// uses to load the registry on first use.
        /// </summary>
        public FilesystemToMicrosoft()
        {
            InvalidCharacterSet = "[*:<>\u001C\u001C?\u001C\u001C/|\"#%,\t\r]";
            ReplaceString = "_";
            TimezoneCollection = new List<StructTimeZone>();
        }
        #region Conversion Functions
        /// <summary>
        /// Builds an unsent EWS message whose whole content is the source's raw MIME text and puts
        /// it under the mapped parent folder. The ExchangeService is created only so the message
        /// object can be constructed; this method never binds or sends it. Every failure is
        /// rethrown as a ConvertException with the original exception inside.
        /// </summary>
        public override EmailItem Convert(EmailItem SourceEmailItem, ConverterParam converterParam)
        {
            EmailItem emailItem = null;
            EmailMessage msgg = new EmailMessage(new ExchangeService());
            try
            {
                // The flag is set explicitly to NotFlagged, so the destination message carries a
                // known flag state rather than none.
                msgg.Flag = new Microsoft.Exchange.WebServices.Data.Flag();
                msgg.Flag.FlagStatus = Microsoft.Exchange.WebServices.Data.ItemFlagStatus.NotFlagged;

                // These extended properties are set on the EWS message before the MIME content is
                // attached. The two SystemTime values are written as invariant UTC strings with a
                // Z suffix.
                msgg.SetExtendedProperty(new ExtendedPropertyDefinition(0x0E07, Microsoft.Exchange.WebServices.Data.MapiPropertyType.Integer), "1");

                DateTime d = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // The epoch value assigned just above is always overwritten by the source item's
                // time in UTC.
                d = SourceEmailItem.ItemDateTime.ToUniversalTime();

                // Both properties receive the same UTC text. For example, a source time of 10:30
                // local at UTC+02:00 is written as 08:30:00 with a Z suffix. The second
                // ToUniversalTime leaves the value unchanged, because d already has Utc kind.
                msgg.SetExtendedProperty(new ExtendedPropertyDefinition(0x0039, Microsoft.Exchange.WebServices.Data.MapiPropertyType.SystemTime), d.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
                msgg.SetExtendedProperty(new ExtendedPropertyDefinition(0x0E06, Microsoft.Exchange.WebServices.Data.MapiPropertyType.SystemTime), d.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
                // Encoding.GetBytes throws on a null string, so an email with no raw text fails
                // here and ends up in the ConvertException below.
                byte[] MsgBytes = Encoding.UTF8.GetBytes(SourceEmailItem.Raw);

                // The raw text is encoded as UTF-8 bytes and becomes the full MIME body of the
                // message.
                msgg.MimeContent = new MimeContent("unicode", MsgBytes);

                // When no mapping exists for the source parent, GetFolder's null result makes the
                // destination parent the literal "ROOT".
                ParentFolder = GetFolder(SourceEmailItem.ParentItemID, converterParam);

                // The destination keeps the source ItemID, size estimate and read state, so
                // results can be matched back to the backup item.
                emailItem = new EmailItem(converterParam.DestinationEmailID, msgg)
                {
                    ItemID = SourceEmailItem.ItemID,
                    SizeEstimate = SourceEmailItem.SizeEstimate,
                    ParentItemID = ParentFolder == null ? "ROOT" : ParentFolder.DestinationID,
                    IsRead = SourceEmailItem.IsRead
                };
            }
            catch (Exception ex)
            {
                // Every error is reported with the FILE_NOT_FOUND code, whatever its real cause.
                // The caught exception is kept inside the Error.
                throw new ConvertException("Error convert email item", new Error(ErrorCode.FILE_NOT_FOUND, ex));
            }
            return emailItem;
        }

        /// <summary>
        /// Re-packages an email as a document: the raw MIME bytes become the data of a Graph drive
        /// item named *.eml and typed message/rfc822. The item goes to whichever destination folder
        /// is mapped from the source id "Document_EmailFolder".
        /// </summary>
        public override DocumentItem ConvertEMLMime(EmailItem SourceEmailItem, ConverterParam converterParam)
        {
            byte[] btArrayRawMime = null;
            DocumentItem docItem = null;
            // Only the part after the last '/' is kept. For example, "Inbox/msg1.txt" gives
            // "msg1.txt", and a name with no '/' is kept whole. This line runs before the try, so
            // a null ItemName throws here unwrapped.
            string emailName = SourceEmailItem.ItemName.Split('/').Last();

            try
            {
                // The raw text is the message's MIME text, as the file system provider reads it;
                // it is stored as UTF-8 bytes, as Convert above writes it.
                btArrayRawMime = System.Text.Encoding.UTF8.GetBytes(SourceEmailItem.Raw);
                // When no folder has that source id, pid is null and the document's ParentItemID
                // stays null. No "ROOT" fallback is applied here.
                var pid = converterParam.Folders.FirstOrDefault(f => f.SourceID == "Document_EmailFolder")?.DestinationID;

                Microsoft.Graph.DriveItem driveItem = new Microsoft.Graph.DriveItem();
                driveItem.File = new Microsoft.Graph.File();

                // This keeps everything before the last dot and appends .eml. A name without a dot
                // makes LastIndexOf return -1, so Substring throws and the catch wraps the error.
                driveItem.Name = emailName.Substring(0, emailName.LastIndexOf(".")) + ".eml";
                // The regex is built again from the field on every call.
                Regex regex = new Regex(InvalidCharacterSet);
                // Every character in InvalidCharacterSet is replaced with "_" before the name is
                // used as a drive item name.
                driveItem.Name = regex.Replace(driveItem.Name, ReplaceString);

                // The ItemID is built from the source's ItemName plus "_DRIVE", not from its
                // ItemID. SizeEstimate is the UTF-8 byte count, which can exceed the character
                // count for non-ASCII text. ItemCreatedDateTime is the local time of conversion.
                docItem = new DocumentItem(converterParam.DestinationEmailID, driveItem)
                {
                    ItemID = SourceEmailItem.ItemName + "_DRIVE",
                    IsAttachment = false,
                    IsPartialData = false,
                    ItemName = driveItem.Name,
                    SizeEstimate = btArrayRawMime.Length,
                    IsEOF = false,
                    IsNewVersion = false,
                    IsSharedDriveItem = false,
                    MimeType = "message/rfc822",
                    ParentItemID = pid,
                    FileData = btArrayRawMime,
                    ItemDateTime = SourceEmailItem.ItemDateTime,
                    ItemCreatedDateTime = DateTime.Now

                };

            }
            catch (Exception ex)
            {
                // Errors, including a name without a dot, are wrapped as a ConvertException with
                // the FILE_NOT_FOUND code.
                throw new ConvertException("Error convert EML MIME item", new Error(ErrorCode.FILE_NOT_FOUND, ex));
            }

            return docItem;
        }

        /// <summary>
        /// Maps a backed-up file to a Graph drive item and copies its metadata and data across. The
        /// parent is resolved from the source ParentItemID, then the ROOT mapping, then the literal
        /// "ROOT".
        /// </summary>
        public override DocumentItem Convert(DocumentItem SourceDocumentItem, ConverterParam ConverterParam)
        {
            DocumentItem docItem = null;
            try
            {
                DriveItem _DriveItem = new DriveItem();
                // Item must hold a FileInfo. Any other type throws InvalidCastException, which the
                // catch below passes on.
                FileInfo backupFileInfo = (FileInfo)SourceDocumentItem.Item;

                // FileInfo.Length reads the file system, so a file that no longer exists throws
                // here instead of producing an item.
                _DriveItem.Size = backupFileInfo.Length;
                _DriveItem.File = new Microsoft.Graph.File();

                Folder _lblFolder = GetFolder(SourceDocumentItem.ParentItemID, ConverterParam);


                if (_lblFolder == null)
                {
                    // Documents whose parent folder is not mapped fall back to the ROOT folder's
                    // mapping. If that is also missing, the literal "ROOT" is used.
                    _lblFolder = GetFolder("ROOT", ConverterParam);
                }
                // FileData is handed over as it is and not read or copied here. ItemName is also
                // kept unchanged, with no trimming or character replacement.
                docItem = new DocumentItem(ConverterParam.DestinationEmailID, _DriveItem)
                {
                    ItemDateTime = SourceDocumentItem.ItemDateTime,
                    ItemCreatedDateTime = SourceDocumentItem.ItemCreatedDateTime,
                    ItemID = SourceDocumentItem.ItemID,
                    ParentItemID = (_lblFolder?.DestinationID == null) ? "ROOT" : _lblFolder.DestinationID,
                    SizeEstimate = SourceDocumentItem.SizeEstimate,
                    Path = SourceDocumentItem.Path,
                    FileData = SourceDocumentItem.FileData,
                    MimeType = SourceDocumentItem.MimeType,
                    IsPartialData = SourceDocumentItem.IsPartialData,
                    ItemName = SourceDocumentItem.ItemName
                };

            }
            catch (Exception)
            {
                // The exception is rethrown unchanged with its stack. Unlike the other Convert
                // methods, it is not wrapped in a ConvertException.
                throw;
            }
            return docItem;
        }

        /// <summary>
        /// Creates the destination folder object for one source folder. Contact folders are created
        /// only for PST export, calendar folders become drive-item folders at ROOT, and mail
        /// folders become drive items whose parent depends on a path-length check. Any other type
        /// returns null, except role groups, which keep the Getoffice365Folder result.
        /// </summary>
        public override FolderItem Convert(FolderItem SourceFolderItem, ConverterParam converterParam)
        {

            FolderItem DestinationFolderItem = null;
            Folder _lblParentFolder = null;

            // For role-group folders the result of this call is kept unless one of the switch
            // cases below builds a new item. The default case leaves it unchanged.
            if (SourceFolderItem.FolderType == FolderType.OFFICE365_ROLE_GROUP)
            {
                DestinationFolderItem = Getoffice365Folder(SourceFolderItem, converterParam);

            }

            // Only CONTACT, CALENDAR and MAIL build a new object. Every other type falls to
            // default and returns whatever DestinationFolderItem already holds.
            switch (SourceFolderItem.FolderType)
            {
                case FolderType.CONTACT:
                    // Contact folders are only created when contacts are exported as PST.
                    // Otherwise this returns null for contact folders.
                    if (converterParam.ModuleSettings.Contact.DestinationExportMode == ExportMode.PST)
                    {
                        ContactFolder _ContactFolder = new ContactFolder() { DisplayName = SourceFolderItem.ItemName };
                        DestinationFolderItem = new FolderItem(converterParam.DestinationEmailID, _ContactFolder);
                        // If the parent is not mapped, the source ParentItemID is used as it is,
                        // not "ROOT".
                        Folder _lblFolderItem = GetFolder(SourceFolderItem.ParentItemID, converterParam);
                        DestinationFolderItem.ParentItemID = (_lblFolderItem != null) ? _lblFolderItem.DestinationID : SourceFolderItem.ParentItemID;
                        DestinationFolderItem.ItemName = SourceFolderItem.ItemName;

                    }
                    break;
                case FolderType.CALENDAR:

                    // A Graph Calendar named after the source folder. Path is copied so later
                    // steps can still see the source location.
                    Microsoft.Graph.Calendar _Calendar = new Microsoft.Graph.Calendar();
                    _Calendar.Name = SourceFolderItem.ItemName;

                    Folder _lblFolder = GetFolder(SourceFolderItem.ParentItemID, converterParam);
                    // Calendar folders are always placed at ROOT and tagged as drive items; the
                    // parent lookup above is not used.
                    DestinationFolderItem = new FolderItem(converterParam.DestinationEmailID, _Calendar)
                    {
                        FolderType = FolderType.DRIVE_ITEM,
                        ItemName = SourceFolderItem.ItemName,
                        Path = SourceFolderItem.Path,
                        ParentItemID = "ROOT"
                    };

                    break;
                case FolderType.MAIL:
                    // This is the untrimmed name. Only the trimmed value below is used for the
                    // destination.
                    String itemName = SourceFolderItem.ItemName;

                    // Item must be a DirectoryInfo. This is outside any try, so a wrong type
                    // throws InvalidCastException straight to the caller.
                    DirectoryInfo DirectorybackupFolderItem = (DirectoryInfo)SourceFolderItem.Item;

                    // The name is trimmed to the configured maximum folder length, and trailing
                    // dots are removed by TrimName.
                    itemName = TrimName(itemName, (int)converterParam.ModuleSettings.Document.MaxFolderNameLength,
                        true);
                    if (SourceFolderItem.IsRootFolder)
                    {
                        // Only the source item is renamed for the root folder. The destination
                        // keeps the trimmed name computed above.
                        SourceFolderItem.ItemName = SourceFolderItem.UserEmailID;
                    }
                    // The drive item and the FolderItem carry the same trimmed name.
                    Microsoft.Graph.DriveItem _DriveItem = new Microsoft.Graph.DriveItem()
                    {
                        Name = itemName
                    };
                    DestinationFolderItem = new FolderItem(converterParam.DestinationEmailID, _DriveItem)
                    {
                        ItemName = itemName,
                        ItemDateTime = SourceFolderItem.ItemDateTime,
                        ItemCreatedDateTime = SourceFolderItem.ItemCreatedDateTime
                    };

                    if (DestinationFolderItem != null)
                    {
                        // The parent is looked up by the backup directory's parent path.
                        _lblParentFolder = GetFolder(DirectorybackupFolderItem?.Parent.FullName, converterParam);


                        if (_lblParentFolder == null)
                        {
                            _lblParentFolder = GetFolder("ROOT", converterParam);
                        }
                        else
                        {

                            // The length counts the parent's full destination path, a backslash
                            // and this folder's name. For example, a parent path "Mail\Inbox" (10
                            // characters) plus "\" plus "Project" (7 characters) gives 18.
                            int CharCount = (HandlerHelper.GetFolderDestinationPath(_lblParentFolder) + @"\" + DestinationFolderItem.ItemName).Length;

                            // If the parent's destination path plus this name exceeds the maximum
                            // path length, the folder is re-parented to ROOT so the path limit is
                            // not exceeded.
                            if (CharCount > converterParam.ModuleSettings?.Document.MaxPathLength && SourceFolderItem.FolderType == FolderType.MAIL)
                            {
                                _lblParentFolder = GetFolder("ROOT", converterParam);
                            }

                        }
                        // The drive item is tagged with the source type, MAIL, unlike calendar
                        // folders, which are tagged DRIVE_ITEM.
                        DestinationFolderItem.FolderType = SourceFolderItem.FolderType;

                        // A missing ROOT mapping leaves the literal "ROOT" as the parent.
                        DestinationFolderItem.ParentItemID =
                            _lblParentFolder == null ? "ROOT" : _lblParentFolder.DestinationID;
                    }
                    break;
                default:
                    break;

            }

            // Null means no destination folder is created for this source folder, for example a
            // contact folder outside PST export.
            return DestinationFolderItem;
        }


        /// <summary>
        /// Trims to Length with the common helper and strips trailing dots. A null result stays
        /// null.
        /// </summary>
        public static string TrimName(string Name, int Length, bool IsFolderName = false)
        {
            // Folder names and file names are trimmed by different helpers. TrimEnd removes every
            // trailing dot, so "Reports..." becomes "Reports", and a name made only of dots
            // becomes empty.
            if (IsFolderName)
                return PrinoVex.Web.Common.Helper.TrimFolderName(Name, Length)?.TrimEnd('.');
            return PrinoVex.Web.Common.Helper.TrimFileName(Name, Length)?.TrimEnd('.');
        }

        /// <summary>
        /// Maps an Aspose vCard to a Graph contact. Values that have no Graph field, or that exceed
        /// the field's slot count, are collected as "name = value" lines in SetPropertyInBody.
        /// Those lines are added to PersonalNotes together with the vCard note. Any error is
        /// rethrown as a ConvertException.
        /// </summary>
        public override ContactItem Convert(ContactItem ContactItem, ConverterParam converterParam)
        {
            ContactItem _lblContactItem = null;
            // The builder starts with room for 1024 characters and grows as lines are added.
            // SetAddressInBody appends to it and returns the same instance.
            StringBuilder SetPropertyInBody = new StringBuilder(1024);
            // Splits an extended property into name and value at the first ':' only, so a value
            // that contains ':' stays whole.
            string[] stringSeparators = new string[] { ":" };
            string[] result = null;
            try
            {
                Microsoft.Graph.Contact _Contact = new Microsoft.Graph.Contact();
                // The cast throws if Item is some other type. A null Item gives a null _VCard, and
                // the next line then throws, which the outer catch wraps.
                VCardContact _VCard = (VCardContact)ContactItem.Item as VCardContact;

                if (_VCard.IdentificationInfo != null)
                {
                    _Contact.DisplayName = _VCard.IdentificationInfo.DisplayName;
                    // FullName is dereferenced without a check, so a vCard with identification
                    // info but no structured name fails the whole conversion.
                    _Contact.Title = _VCard.IdentificationInfo.FullName.HonorificPrefixes;
                    _Contact.Generation = _VCard.IdentificationInfo.FullName.HonorificPostfixes;
                    _Contact.MiddleName = _VCard.IdentificationInfo.FullName.MiddleName;
                    _Contact.Surname = _VCard.IdentificationInfo.FullName.FamilyName;
                    _Contact.NickName = _VCard.IdentificationInfo.Nickname;
                    // A missing given name becomes a single space, so GivenName is never null when
                    // identification info exists.
                    if (_VCard.IdentificationInfo.FullName.GivenName != null)
                        _Contact.GivenName = _VCard.IdentificationInfo.FullName.GivenName;
                    else _Contact.GivenName = " ";
                }

                if (_VCard.Emails != null && _VCard.Emails.Count() > 0)
                {
                    List<Microsoft.Graph.EmailAddress> _EmailAddress = new List<Microsoft.Graph.EmailAddress>();
                    List<string> _imAddresses = new List<string>();
                    for (int counter = 0; counter < _VCard.Emails.Count; counter++)
                    {
                        // Addresses fall into three groups: ordinary types go to EmailAddresses or
                        // the notes, X400 goes to ImAddresses, and Telex always goes to the notes.
                        if (_VCard.Emails[counter].EmailType != VCardEmailType.X400 && _VCard.Emails[counter].EmailType != VCardEmailType.Telex)
                        {
                            // Up to three ordinary addresses go to EmailAddresses. Any further
                            // ones are written into the notes text.
                            if (_EmailAddress.Count < 3)
                            {
                                Microsoft.Graph.EmailAddress emailAdd = new Microsoft.Graph.EmailAddress();
                                emailAdd.Address = _VCard.Emails[counter].EmailAddress;
                                _EmailAddress.Add(emailAdd);
                            }
                            else
                            {
                                SetPropertyInBody.AppendLine("Email = " + _VCard.Emails[counter].EmailAddress);
                            }
                        }
                        else if (_VCard.Emails[counter].EmailType == VCardEmailType.X400 && _Contact.ImAddresses == null)
                        {
                            _imAddresses.Add(_VCard.Emails[counter].EmailAddress);
                            _Contact.ImAddresses = _imAddresses;
                        }
                        else if (_VCard.Emails[counter].EmailType == VCardEmailType.Telex)
                        {
                            SetPropertyInBody.AppendLine("Telex = " + _VCard.Emails[counter].EmailAddress);
                        }
                        else
                        {
                            SetPropertyInBody.AppendLine(_VCard.Emails[counter].EmailType.ToString() + " = " + _VCard.Emails[counter].EmailAddress);
                        }
                    }
                    // EmailAddresses is set even when the list is empty, for example when every
                    // address was X400 or Telex.
                    _Contact.EmailAddresses = _EmailAddress;
                }
                if (_VCard.TelephoneNumbers != null)
                {
                    List<string> _HomePhone = new List<string>();
                    List<string> _BusinessPhone = new List<string>();
                    foreach (var _Phone in _VCard.TelephoneNumbers)
                    {
                        switch (_Phone.TelephoneType)
                        {
                            // Case labels match the exact flag value. A work number combined with
                            // any flag other than Pref matches no work case and is written to the
                            // notes by default.
                            case VCardTelephoneType.Work | VCardTelephoneType.Pref:
                            case VCardTelephoneType.Work:
                                {
                                    // Up to two business and two home numbers are kept, and a
                                    // second mobile number goes to the notes. Numbers that do not
                                    // fit are listed as "type = number" lines.
                                    if (_Contact.BusinessPhones == null || _Contact.BusinessPhones.Count() < 2)
                                    {
                                        _BusinessPhone.Add(_Phone.TelephoneNumber);
                                        _Contact.BusinessPhones = _BusinessPhone;
                                    }
                                    else
                                    {
                                        SetPropertyInBody.AppendLine(_Phone.TelephoneType.ToString() + " = " + _Phone.TelephoneNumber);
                                    }
                                    break;
                                }
                            case VCardTelephoneType.Home:
                            case VCardTelephoneType.Home | VCardTelephoneType.Pref:
                                {
                                    if (_Contact.HomePhones == null || _Contact.HomePhones.Count() < 2)
                                    {
                                        _HomePhone.Add(_Phone.TelephoneNumber);
                                        _Contact.HomePhones = _HomePhone;
                                    }
                                    else
                                    {
                                        SetPropertyInBody.AppendLine(_Phone.TelephoneType.ToString() + " = " + _Phone.TelephoneNumber);
                                    }
                                    break;
                                }
                            // Only the first mobile number fills MobilePhone. Every later one is
                            // written to the notes with its type name.
                            case VCardTelephoneType.Cellular:
                            case VCardTelephoneType.Cellular | VCardTelephoneType.Pref:
                                {
                                    if (_Contact.MobilePhone == null)
                                    {
                                        _Contact.MobilePhone = _Phone.TelephoneNumber;
                                    }
                                    else
                                    {
                                        SetPropertyInBody.AppendLine(_Phone.TelephoneType.ToString() + " = " + _Phone.TelephoneNumber);
                                    }
                                    break;
                                }
                            // Types with no Graph slot, such as fax or pager if present, are
                            // written to the notes as their enum text, followed by " = number".
                            default:
                                {
                                    SetPropertyInBody.AppendLine(_Phone.TelephoneType.ToString() + " = " + _Phone.TelephoneNumber);
                                    break;
                                }
                        }

                    }
                }

                if (_VCard.Organization != null)
                {
                    // Company and job title are copied directly. A null Departments collection
                    // makes the next lines throw, which fails the whole contact.
                    _Contact.CompanyName = _VCard.Organization.Organization;
                    _Contact.JobTitle = _VCard.Organization.Title;
                    // The department list is round-tripped through JSON and its brackets, newlines
                    // and quotes are stripped. Several departments end up as one comma-separated
                    // text.
                    dynamic _Job = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(_VCard.Organization.Departments.SyncRoot));
                    // Trim only strips the ends, so the line breaks and indentation Newtonsoft
                    // puts between array entries stay. For example, two departments give "Sales,"
                    // then a line break, spaces and "EMEA".
                    _Contact.Department = _Job.ToString().Trim(new char[] { '[', ']', '\r', '\n' }).Replace("\"", "");
                }

                if (_VCard.DeliveryAddresses != null)
                {
                    foreach (var Addresses in _VCard.DeliveryAddresses)
                    {
                        // Only the first address of each kind (work, home, unspecified) fills a
                        // structured field. Repeats and other types are written to the notes as
                        // address blocks.
                        if ((_Contact.BusinessAddress == null && (Addresses.AddressType == VCardDeliveryAddressType.Work || Addresses.AddressType == (VCardDeliveryAddressType.Work | VCardDeliveryAddressType.Pref))) ||
                            (_Contact.HomeAddress == null && Addresses.AddressType == VCardDeliveryAddressType.Home) ||
                            (_Contact.OtherAddress == null && Addresses.AddressType == VCardDeliveryAddressType.Unspecified))
                        {
                            switch (Addresses.AddressType)
                            {
                                case VCardDeliveryAddressType.Home:
                                    _Contact.HomeAddress = new PhysicalAddress();
                                    _Contact.HomeAddress.City = Addresses.Locality;
                                    _Contact.HomeAddress.CountryOrRegion = Addresses.CountryName;
                                    _Contact.HomeAddress.PostalCode = Addresses.PostalCode;
                                    _Contact.HomeAddress.State = Addresses.Region;
                                    _Contact.HomeAddress.Street = Addresses.Street;
                                    // The Graph address has no PO box field, so a non-empty PO box
                                    // is written to the notes instead.
                                    if (!string.IsNullOrEmpty(Addresses.PoBox))
                                    {
                                        SetPropertyInBody.AppendLine("Pobox = " + Addresses.PoBox);
                                    }

                                    break;
                                case VCardDeliveryAddressType.Work:
                                case VCardDeliveryAddressType.Work | VCardDeliveryAddressType.Pref:
                                    _Contact.BusinessAddress = new PhysicalAddress();
                                    _Contact.BusinessAddress.City = Addresses.Locality;
                                    _Contact.BusinessAddress.CountryOrRegion = Addresses.CountryName;
                                    _Contact.BusinessAddress.PostalCode = Addresses.PostalCode;
                                    _Contact.BusinessAddress.State = Addresses.Region;
                                    _Contact.BusinessAddress.Street = Addresses.Street;
                                    if (!string.IsNullOrEmpty(Addresses.PoBox))
                                    {
                                        SetPropertyInBody.AppendLine("Pobox = " + Addresses.PoBox);
                                    }

                                    break;
                                case VCardDeliveryAddressType.Unspecified:
                                case default(VCardDeliveryAddressType):

                                    _Contact.OtherAddress = new PhysicalAddress();
                                    _Contact.OtherAddress.City = Addresses.Locality;
                                    _Contact.OtherAddress.CountryOrRegion = Addresses.CountryName;
                                    _Contact.OtherAddress.PostalCode = Addresses.PostalCode;
                                    _Contact.OtherAddress.State = Addresses.Region;
                                    _Contact.OtherAddress.Street = Addresses.Street;
                                    if (!string.IsNullOrEmpty(Addresses.PoBox))
                                    {
                                        SetPropertyInBody.AppendLine("Pobox = " + Addresses.PoBox);
                                    }

                                    break;
                                default:
                                    SetPropertyInBody = SetAddressInBody(SetPropertyInBody, Addresses);
                                    break;
                            }
                        }
                        else
                        {
                            // Repeats of a type already filled, and types the test does not
                            // accept, are written to the notes as a full address block. For
                            // example, a second work address does not overwrite BusinessAddress.
                            SetPropertyInBody = SetAddressInBody(SetPropertyInBody, Addresses);
                        }

                    }
                }



                // A failure while reading the birthday is ignored, so the contact is still
                // converted.
                try
                {
                    // IdentificationInfo is dereferenced here without a check. A null there throws
                    // inside this inner try and leaves Birthday unset rather than failing the
                    // contact.
                    if (_VCard.IdentificationInfo.Birthday != null)
                        _Contact.Birthday = _VCard.IdentificationInfo.Birthday;
                }
                catch (Exception ex)
                {

                }

                // ExplanatoryInfo is dereferenced without a null check, so a vCard without it
                // fails the conversion.
                if (_VCard.ExplanatoryInfo.Urls != null && _VCard.ExplanatoryInfo.Urls.Count() > 0)
                {
                    foreach (var Url in _VCard.ExplanatoryInfo.Urls)
                    {
                        if (Url.UrlType == VCardUrlType.Home)
                        {
                            // Home-type URLs are stored as the business home page, and only the
                            // first one; the others go to the notes.
                            if (_Contact.BusinessHomePage == null)
                            {
                                _Contact.BusinessHomePage = Url.Url;
                            }
                            else
                            {
                                // Repeated home URLs and every other URL type are written as "Url
                                // <type> = <url>" lines.
                                SetPropertyInBody.AppendLine("Url " + Url.UrlType.ToString() + " = " + Url.Url);
                            }
                        }
                        else
                        {
                            SetPropertyInBody.AppendLine("Url " + Url.UrlType.ToString() + " = " + Url.Url);
                        }
                    }
                }

                if (_VCard.ExtendedProperties != null)
                {
                    string TempXProp = null;
                    foreach (string XProp in _VCard.ExtendedProperties)
                    {
                        // Each extended property keeps the text after the first ';' up to the
                        // first carriage return, with any "X-MS-" prefix removed. The rest is
                        // split at the first ':' into name and value.
                        TempXProp = XProp.Substring(XProp.IndexOf(";") + 1);
                        // A property with no carriage return makes IndexOf return -1. Remove then
                        // throws, and the contact conversion fails.
                        TempXProp = TempXProp.Remove(TempXProp.IndexOf("\r"));
                        if (TempXProp.StartsWith("X-MS-"))
                        {
                            TempXProp = TempXProp.Remove(0, 5);
                        }
                        result = TempXProp.Split(stringSeparators, 2, StringSplitOptions.RemoveEmptyEntries);
                        // The test looks for ANNIVERSARY anywhere in the remaining text, including
                        // the value. The value must be at least eight characters long, or
                        // Substring throws.
                        if (TempXProp.Contains("ANNIVERSARY"))
                        {
                            // An anniversary in yyyymmdd form is rewritten as dd-mm-yyyy. For
                            // example, 20200315 becomes 15-03-2020.
                            string _date = result[1].Substring(6, 2) + "-" + result[1].Substring(4, 2) + "-" + result[1].Substring(0, 4);
                            SetPropertyInBody.AppendLine(result[0] + " = " + _date);
                        }
                        else if (!TempXProp.Contains("CHARSET=utf-8"))
                        {
                            SetPropertyInBody.AppendLine(result[0] + " = " + result[1]);
                        }

                    }
                }

                // The collected extra properties reach the contact only when the vCard has a note.
                // Otherwise everything gathered in SetPropertyInBody is discarded.
                if (_VCard.ExplanatoryInfo.Note != null)
                {
                    // Despite its name, coma holds the platform newline and is used as a line
                    // separator.
                    String coma = System.Environment.NewLine;
                    // PersonalNotes is empty at this point, so the text is the note, a dashed
                    // rule, the heading " Missing Properties ", a blank line and then the
                    // collected lines.
                    _Contact.PersonalNotes = _Contact.PersonalNotes + _VCard.ExplanatoryInfo.Note
                        + coma + "--------------------------------"
                        + coma + " Missing Properties "
                        + coma + coma + SetPropertyInBody;
                }

                // The contact's parent is looked up by its source id in the folder mappings. An
                // empty id or no match leaves ParentFolderId null, and the item's ParentItemID
                // then becomes "ROOT".
                if (!string.IsNullOrEmpty(ContactItem.ParentItemID))
                {
                    var destParentFolderID = converterParam.Folders.FirstOrDefault(lbl => lbl.SourceID == ContactItem.ParentItemID)?.DestinationID;
                    _Contact.ParentFolderId = destParentFolderID;
                }




                // The vCard revision time becomes the item time, and no photo is carried over.
                _lblContactItem = new ContactItem(converterParam.DestinationEmailID, _Contact)
                {
                    ItemDateTime = _VCard.ExplanatoryInfo.Revision,
                    ItemID = ContactItem.ItemID,
                    ItemName = ContactItem.ItemName,
                    ParentItemID = _Contact.ParentFolderId != null ? _Contact.ParentFolderId : "ROOT",
                    Path = ContactItem.Path,
                    Photobytes = null,
                };

            }
            catch (Exception ex)
            {
                // Every failure in this method, except a birthday failure, ends here with the
                // FILE_NOT_FOUND code.
                throw new ConvertException("Error convert contact item", new Error(ErrorCode.FILE_NOT_FOUND, ex));
            }
            return _lblContactItem;
        }

        /// <summary>
        /// Builds a Graph event from an Aspose appointment. It copies subject, location, organizer,
        /// all-day flag, attendees, body, zones, categories, sensitivity, busy status, reminder and
        /// recurrence, then attachments. The order matters: SetDateTimezone must fill Start and End
        /// before SetRecurrence reads their zones. Recurrence failures become warnings on the item;
        /// any other failure becomes a ConvertException.
        /// </summary>
        public override CalendarItem Convert(CalendarItem SourceCalendarItem, ConverterParam converterParam)
        {
            CalendarItem calendarItem = null;
            List<Aspose.Email.Calendar.Appointment> CalCollection = new List<Aspose.Email.Calendar.Appointment>();
            Aspose.Email.Mapi.MapiCalendar OMapiCalendar = null;
            Aspose.Email.AlternateView AltView = null;
            // Holds the MSG bytes written by Save and read back by FromStream.
            MemoryStream MemStream = new MemoryStream();
            // Collects non-fatal errors from SetRecurrence. They are attached to the result as
            // warnings instead of stopping the conversion.
            List<Error> RecuuranceError = new List<Error>();
            Event DestinationEvent = null;
            try
            {
                // If Item is not an Appointment, SourceEvent is null and the call below throws,
                // which becomes a ConvertException.
                Aspose.Email.Calendar.Appointment SourceEvent = SourceCalendarItem.Item as Aspose.Email.Calendar.Appointment;
                DestinationEvent = new Event();
                // The appointment is written out as a request view and saved as a Unicode MSG. It
                // is then reread as a MapiCalendar, which gives access to the MAPI body,
                // attendees, zones and recurrence.
                AltView = SourceEvent.RequestApointment();

                Aspose.Email.MailMessage MailMsg = new Aspose.Email.MailMessage();
                MailMsg.AddAlternateView(AltView);
                MailMsg.Save(MemStream, Aspose.Email.SaveOptions.DefaultMsgUnicode);

                // The stream is rewound after Save and read back from its start.
                MemStream.Position = 0;
                // The as-cast gives null if the reread item is not a calendar. The Subject access
                // then throws, and the conversion fails.
                OMapiCalendar = Aspose.Email.Mapi.MapiMessage.FromStream(MemStream).ToMapiMessageItem() as Aspose.Email.Mapi.MapiCalendar;
                DestinationEvent.Subject = OMapiCalendar.Subject;

                // The test uses the source appointment, but the text comes from the MapiCalendar
                // copy.
                if (SourceEvent.Location != null)
                {
                    DestinationEvent.Location = new Microsoft.Graph.Location();
                    DestinationEvent.Location.DisplayName = OMapiCalendar.Location;
                }
                if (SourceEvent.Organizer != null)
                {
                    DestinationEvent.Organizer = new Recipient();
                    DestinationEvent.Organizer.EmailAddress = new Microsoft.Graph.EmailAddress();
                    DestinationEvent.Organizer.EmailAddress.Name = SourceEvent.Organizer.DisplayName;
                    DestinationEvent.Organizer.EmailAddress.Address = SourceEvent.Organizer.Address;
                    // Any event with an organizer is marked as organised by the destination
                    // mailbox.
                    DestinationEvent.IsOrganizer = true;
                }
                // IsAllDay is only set when true. Timed events leave it unset rather than false.
                if (OMapiCalendar.IsAllDay)
                {
                    DestinationEvent.IsAllDay = OMapiCalendar.IsAllDay;
                }

                DestinationEvent.Attendees = GetAttendees(OMapiCalendar);
                // The body is created only if at least one of the three body forms has text. A
                // BodyType outside the three cases leaves the body with no content type or
                // content.
                if (!string.IsNullOrEmpty(OMapiCalendar.Body)
                     || !string.IsNullOrEmpty(OMapiCalendar.BodyHtml) || !string.IsNullOrEmpty(OMapiCalendar.BodyRtf))
                {
                    DestinationEvent.Body = new ItemBody();
                    switch (OMapiCalendar.BodyType)
                    {
                        case BodyContentType.PlainText:
                            DestinationEvent.Body.ContentType = Microsoft.Graph.BodyType.Text;
                            DestinationEvent.Body.Content = OMapiCalendar.Body;
                            break;
                        case BodyContentType.Html:
                            DestinationEvent.Body.ContentType = Microsoft.Graph.BodyType.Html;
                            DestinationEvent.Body.Content = OMapiCalendar.BodyHtml;
                            break;
                        // RTF bodies are sent as HTML using BodyHtml, so Graph receives no RTF.
                        case BodyContentType.Rtf:
                            {

                                DestinationEvent.Body.ContentType = Microsoft.Graph.BodyType.Html;
                                DestinationEvent.Body.Content = OMapiCalendar.BodyHtml;
                            }
                            break;
                    }

                }

                // Fills Start, End and the original zone names. It also replaces missing zones on
                // OMapiCalendar itself, as a side effect.
                SetDateTimezone(OMapiCalendar, ref DestinationEvent);
                if (OMapiCalendar.Categories != null)
                {
                    DestinationEvent.Categories = OMapiCalendar.Categories;
                }

                // The raw file is read again because sensitivity is taken from a CLASS:PRIVATE
                // line. The ItemID must therefore be a readable path to the source file.
                string text = System.IO.File.ReadAllText(SourceCalendarItem.ItemID);
                // The pattern needs CRLF on both sides, so a file with LF-only line ends, or a
                // CLASS line with parameters, is marked Normal.
                var match = @"\r\nCLASS:PRIVATE\r\n";
                if (Regex.IsMatch(text, match))
                {
                    DestinationEvent.Sensitivity = Microsoft.Graph.Sensitivity.Private;
                }
                else
                {
                    DestinationEvent.Sensitivity = Microsoft.Graph.Sensitivity.Normal;
                }

                switch (SourceEvent.MicrosoftBusyStatus)
                {
                    case MSBusyStatus.Busy:
                        DestinationEvent.ShowAs = FreeBusyStatus.Busy;
                        break;
                    case MSBusyStatus.Free:
                        DestinationEvent.ShowAs = FreeBusyStatus.Free;
                        break;
                    case MSBusyStatus.OutOfOffice:
                        DestinationEvent.ShowAs = FreeBusyStatus.Oof;
                        break;
                    case MSBusyStatus.Tentative:
                        DestinationEvent.ShowAs = FreeBusyStatus.Tentative;
                        break;
                    default:
                        // The MSBusyStatus cases above cover busy, free, out-of-office and
                        // tentative. WorkingElsewhere is only recognised here, by the MAPI busy
                        // status text "4".
                        if (OMapiCalendar.BusyStatus.ToString() == "4")
                        {
                            DestinationEvent.ShowAs = FreeBusyStatus.WorkingElsewhere;
                        }
                        break;
                }



                // ReminderDelta is copied as minutes before the start.
                DestinationEvent.IsReminderOn = OMapiCalendar.ReminderSet;
                // A reminder delta is also copied when the reminder is off, as long as it is
                // positive.
                if (OMapiCalendar.ReminderSet || OMapiCalendar.ReminderDelta > 0)
                    DestinationEvent.ReminderMinutesBeforeStart = OMapiCalendar.ReminderDelta;
                // This stays null when the calendar has no attendee list.
                DestinationEvent.ResponseRequested = OMapiCalendar.Attendees?.ResponseRequested;
                SetRecurrence(OMapiCalendar, ref DestinationEvent, RecuuranceError);
                // No "ROOT" fallback is applied here. An unmapped parent leaves ParentItemID null.
                var destParentFolderID = converterParam.Folders.FirstOrDefault(f => f.SourceID == SourceCalendarItem.ParentItemID)?.DestinationID;

                calendarItem = new CalendarItem(converterParam.DestinationEmailID, DestinationEvent)
                {
                    ItemID = SourceCalendarItem.ItemID,
                    ItemName = SourceCalendarItem.ItemName,
                    ParentItemID = destParentFolderID
                };
                // The recurrence errors are attached after the item exists. An empty list adds
                // nothing.
                Helper.AddWarningErrortoItem(calendarItem, RecuuranceError);
                //Adding Attachments for Calendar Item
                if (SourceEvent.Attachments != null && SourceEvent.Attachments.Count > 0)
                {
                    calendarItem.Attachments = new List<DocumentItem>();
                    calendarItem.HasAttachments = true;
                    // Every attachment is kept as a non-inline file attachment with its name and
                    // bytes. Other attachment properties are not copied.
                    for (int inCounter = 0; inCounter < SourceEvent.Attachments.Count; inCounter++)
                    {
                        Microsoft.Graph.FileAttachment fa = new Microsoft.Graph.FileAttachment();
                        fa.Name = SourceEvent.Attachments[inCounter].Name;
                        MemoryStream ms = new MemoryStream();
                        // Each attachment stream is copied from its current position into memory,
                        // and the bytes are carried on a DocumentItem that has no owner email.
                        SourceEvent.Attachments[inCounter].ContentStream.CopyTo(ms);
                        fa.ContentBytes = ms.ToArray();
                        fa.IsInline = false;
                        DocumentItem _DocumentItems = new DocumentItem(null, fa);
                        calendarItem.Attachments.Add(_DocumentItems);
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors from GetAttendees and SetDateTimezone arrive here as ProviderExceptions
                // and are wrapped again.
                throw new ConvertException("Error convert Calendar item", new Error(ErrorCode.FILE_NOT_FOUND, ex));
            }
            return calendarItem;
        }
        #endregion
        #region private Functions


        /// <summary>
        /// Converts an IANA zone name to a Windows id. If TZConvert throws, the helper mapping is
        /// used instead; a null input gives null.
        /// </summary>
        string GetTimeZoneId(string TimeZone)
        {
            string TimeZoneName = null;
            try
            {
                if (TimeZone != null)
                    TimeZoneName = TimeZoneConverter.TZConvert.IanaToWindows(TimeZone);
            }
            catch (Exception ex)
            {
                // The fallback receives the same name that TZConvert rejected. A null input never
                // gets here, because the null check skips the conversion.
                TimeZoneName = PrinoVex.Web.Common.Helper.OslonTimeZoneToSystemTimeZoneName(TimeZone);
            }
            return TimeZoneName;
        }

        /// <summary>
        /// Returns one Graph attendee per appointment recipient, or an empty list when there are no
        /// attendees. MAPI_TO recipients are required and every other recipient type is optional.
        /// Accepted, declined and tentative track states map directly, and any other state becomes
        /// None. Failures are rethrown as a ProviderException.
        /// </summary>
        List<Microsoft.Graph.Attendee> GetAttendees(MapiCalendar CalendarEvent)
        {
            List<Microsoft.Graph.Attendee> Attendees = new List<Microsoft.Graph.Attendee>();
            try
            {
                if (CalendarEvent.Attendees != null)
                {
                    foreach (Aspose.Email.Mapi.MapiRecipient _Recipient in CalendarEvent.Attendees.AppointmentRecipients)
                    {
                        Microsoft.Graph.Attendee _Attendees = new Microsoft.Graph.Attendee();
                        _Attendees.EmailAddress = new Microsoft.Graph.EmailAddress();
                        // Only the address is copied. The recipient's display name is not set on
                        // the Graph attendee.
                        _Attendees.EmailAddress.Address = _Recipient.EmailAddress;

                        if (_Recipient.RecipientType == MapiRecipientType.MAPI_TO)
                        {
                            _Attendees.Type = AttendeeType.Required;
                        }
                        else
                        {
                            _Attendees.Type = AttendeeType.Optional;
                        }
                        ResponseStatus Response = null;
                        switch (_Recipient.RecipientTrackStatus)
                        {
                            case MapiRecipientTrackStatus.Accepted:
                                Response = new ResponseStatus()
                                {
                                    Response = ResponseType.Accepted
                                };
                                break;
                            case MapiRecipientTrackStatus.Declined:
                                Response = new ResponseStatus()
                                {
                                    Response = ResponseType.Declined
                                };
                                break;
                            case MapiRecipientTrackStatus.Tentative:
                                Response = new ResponseStatus()
                                {
                                    Response = ResponseType.TentativelyAccepted
                                };
                                break;
                            default:
                                Response = new ResponseStatus()
                                {
                                    Response = ResponseType.None
                                };
                                break;

                        }
                        if (Response != null)
                        {
                            _Attendees.Status = Response;
                        }
                        Attendees.Add(_Attendees);
                    }
                }

            }
            catch (Exception ex)
            {

                throw new PrinoVex.Web.Common.ProviderException("Error reading attendees", new Error(ErrorCode.UNKNOWN_ERROR, ex));
            }
            return Attendees;
        }

        /// <summary>
        /// Fills Recurrence on the Graph event when the source has a recurrence pattern. It needs
        /// DestinationEvent.Start and End already set, because it reads their DateTime and TimeZone
        /// and passes those zone names to FindSystemTimeZoneById. Exceptions never leave this
        /// method; they are added to RecuuranceError.
        /// </summary>
        void SetRecurrence(MapiCalendar SourceEvent, ref Event DestinationEvent, List<Error> RecuuranceError)
        {
            try
            {

                // If Recurrence itself is null, this dereference throws, and the catch records it
                // as a recurrence error.
                if (SourceEvent.Recurrence.RecurrencePattern != null)
                {
                    DateTime DESTART = DateTime.MinValue;
                    DateTime DEND = DateTime.MinValue;
                    DestinationEvent.Recurrence = new PatternedRecurrence();
                    DestinationEvent.Recurrence.Pattern = new RecurrencePattern();
                    DestinationEvent.Recurrence.Range = new RecurrenceRange();
                    // If the recurrence clip start has no date, the range starts on the event's
                    // own local start date. Otherwise the UTC clip start is converted into the
                    // start zone, so the series start day matches the event's zone.
                    if (SourceEvent.Recurrence.ClipStart.Date == DateTime.MinValue) { DESTART = System.Convert.ToDateTime(DestinationEvent.Start.DateTime); }
                    else
                        DESTART = TimeZoneInfo.ConvertTimeFromUtc(SourceEvent.Recurrence.ClipStart, TimeZoneInfo.FindSystemTimeZoneById(DestinationEvent.Start.TimeZone));
                    DestinationEvent.Recurrence.Range.StartDate = new Microsoft.Graph.Date(DESTART.Year, DESTART.Month, DESTART.Day);
                    DestinationEvent.Recurrence.Range.RecurrenceTimeZone = DestinationEvent.Start.TimeZone;
                    // When no clip end is set, the pattern's EndDate is used instead. Only the
                    // date part reaches Graph.
                    if (SourceEvent.Recurrence.ClipEnd != null && SourceEvent.Recurrence.ClipEnd.Date != DateTime.MinValue)
                    {
                        DEND = TimeZoneInfo.ConvertTimeFromUtc(SourceEvent.Recurrence.ClipEnd, TimeZoneInfo.FindSystemTimeZoneById(DestinationEvent.End.TimeZone));
                    }
                    else
                    {
                        // EndDate comes from the pattern without zone conversion, unlike a clip
                        // end.
                        DEND = System.Convert.ToDateTime(SourceEvent.Recurrence.RecurrencePattern.EndDate);
                    }
                    DestinationEvent.Recurrence.Range.EndDate = new Microsoft.Graph.Date(DEND.Year, DEND.Month, DEND.Day);
                    switch (SourceEvent.Recurrence.RecurrencePattern.Frequency)
                    {
                        case MapiCalendarRecurrenceFrequency.Daily:
                            DestinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.Daily;
                            // A daily period of 0 would be an invalid interval, so it falls back
                            // to 1. The other frequencies copy the period unchanged.
                            DestinationEvent.Recurrence.Pattern.Interval = SourceEvent.Recurrence.RecurrencePattern.Period != 0 ? System.Convert.ToInt32(SourceEvent.Recurrence.RecurrencePattern.Period) : 1;
                            MapiCalendarDailyRecurrencePattern _Daily = (MapiCalendarDailyRecurrencePattern)SourceEvent.Recurrence.RecurrencePattern;
                            SetDaysOfTheWeek(_Daily.DayOfWeek.ToString(), DestinationEvent);
                            SetFirstDayOfWeek(SourceEvent.Recurrence.RecurrencePattern.WeekStartDay, DestinationEvent);
                            break;
                        case MapiCalendarRecurrenceFrequency.Weekly:
                            DestinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.Weekly;
                            DestinationEvent.Recurrence.Pattern.Interval = System.Convert.ToInt32(SourceEvent.Recurrence.RecurrencePattern.Period);
                            MapiCalendarWeeklyRecurrencePattern _Weekly = (MapiCalendarWeeklyRecurrencePattern)SourceEvent.Recurrence.RecurrencePattern;
                            SetDaysOfTheWeek(_Weekly.DayOfWeek.ToString(), DestinationEvent);
                            SetFirstDayOfWeek(SourceEvent.Recurrence.RecurrencePattern.WeekStartDay, DestinationEvent);
                            break;
                        case MapiCalendarRecurrenceFrequency.Monthly:
                            // Monthly patterns use the absolute type for a fixed day of the month
                            // and the relative type for an nth weekday. Any other pattern type
                            // leaves Type and Interval unset.
                            if (SourceEvent.Recurrence.RecurrencePattern.PatternType == MapiCalendarRecurrencePatternType.Month)
                            {
                                DestinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.AbsoluteMonthly;
                                DestinationEvent.Recurrence.Pattern.Interval = System.Convert.ToInt32(SourceEvent.Recurrence.RecurrencePattern.Period);
                                var _MMonthly = (MapiCalendarYearlyAndMonthlyRecurrencePattern)SourceEvent.Recurrence.RecurrencePattern;
                                DestinationEvent.Recurrence.Pattern.DayOfMonth = System.Convert.ToInt32(_MMonthly.Day);
                            }
                            else if (SourceEvent.Recurrence.RecurrencePattern.PatternType == MapiCalendarRecurrencePatternType.MonthNth)
                            {
                                DestinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.RelativeMonthly;
                                DestinationEvent.Recurrence.Pattern.Interval = System.Convert.ToInt32(SourceEvent.Recurrence.RecurrencePattern.Period);
                                MapiCalendarYearlyAndMonthlyRecurrencePattern _MMonthly = (MapiCalendarYearlyAndMonthlyRecurrencePattern)SourceEvent.Recurrence.RecurrencePattern;
                                SetMonthlyDaysOfTheWeek(_MMonthly.DayOfWeek, DestinationEvent);
                                SetWeekIndex(_MMonthly.Position.ToString(), DestinationEvent);
                            }
                            break;
                        case MapiCalendarRecurrenceFrequency.Yearly:
                            if (SourceEvent.Recurrence.RecurrencePattern.PatternType == MapiCalendarRecurrencePatternType.Month)
                            {
                                DestinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.AbsoluteYearly;
                                // A yearly period is counted in months and Graph wants years, so
                                // the value is divided by 12. For example, a period of 12 gives an
                                // interval of 1 and a period of 24 gives 2.
                                DestinationEvent.Recurrence.Pattern.Interval = System.Convert.ToInt32(SourceEvent.Recurrence.RecurrencePattern.Period) / 12;
                                var _YMonthly = (MapiCalendarYearlyAndMonthlyRecurrencePattern)SourceEvent.Recurrence.RecurrencePattern;
                                // The yearly day and month come from the converted series start
                                // date, not from the pattern.
                                DestinationEvent.Recurrence.Pattern.DayOfMonth = DESTART.Day;
                                DestinationEvent.Recurrence.Pattern.Month = DESTART.Month;
                            }
                            else if (SourceEvent.Recurrence.RecurrencePattern.PatternType == MapiCalendarRecurrencePatternType.MonthNth)
                            {
                                DestinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.RelativeYearly;
                                // Integer division truncates: a period of 18 gives 1, and any
                                // period below 12 gives 0.
                                DestinationEvent.Recurrence.Pattern.Interval = System.Convert.ToInt32(SourceEvent.Recurrence.RecurrencePattern.Period) / 12;
                                var _YMonthly = (MapiCalendarYearlyAndMonthlyRecurrencePattern)SourceEvent.Recurrence.RecurrencePattern;
                                SetMonthlyDaysOfTheWeek(_YMonthly.DayOfWeek, DestinationEvent);
                                SetWeekIndex(_YMonthly.Position.ToString(), DestinationEvent);
                                DestinationEvent.Recurrence.Pattern.Month = DESTART.Month;
                            }
                            break;
                        default:
                            break;
                    }
                    // An end type outside these three leaves Range.Type unset.
                    switch (SourceEvent.Recurrence.RecurrencePattern.EndType)
                    {
                        case MapiCalendarRecurrenceEndType.NeverEnd:
                            DestinationEvent.Recurrence.Range.Type = RecurrenceRangeType.NoEnd;
                            break;
                        case MapiCalendarRecurrenceEndType.Count:
                            DestinationEvent.Recurrence.Range.Type = RecurrenceRangeType.Numbered;
                            // NumberOfOccurrences is only meaningful for the Numbered range type.
                            // NoEnd and EndDate rely on the dates set above.
                            DestinationEvent.Recurrence.Range.NumberOfOccurrences = System.Convert.ToInt32(SourceEvent.Recurrence.RecurrencePattern.OccurrenceCount);
                            break;
                        case MapiCalendarRecurrenceEndType.EndAfterDate:
                            // The end date set above becomes the series end.
                            DestinationEvent.Recurrence.Range.Type = RecurrenceRangeType.EndDate;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {

                // A recurrence failure is recorded in the error list and does not stop the
                // conversion. The event is still produced, possibly without a complete recurrence.
                RecuuranceError.Add(new Error(ErrorCode.UNKNOWN_ERROR, new Web.Common.ProviderException("Error in Recuurance ", new Error(ErrorCode.UNKNOWN_ERROR, ex))));
            }
        }

        /// <summary>
        /// Sets the week index for relative monthly and yearly patterns. A value that matches no
        /// case leaves Index unset.
        /// </summary>
        void SetWeekIndex(string dayOfTheWeekIndex, Event DestinationEvent)
        {
            // The cases accept both enum names and their numeric text, so the string works
            // whichever form ToString produced. Fifth and "5" both map to Last.
            switch (dayOfTheWeekIndex.ToString())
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
                case "Last":
                case "Fifth":
                case "5":
                    DestinationEvent.Recurrence.Pattern.Index = WeekIndex.Last;
                    break;
            }
        }

        /// <summary>
        /// Sets DaysOfWeek for relative monthly and yearly patterns and replaces any earlier list.
        /// Unrecognised tokens are skipped, so the list can end up empty.
        /// </summary>
        void SetMonthlyDaysOfTheWeek(MapiCalendarDayOfWeek dayOfTheWeek, Event destinationEvent)
        {
            List<Microsoft.Graph.DayOfWeek> dayOfTheWeeks = new List<Microsoft.Graph.DayOfWeek>();
            // A flags value turns into a comma list such as "Monday, Friday", which is split and
            // trimmed here. The numeric cases are the bit values of each day, with 127 for all
            // seven days, 62 for Monday to Friday and 65 for Saturday and Sunday.
            var dayOfweekList = dayOfTheWeek.ToString().Split(',');
            foreach (var weekDays in dayOfweekList)
            {
                var weekDay = weekDays.TrimStart(' ');
                switch (weekDay)
                {
                    case "Monday":
                    case "2":
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Monday);

                        break;
                    case "Tuesday":
                    case "4":
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Tuesday);
                        break;
                    case "Wednesday":
                    case "8":
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Wednesday);
                        break;
                    case "Thursday":
                    case "16":
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Thursday);
                        break;
                    case "Friday":
                    case "32":
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Friday);
                        break;
                    case "Saturday":
                    case "64":
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Saturday);
                        break;
                    case "Sunday":
                    case "1":
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Sunday);
                        break;
                    case "Day":
                    case "127":
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Monday);
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Tuesday);
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Wednesday);
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Thursday);
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Friday);
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Saturday);
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Sunday);
                        break;
                    case "Weekday":
                    case "62":
                        // The weekday group is added in the order Monday, Friday, Thursday,
                        // Tuesday, Wednesday. The list is not sorted.
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Monday);
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Friday);
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Thursday);
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Tuesday);
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Wednesday);
                        break;
                    case "WeekendDay":
                    case "65":
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Saturday);
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Sunday);
                        break;

                }
            }
            destinationEvent.Recurrence.Pattern.DaysOfWeek = dayOfTheWeeks;
        }

        /// <summary>
        /// Only daily and weekly patterns call this. Monthly and yearly patterns leave
        /// FirstDayOfWeek unset.
        /// </summary>
        void SetFirstDayOfWeek(System.DayOfWeek firstDayOfWeek, Event DestinationEvent)
        {
            // Accepts either a System.DayOfWeek name or its number, where Sunday is 0. Any other
            // value leaves FirstDayOfWeek unset.
            switch (firstDayOfWeek.ToString())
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
                default:
                    break;
            }
        }

        /// <summary>
        /// Reads the ToString text of a daily or weekly pattern's DayOfWeek. Unlike
        /// SetMonthlyDaysOfTheWeek, it matches day names only, so numeric text or the group names
        /// add nothing.
        /// </summary>
        void SetDaysOfTheWeek(string daysOfTheWeek, Event DestinationEvent)
        {
            List<Microsoft.Graph.DayOfWeek> dayOfTheWeeks = new List<Microsoft.Graph.DayOfWeek>();
            // Splitting on commas handles flag combinations. Unknown tokens are skipped, so an
            // unrecognised value leaves an empty day list.
            var dayOfweekList = daysOfTheWeek.Split(',').ToList();
            foreach (var weekDays in dayOfweekList)
            {
                var weekDay = weekDays.TrimStart(' ');
                switch (weekDay)
                {
                    case "Monday":
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Monday);

                        break;
                    case "Tuesday":
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Tuesday);
                        break;
                    case "Wednesday":
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Wednesday);
                        break;
                    case "Thursday":
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Thursday);
                        break;
                    case "Friday":
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Friday);
                        break;
                    case "Saturday":
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Saturday);
                        break;
                    case "Sunday":
                        dayOfTheWeeks.Add(Microsoft.Graph.DayOfWeek.Sunday);
                        break;

                }
            }
            DestinationEvent.Recurrence.Pattern.DaysOfWeek = dayOfTheWeeks;
        }

        /// <summary>
        /// Sets Start, End and the original zone names on the Graph event from the MapiCalendar.
        /// Key names are turned into Windows zone ids: UTC stays UTC, then GetTimeZone is tried,
        /// then the helper mapping. Both times are converted into their zones. Any failure, such as
        /// a null key name or an unknown zone id, is rethrown as a ProviderException.
        /// </summary>
        void SetDateTimezone(MapiCalendar CalendarEvent, ref Event calEvent)
        {
            try
            {
                // A missing zone, or one whose key name carries the "(no TZ description)" marker,
                // is replaced with UTC. The lookups below then always have a key name to work
                // with.
                if (CalendarEvent.StartDateTimeZone == null || CalendarEvent.StartDateTimeZone.KeyName.Contains("(no TZ description)"))
                {
                    // This writes into the MapiCalendar passed in, so the caller's calendar object
                    // keeps the UTC replacement.
                    CalendarEvent.StartDateTimeZone = new Aspose.Email.Mapi.MapiCalendarTimeZone() { KeyName = "UTC" };
                }

                // All-day events always get a UTC end zone here, whatever the source carried; the
                // all-day branch below then reuses this end zone for both start and end.
                if (CalendarEvent.EndDateTimeZone == null || CalendarEvent.IsAllDay || CalendarEvent.EndDateTimeZone.KeyName.Contains("(no TZ description)"))
                {
                    CalendarEvent.EndDateTimeZone = new Aspose.Email.Mapi.MapiCalendarTimeZone() { KeyName = "UTC" };
                }

                // UTC passes straight through. Other key names are matched against registry
                // display names, and if that fails the helper's own zone mapping is tried.
                string StartTimeZone = CalendarEvent.StartDateTimeZone.KeyName == "UTC" ? CalendarEvent.StartDateTimeZone.KeyName : GetTimeZone(CalendarEvent.StartDateTimeZone.KeyName);
                string EndTimeZone = CalendarEvent.EndDateTimeZone.KeyName == "UTC" ? CalendarEvent.EndDateTimeZone.KeyName : GetTimeZone(CalendarEvent.EndDateTimeZone.KeyName);

                // The helper mapping is only used when the registry display-name lookup gives
                // nothing.
                if (StartTimeZone == null) StartTimeZone = PrinoVex.Web.Common.Helper.OslonTimeZoneToSystemTimeZoneName(CalendarEvent.StartDateTimeZone.KeyName);
                if (EndTimeZone == null) EndTimeZone = PrinoVex.Web.Common.Helper.OslonTimeZoneToSystemTimeZoneName(CalendarEvent.EndDateTimeZone.KeyName);

                // ConvertTimeBySystemTimeZoneId takes the source time's Kind into account. The
                // Graph start is then labelled with the same zone id, so the wall-clock value and
                // its zone must stay in step.
                Microsoft.Graph.DateTimeTimeZone dtzstart = Microsoft.Graph.DateTimeTimeZone.FromDateTime(TimeZoneInfo.ConvertTimeBySystemTimeZoneId(CalendarEvent.StartDate, StartTimeZone));
                calEvent.OriginalStartTimeZone = StartTimeZone;
                dtzstart.TimeZone = StartTimeZone;
                calEvent.Start = dtzstart;

                Microsoft.Graph.DateTimeTimeZone dtzEnd = Microsoft.Graph.DateTimeTimeZone.FromDateTime(TimeZoneInfo.ConvertTimeBySystemTimeZoneId(CalendarEvent.EndDate, EndTimeZone));
                calEvent.OriginalEndTimeZone = EndTimeZone;
                dtzEnd.TimeZone = EndTimeZone;
                calEvent.End = dtzEnd;

                // All-day events are rebuilt so that start and end share the end time zone. The
                // end is moved to midnight after the source end date, so an event ending on the
                // 3rd ends at 00:00 on the 4th.
                if (CalendarEvent.IsAllDay)
                {
                    // The all-day start is converted with the end zone, which is UTC here. This
                    // replaces the start computed above.
                    Microsoft.Graph.DateTimeTimeZone dtzstart_all = Microsoft.Graph.DateTimeTimeZone.FromDateTime(TimeZoneInfo.ConvertTimeBySystemTimeZoneId(CalendarEvent.StartDate, EndTimeZone));
                    dtzstart_all.TimeZone = EndTimeZone;
                    calEvent.Start = dtzstart_all;
                    var endDate = CalendarEvent.EndDate;
                    // Adding 24 hours to the date part makes the end exclusive. An event whose end
                    // date is the 3rd, at any time of day, ends at 00:00 on the 4th.
                    Microsoft.Graph.DateTimeTimeZone dtzEnd_all = Microsoft.Graph.DateTimeTimeZone.FromDateTime(TimeZoneInfo.ConvertTimeBySystemTimeZoneId(endDate.Date.AddHours(24), EndTimeZone));
                    dtzEnd_all.TimeZone = EndTimeZone;
                    calEvent.End = dtzEnd_all;
                    calEvent.OriginalStartTimeZone = EndTimeZone;
                    calEvent.OriginalEndTimeZone = EndTimeZone;
                }

            }
            catch (Exception ex)
            {
                throw new PrinoVex.Web.Common.ProviderException("Timezone null while reading Calendar", new Error(ErrorCode.UNKNOWN_ERROR, ex));
            }
        }

        /// <summary>
        /// Maps a zone display name to a Windows zone id by searching the registry's Time Zones
        /// key, so it depends on the Windows registry. Any failure returns null.
        /// </summary>
        protected string GetTimeZone(string timezoneName)
        {
            string ActualTimeZone = string.Empty;
            try
            {
                // The registry zone list is loaded once per converter instance and kept in
                // TimezoneCollection for every later lookup.
                if (TimezoneCollection.Count == 0)
                {
                    using (Microsoft.Win32.RegistryKey Key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones"))
                    {
                        foreach (string zonename in Key.GetSubKeyNames())
                        {
                            using (Microsoft.Win32.RegistryKey sub = Key.OpenSubKey(zonename))
                            {
                                // A key without a Display value stores a null display name.
                                // StartsWith on that entry then throws during the search, and the
                                // catch returns null.
                                string displayName = (string)sub.GetValue("Display");
                                var timezone = new StructTimeZone();
                                timezone.displayname = displayName;
                                timezone.standardname = zonename;
                                TimezoneCollection.Add(timezone);
                            }
                        }
                    }
                }

                // This matches by prefix on the registry display name and returns the registry key
                // name, which is a Windows zone id. If nothing matches, FirstOrDefault yields
                // default and the dereference throws, so the catch returns null.
                return TimezoneCollection.FirstOrDefault(timezone => timezone.displayname.StartsWith(timezoneName)).standardname;
            }
            catch (Exception ex)
            {
                // Callers treat null as "not found" and fall back to the helper mapping.
                return null;
            }
        }

        /// <summary>
        /// Appends the whole address as a labelled block to the given builder and returns the same
        /// instance.
        /// </summary>
        public StringBuilder SetAddressInBody(StringBuilder PropertySetInBody, VCardDeliveryAddress Addresses)
        {
            PropertySetInBody.AppendLine(" ---------Address---------- ");
            // Lines are written in a fixed order. A null part gives a line that ends right after
            // "= ". A flags type prints as a comma-separated list of names.
            PropertySetInBody.AppendLine("Type = " + Addresses.AddressType.ToString());
            PropertySetInBody.AppendLine("Street = " + Addresses.Street);
            PropertySetInBody.AppendLine("State = " + Addresses.Region);
            PropertySetInBody.AppendLine("City = " + Addresses.Locality);
            PropertySetInBody.AppendLine("CountryOrRegion = " + Addresses.CountryName);
            PropertySetInBody.AppendLine("PostalCode = " + Addresses.PostalCode);
            PropertySetInBody.AppendLine("Pobox = " + Addresses.PoBox);
            return PropertySetInBody;
        }
        #endregion
    }
}
