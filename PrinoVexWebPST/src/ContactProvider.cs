/*
 * Moves contacts between Outlook PST files and Microsoft Graph contact objects, using Aspose to
 * open and edit the store. A read looks up a file record by source ID in PSTRepository, opens the
 * matching PST and extracts the MAPI contact. It then copies the contact's fields into a Graph
 * Contact and folds the fields Graph has no property for into the notes text. A write adds a MAPI
 * contact to a destination folder whose ID comes from the folder records that WriteFolder inserts,
 * so a folder must be written before any item that names it as parent. Paged reads hand off to the
 * base class iterators.
 */
using Microsoft.Graph;
using Microsoft.Graph.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PrinoVex.Web.Common;
using PrinoVex.Web.PST.DataProvider.Model;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using System.Runtime.CompilerServices;
using System.Net;
using Error = PrinoVex.Web.Common.Error;

namespace PrinoVex.Web.PST
{
    /// <summary>
    /// Provider for the contact item type. It uses inherited state such as personalStorage,
    /// FilePath, PSTRepository and DestinationFolderList, which the read and write paths below
    /// share.
    /// </summary>
    public class ContactProvider : PSTBaseProvider<ContactItem>, IContactProvider<ContactItem>
    {
        /// <summary>
        /// Static, so this one lock serializes store switching and message extraction in Read
        /// across every ContactProvider instance. Write takes LockCurrentPST instead, and
        /// WriteFolder takes no lock.
        /// </summary>
        private static readonly object lockObject = new object();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override TItem ConvertToItem<TItem>(FileEntity Item, Boolean IsPartialData = true)
        {
            Object Ret = null;
            if (typeof(FilesystemFolder) == Item.GetType())
            {
                Ret = ConvertFolderItem(Item);
            }
            else if (typeof(FilesystemFile) == Item.GetType())
            {
                Contact OutlookContact = new Contact();
                OutlookContact.DisplayName = Item.Name;
                // Translates the repository parent key into the folder's source ID, so
                // ParentItemID is in the same ID space as ItemID.
                String ParentFolder = PSTRepository.FolderRepo.GetByID(Item.ParentID).SourceID;
                Ret = new ContactItem(UserEmailID, OutlookContact)
                {
                    ItemID = Item.SourceID,
                    ParentItemID = ParentFolder,
                    SizeEstimate = 0,
                    ItemName = Item.Name
                };

            }
            return Ret as TItem;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ItemType GetPSTDocumentType()
        {
            // Always Contact; WriteFolder tags the folder records it creates with the same value.
            return ItemType.Contact;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ContactItem Read(ProviderSelect ProviderSelect)
        {
            ContactItem Ret = null;
            Contact oContact = null;
            var PropertySetInBody = new StringBuilder();
            MapiContact mContact = null;
            try
            {
                if (string.IsNullOrEmpty(ProviderSelect.ItemID))
                {
                    throw new InvalidArguementException("The ItemID for the invocation is either Null or Empty");
                }
                // The record supplies both the PST path to open and the ID handed to
                // ExtractMessage.
                var FileEntity = PSTRepository.FileRepo.GetBySourceID(ProviderSelect.ItemID);
                if (FileEntity != null)
                {
                    // Reopening and extraction sit in one critical section, so another thread
                    // cannot switch personalStorage to a different PST between the path check and
                    // ExtractMessage.
                    lock (lockObject)
                    {
                        // The store is reopened when none is open, or when the record belongs to a
                        // different PST than FilePath.
                        if (personalStorage == null)
                        {
                            LogOnPSTStore(FileEntity.PSTFile);
                        }
                        else if (FilePath != FileEntity.PSTFile)
                        {
                            LogOnPSTStore(FileEntity.PSTFile);
                        }
                        // The cast assumes the record points at a contact message. Any other
                        // message type throws here, and the catch below turns that into a
                        // ProviderException.
                        mContact = (MapiContact)personalStorage.ExtractMessage(FileEntity.SourceID).ToMapiMessageItem();
                    }
                    oContact = new Contact();

                    oContact.Title = mContact.NameInfo.DisplayNamePrefix;
                    oContact.GivenName = (mContact != null) ? mContact.NameInfo.GivenName : " ";
                    oContact.MiddleName = mContact.NameInfo.MiddleName;
                    oContact.Surname = mContact.NameInfo.Surname;
                    oContact.NickName = mContact.NameInfo.Nickname;
                    oContact.Generation = mContact.NameInfo.Generation;
                    // FileUnder is read in its own try, so a failure there leaves FileAs null
                    // without stopping the rest of the mapping.
                    try
                    {
                        oContact.FileAs = mContact.NameInfo.FileUnder;
                    }
                    catch
                    {
                        oContact.FileAs = null;
                    }
                    oContact.Initials = mContact.NameInfo.Initials;
                    oContact.DisplayName = mContact.NameInfo.DisplayName;

                    // Tags are stripped before decoding, and the order matters. Decoding first
                    // would turn escaped text such as "&lt;b&gt;" into "<b>", and the regex would
                    // then delete text that was meant to be kept.
                    if (!string.IsNullOrEmpty(mContact.Body))
                    {
                        // The pattern removes everything from a "<" to the next ">", so a lone "<"
                        // with no closing ">" is left in the text.
                        var reg = new Regex("<[^>]+>", RegexOptions.IgnoreCase);
                        string body = reg.Replace(mContact.Body, "");
                        oContact.PersonalNotes = WebUtility.HtmlDecode(body);
                    }

                    EmailAddress email;

                    // The list is filled through a copy and assigned back at the end. Each of
                    // Email1 to Email3 is added only when it is not IsEmpty, so the result holds
                    // zero to three entries in slot order.
                    oContact.EmailAddresses = new List<EmailAddress>();
                    var emailList = oContact.EmailAddresses.ToList();

                    if (!mContact.ElectronicAddresses.Email1.IsEmpty)
                    {
                        email = new EmailAddress();
                        email.Address = mContact.ElectronicAddresses.Email1.EmailAddress;
                        email.Name = mContact.ElectronicAddresses.Email1.DisplayName;
                        emailList.Add(email);
                    }
                    if (!mContact.ElectronicAddresses.Email2.IsEmpty)
                    {
                        email = new EmailAddress();
                        email.Address = mContact.ElectronicAddresses.Email2.EmailAddress;
                        email.Name = mContact.ElectronicAddresses.Email2.DisplayName;
                        emailList.Add(email);
                    }
                    if (!mContact.ElectronicAddresses.Email3.IsEmpty)
                    {
                        email = new EmailAddress();
                        email.Address = mContact.ElectronicAddresses.Email3.EmailAddress;
                        email.Name = mContact.ElectronicAddresses.Email3.DisplayName;
                        emailList.Add(email);
                    }
                    oContact.EmailAddresses = emailList;

                    if (!string.IsNullOrEmpty(mContact.PersonalInfo.InstantMessagingAddress))
                    {
                        // Splitting on semicolons keeps empty pieces, so "a@x;;b@y" gives three
                        // entries, the middle one empty. When the field is empty, ImAddresses
                        // stays unset.
                        string[] splitIm = mContact.PersonalInfo.InstantMessagingAddress.Split(';');

                        List<string> splitEmails = new List<string>();
                        for (int counter = 0; counter < splitIm.Length; counter++)
                        {
                            splitEmails.Add(splitIm[counter]);
                        }
                        oContact.ImAddresses = splitEmails;
                    }



                    oContact.SpouseName = mContact.PersonalInfo.SpouseName;
                    if (mContact.PersonalInfo.Children != null)
                    {
                        oContact.Children = mContact.PersonalInfo.Children;
                    }

                    // BusinessHomePage is read from PersonalInfo, but it sits inside this block,
                    // so it is only copied when ProfessionalInfo is present.
                    if (mContact.ProfessionalInfo != null)
                    {
                        oContact.Manager = mContact.ProfessionalInfo.ManagerName;
                        oContact.BusinessHomePage = mContact.PersonalInfo.BusinessHomePage;
                        oContact.Profession = mContact.ProfessionalInfo.Profession;
                        oContact.JobTitle = mContact.ProfessionalInfo.Title;
                        oContact.Department = mContact.ProfessionalInfo.DepartmentName;
                        oContact.OfficeLocation = mContact.ProfessionalInfo.OfficeLocation;
                        oContact.CompanyName = mContact.ProfessionalInfo.CompanyName;
                        oContact.AssistantName = mContact.ProfessionalInfo.Assistant;
                    }

                    if (mContact.Categories != null)
                    {
                        oContact.Categories = mContact.Categories;
                    }
                    // A missing PR_BIRTHDAY property gives null, and DateTime.MinValue counts as
                    // unset, so either case leaves Birthday empty. A real value is converted to
                    // local time.
                    DateTime? Birthday = mContact.Properties[MapiPropertyTag.PR_BIRTHDAY]?.GetDateTime();

                    if (Birthday != null && (Birthday != null && Birthday != DateTime.MinValue))
                    {
                        oContact.Birthday = Birthday?.ToLocalTime();
                    }

                    // Timestamps come from the repository record, not the message. If building an
                    // offset throws, the catch swallows it, so the contact may get CreatedDateTime
                    // without LastModifiedDateTime, and the read carries on.
                    try
                    {
                        oContact.CreatedDateTime = new DateTimeOffset(FileEntity.CreatedOn);
                        oContact.LastModifiedDateTime = new DateTimeOffset(FileEntity.ModifiedOn);
                    }
                    catch
                    {
                    }

                    // Both phone lists always have two entries in a fixed order, even when a
                    // number is absent. The absent slot holds whatever the property returned, so
                    // position still tells first from second number.
                    oContact.BusinessPhones = new List<string>
                        {
                            mContact.Telephones.BusinessTelephoneNumber,
                            mContact.Telephones.Business2TelephoneNumber
                        };
                    oContact.MobilePhone = mContact.Telephones.MobileTelephoneNumber;
                    oContact.HomePhones = new List<string>
                        {
                            mContact.Telephones.HomeTelephoneNumber,
                            mContact.Telephones.Home2TelephoneNumber
                        };

                    // All three addresses are created whether or not the PST has data for them. An
                    // empty PST address becomes a PhysicalAddress with empty fields rather than a
                    // null address.
                    oContact.BusinessAddress = new PhysicalAddress();
                    oContact.BusinessAddress.City = mContact.PhysicalAddresses.WorkAddress.City;
                    oContact.BusinessAddress.CountryOrRegion = mContact.PhysicalAddresses.WorkAddress.Country;
                    oContact.BusinessAddress.PostalCode = mContact.PhysicalAddresses.WorkAddress.PostalCode;
                    oContact.BusinessAddress.State = mContact.PhysicalAddresses.WorkAddress.StateOrProvince;
                    oContact.BusinessAddress.Street = mContact.PhysicalAddresses.WorkAddress.Street;

                    oContact.HomeAddress = new PhysicalAddress();
                    oContact.HomeAddress.City = mContact.PhysicalAddresses.HomeAddress.City;
                    oContact.HomeAddress.CountryOrRegion = mContact.PhysicalAddresses.HomeAddress.Country;
                    oContact.HomeAddress.PostalCode = mContact.PhysicalAddresses.HomeAddress.PostalCode;
                    oContact.HomeAddress.State = mContact.PhysicalAddresses.HomeAddress.StateOrProvince;
                    oContact.HomeAddress.Street = mContact.PhysicalAddresses.HomeAddress.Street;

                    oContact.OtherAddress = new PhysicalAddress();
                    oContact.OtherAddress.City = mContact.PhysicalAddresses.OtherAddress.City;
                    oContact.OtherAddress.CountryOrRegion = mContact.PhysicalAddresses.OtherAddress.Country;
                    oContact.OtherAddress.PostalCode = mContact.PhysicalAddresses.OtherAddress.PostalCode;
                    oContact.OtherAddress.State = mContact.PhysicalAddresses.OtherAddress.StateOrProvince;
                    oContact.OtherAddress.Street = mContact.PhysicalAddresses.OtherAddress.Street;
                    // Collects the fields Graph Contact has no property for as labelled text
                    // lines, and the block below adds them to the notes.
                    OtherExtraProperties(mContact, ref PropertySetInBody);

                    // Resolved the same way as in ConvertToItem, through the folder record's
                    // source ID.
                    oContact.ParentFolderId =
                        PSTRepository.FolderRepo.GetByID(FileEntity.ParentID).SourceID;

                    // The extra lines go after the decoded body. With no body, PersonalNotes is
                    // still null, and concatenation yields only the extra text. For example, a
                    // Private contact with a pager number gains a " Sensitivity :Private" line and
                    // a " Pager :" line.
                    if (PropertySetInBody?.Length > 0)
                    {
                        oContact.PersonalNotes += PropertySetInBody?.ToString();
                    }

                    // Photo bytes are set only when the contact has a photo. ItemDateTime comes
                    // from the repository record.
                    Ret = new ContactItem(UserEmailID, oContact)
                    {
                        ItemID = FileEntity.SourceID,
                        ParentItemID = oContact.ParentFolderId,
                        Photobytes = (mContact.Photo != null) ? mContact.Photo.Data : null,
                        ItemDateTime = FileEntity.ItemDateTime
                    };
                }
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error reading Contact", new Error(ErrorCode.GenericError, ex));
            }

            return Ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OtherExtraProperties(MapiContact Contact, ref StringBuilder PropertySetInBody)
        {
            try
            {
                DateTime? mContactDate;
                MapiSensitivity contactSensitivity = Contact.Sensitivity;
                // MapiSensitivity.None is written as "Normal". A value outside these four cases
                // adds no line.
                switch (contactSensitivity)
                {
                    case MapiSensitivity.Private:
                        PropertySetInBody.AppendLine(" Sensitivity :Private");
                        break;

                    case MapiSensitivity.Confidential:
                        PropertySetInBody.AppendLine(" Sensitivity :Confidential");
                        break;

                    case MapiSensitivity.None:
                        PropertySetInBody.AppendLine(" Sensitivity :Normal");
                        break;

                    case MapiSensitivity.Personal:
                        PropertySetInBody.AppendLine(" Sensitivity :Personal");
                        break;
                }

                if (!string.IsNullOrEmpty(Contact.PersonalInfo.Location))
                {
                    PropertySetInBody.AppendLine(" Location :" + Contact.PersonalInfo.Location);
                }
                if (!string.IsNullOrEmpty(Contact.PersonalInfo.OrganizationalIdNumber))
                {
                    PropertySetInBody.AppendLine(" Organizational Id Number :" + Contact.PersonalInfo.OrganizationalIdNumber);
                }
                if (!string.IsNullOrEmpty(Contact.PersonalInfo.ComputerNetworkName))
                {
                    PropertySetInBody.AppendLine(" Computer Network Name :" + Contact.PersonalInfo.ComputerNetworkName);
                }
                if (!string.IsNullOrEmpty(Contact.PersonalInfo.CustomerId))
                {
                    PropertySetInBody.AppendLine(" Customer Id :" + Contact.PersonalInfo.CustomerId);
                }
                if (!string.IsNullOrEmpty(Contact.PersonalInfo.Language))
                {
                    PropertySetInBody.AppendLine(" Language :" + Contact.PersonalInfo.Language);
                }
                if (!string.IsNullOrEmpty(Contact.PersonalInfo.FreeBusyLocation))
                {
                    PropertySetInBody.AppendLine(" FreeBusyLocation :" + Contact.PersonalInfo.FreeBusyLocation);
                }

                // Only Female and Male are written, and any other gender adds nothing. The enum
                // member name is what appears in the text.
                if (Contact.PersonalInfo.Gender == MapiContactGender.Female || Contact.PersonalInfo.Gender == MapiContactGender.Male)
                {
                    PropertySetInBody.AppendLine(" Gender :" + Contact.PersonalInfo.Gender);
                }
                // Same rule as the birthday: a missing value or MinValue adds no line. Otherwise
                // the local-time value is formatted by string concatenation.
                mContactDate = Contact.Properties[MapiPropertyTag.PR_WEDDING_ANNIVERSARY]?.GetDateTime();
                if (mContactDate != null && (mContactDate != null && mContactDate != DateTime.MinValue))
                {
                    PropertySetInBody.AppendLine(" Anniversary :" + mContactDate?.ToLocalTime());
                }
                if (!string.IsNullOrEmpty(Contact.Telephones.AssistantTelephoneNumber))
                {
                    PropertySetInBody.AppendLine(" Assistant Phone :" + Contact.Telephones.AssistantTelephoneNumber);
                }
                if (!string.IsNullOrEmpty(Contact.Telephones.CallbackTelephoneNumber))
                {
                    PropertySetInBody.AppendLine(" Callback Phone :" + Contact.Telephones.CallbackTelephoneNumber);
                }
                if (!string.IsNullOrEmpty(Contact.Telephones.CarTelephoneNumber))
                {
                    PropertySetInBody.AppendLine(" Car Phone :" + Contact.Telephones.CarTelephoneNumber);
                }
                if (!string.IsNullOrEmpty(Contact.Telephones.CompanyMainTelephoneNumber))
                {
                    PropertySetInBody.AppendLine(" Organization Main :" + Contact.Telephones.CompanyMainTelephoneNumber);
                }
                if (!string.IsNullOrEmpty(Contact.Telephones.IsdnNumber))
                {
                    PropertySetInBody.AppendLine(" ISDN :" + Contact.Telephones.IsdnNumber);
                }
                if (!string.IsNullOrEmpty(Contact.Telephones.PagerTelephoneNumber))
                {
                    PropertySetInBody.AppendLine(" Pager :" + Contact.Telephones.PagerTelephoneNumber);
                }
                if (!string.IsNullOrEmpty(Contact.Telephones.RadioTelephoneNumber))
                {
                    PropertySetInBody.AppendLine(" Radio Phone :" + Contact.Telephones.RadioTelephoneNumber);
                }
                if (!string.IsNullOrEmpty(Contact.Telephones.TelexNumber))
                {
                    PropertySetInBody.AppendLine(" Telex :" + Contact.Telephones.TelexNumber);
                }
                if (!string.IsNullOrEmpty(Contact.Telephones.TtyTddPhoneNumber))
                {
                    PropertySetInBody.AppendLine(" TTY :" + Contact.Telephones.TtyTddPhoneNumber);
                }
                if (!string.IsNullOrEmpty(Contact.Telephones.PrimaryTelephoneNumber))
                {
                    PropertySetInBody.AppendLine(" Primary Phone :" + Contact.Telephones.PrimaryTelephoneNumber);
                }
                if (!string.IsNullOrEmpty(Contact.Telephones.OtherTelephoneNumber))
                {
                    PropertySetInBody.AppendLine(" Other :" + Contact.Telephones.OtherTelephoneNumber);
                }
                if (!string.IsNullOrEmpty(Contact.PersonalInfo.Hobbies))
                {
                    PropertySetInBody.AppendLine(" Hobbies :" + Contact.PersonalInfo.Hobbies);
                }
                // The null-conditional reads let a missing OtherFields count as empty instead of
                // throwing.
                if (!string.IsNullOrEmpty(Contact.OtherFields?.UserField1))
                {
                    PropertySetInBody.AppendLine(" Custom Field1 :" + Contact.OtherFields?.UserField1);
                }
                if (!string.IsNullOrEmpty(Contact.OtherFields?.UserField2))
                {
                    PropertySetInBody.AppendLine(" Custom Field2 :" + Contact.OtherFields?.UserField2);
                }
                if (!string.IsNullOrEmpty(Contact.OtherFields?.UserField3))
                {
                    PropertySetInBody.AppendLine(" Custom Field3 :" + Contact.OtherFields?.UserField3);
                }
                if (!string.IsNullOrEmpty(Contact.OtherFields?.UserField4))
                {
                    PropertySetInBody.AppendLine(" Custom Field4 :" + Contact.OtherFields?.UserField4);
                }
                // Fax entries may be null, hence the ?. in the checks. These lines use "=" as the
                // separator, where the earlier lines use ":".
                if (!string.IsNullOrEmpty(Contact.ElectronicAddresses.BusinessFax?.FaxNumber))
                {
                    PropertySetInBody.AppendLine(" Business Fax =" + Contact.ElectronicAddresses.BusinessFax.FaxNumber);
                }
                if (!string.IsNullOrEmpty(Contact.ElectronicAddresses.HomeFax?.FaxNumber))
                {
                    PropertySetInBody.AppendLine(" Home Fax =" + Contact.ElectronicAddresses.HomeFax.FaxNumber);
                }
                if (!string.IsNullOrEmpty(Contact.ElectronicAddresses.PrimaryFax?.FaxNumber))
                {
                    PropertySetInBody.AppendLine(" Other Fax =" + Contact.ElectronicAddresses.PrimaryFax.FaxNumber);
                }
                if (!string.IsNullOrEmpty(Contact.PersonalInfo.PersonalHomePage))
                {
                    PropertySetInBody.AppendLine(" Home-Page =" + Contact.PersonalInfo.PersonalHomePage);
                }
                // Flag details are added only when the reminder topic is exactly "Follow up", and
                // the comparison is case-sensitive.
                if (Contact.OtherFields.ReminderTopic == "Follow up")
                {
                    object Flagstatus = Contact.Properties[MapiPropertyTag.PR_FLAG_STATUS].GetValue();
                    // The switch tests a boxed value, so the enum cases match only a boxed
                    // FollowupFlagStatus and the integer cases only a boxed int. Listing both lets
                    // 1 or 2 match whichever type the property returns. A completed flag also
                    // writes the completion time.
                    switch (Flagstatus)
                    {
                        case FollowupFlagStatus.Complete:
                        case 1:
                            PropertySetInBody.AppendLine(" Followup Flag Completed :True");
                            PropertySetInBody.AppendLine(" Flag Completed Date :" + Contact.Properties[MapiPropertyTag.PR_FLAG_COMPLETE_TIME].GetDateTime());
                            break;
                        case FollowupFlagStatus.Flagged:
                        case 2:
                            PropertySetInBody.AppendLine(" Followup Flag :True");
                            break;
                    }
                }
            }
            catch { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<ContactItem> Read(ProviderQuery ProviderQuery)
        {
            PSTBaseProvider<ContactItem>.ItemIterator Iterator = new
                PSTBaseProvider<ContactItem>.ItemIterator(this);
            Iterator.Initialize(ProviderQuery);
            return Iterator;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            Contact OutlookContact = new Contact();
            FolderItem Ret = null;
            if (string.IsNullOrEmpty(ProviderSelect.ItemID))
            {
                throw new InvalidArguementException("The ItemID for the invocation is either Null or Empty");
            }

            FilesystemFolder FolderEntity = PSTRepository.FolderRepo.GetByID(ProviderSelect.ItemID);

            if (FolderEntity != null)
            {
                OutlookContact.Id = FolderEntity.SourceID;
                OutlookContact.ParentFolderId = FolderEntity.ParentID.ToString();
                OutlookContact.DisplayName = FolderEntity.Name;
                Ret = new FolderItem(UserEmailID, OutlookContact)
                {
                    ItemID = OutlookContact.Id,
                    ParentItemID = OutlookContact.ParentFolderId,
                    ItemName = OutlookContact.DisplayName,
                    FolderType = FolderType.Container
                };
            }
            return Ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            // Same pattern as the paged item read, using the base folder iterator.
            PSTBaseProvider<ContactItem>.FolderIterator Iterator = new PSTBaseProvider<ContactItem>.FolderIterator(this);
            Iterator.Initialize(ProviderQuery);
            return Iterator;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ContactItem Write(ContactItem Item)
        {
            FolderInfo Folder = null;
            ContactItem Ret = null;
            string NewItemId = null;
            try
            {
                if (personalStorage == null)
                {
                    LogOnPSTStore(FilePath);
                }

                ValidateWriteItem(Item);

                MapiContact mContact = (MapiContact)Item.Item;

                // The size check, counter and insert run as one step relative to any other writer
                // that takes LockCurrentPST. ItemCounter rises before the add, so it also counts
                // attempts that then fail.
                lock (LockCurrentPST)
                {
                    ValidatePSTSizeBeforeWrite(Item.SizeEstimate);
                    ItemCounter++;

                    // A contact with no parent goes to the root's Contacts subfolder. Otherwise
                    // the parent's source ID is mapped through its folder record to the
                    // destination entry ID, which is why WriteFolder must have recorded that
                    // parent first.
                    if (Item.ParentItemID == null)
                    {
                        Folder = personalStorage.RootFolder.GetSubFolder("Contacts");
                    }
                    else
                    {
                        var ParentFolder = PSTRepository.FolderRepo.GetBySourceID(Item.ParentItemID);
                        Folder = personalStorage.GetFolderById(ParentFolder.DestinationID);
                    }
                    // The container class is set on every write, whichever branch chose the
                    // folder.
                    Folder.ChangeContainerClass("IPF.Contact");
                    NewItemId = Folder.AddMapiMessageItem(mContact);
                }

                if (NewItemId != null)
                {
                    Ret = new ContactItem(UserEmailID, mContact)
                    {
                        ItemDateTime = Item.ItemDateTime,
                        ItemName = string.IsNullOrEmpty(mContact.Subject) ? Item.ItemName : mContact.Subject,
                        ParentItemID = Folder.EntryIdString,
                        ItemID = NewItemId
                    };
                }
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error creating Contact item", new Error(ErrorCode.GenericError, ex));
            }
            return Ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem WriteFolder(FolderItem Item)
        {
            FolderItem Ret = null;
            FolderInfo folderInfo = null;
            string destinationFolderName = null;
            string pathOfFolder = null;
            try
            {
                if (personalStorage == null)
                {
                    LogOnPSTStore(FilePath);
                }
                // DestinationFolderList is read right after this call, both for the root match and
                // for the name count.
                GetExistingPSTFoldersList();

                if (Item.IsRootFolder)
                {
                    // The root case expects this subfolder to exist already. If GetSubFolder
                    // returns null, building the result below throws.
                    var rootFolderInfo = personalStorage.RootFolder.GetSubFolder(Item.ItemName);
                    // FirstOrDefault gives null when no Contact record has this name. The next
                    // line then throws, and the caller sees a ProviderException.
                    var DestinationFolder = DestinationFolderList.FirstOrDefault(f => f.Name == Item.ItemName &&
                    f.ItemType == ItemType.Contact);
                    DestinationFolder.SourceID = Item.ItemID;
                    PSTRepository.FolderRepo.Update(DestinationFolder);

                    DestinationFolderList.
                        Where(f => f.Name == Item.ItemName && f.ItemType == ItemType.Contact).
                        Select(f => f = DestinationFolder);

                    pathOfFolder = rootFolderInfo?.RetrieveFullPath();
                    // Drops everything up to and including the first backslash, so
                    // "Root\Contacts\Friends" becomes "Contacts\Friends". With no backslash,
                    // IndexOf gives -1, and Substring(0) keeps the whole path.
                    pathOfFolder = pathOfFolder?.Substring(pathOfFolder.IndexOf('\\') + 1);

                    var folderReturn = new FolderItem(UserEmailID, rootFolderInfo)
                    {
                        ItemID = rootFolderInfo.EntryIdString,
                        ItemName = rootFolderInfo.DisplayName,
                        Path = pathOfFolder,
                        ParentItemID = Item.ParentItemID,
                        FolderType = FolderType.Mailbox,
                    };
                    Ret = folderReturn;
                    return folderReturn;
                }

                // Counts records with the same name, of any item type. When the count is non-zero,
                // Helper builds a distinct name from the name and the count; for example, two
                // existing "Friends" records pass 2.
                int FolderCounter = DestinationFolderList.Where(f => f.Name == Item.ItemName).Count();
                if (FolderCounter > 0)
                {
                    destinationFolderName = Helper.PrepareFileFolderNameWithCounter(Item.ItemName, FolderCounter);
                }
                else
                {
                    destinationFolderName = Item.ItemName;
                }
                // An existing root subfolder with the chosen name is reused rather than created
                // again.
                if (personalStorage.RootFolder.GetSubFolder(destinationFolderName) == null)
                {
                    // A new folder gets the IPF.Contact container class at creation.
                    folderInfo = personalStorage.RootFolder.AddSubFolder(destinationFolderName, "IPF.Contact");
                }
                else
                {
                    folderInfo = personalStorage.RootFolder.GetSubFolder(destinationFolderName);
                }

                pathOfFolder = folderInfo?.RetrieveFullPath();
                pathOfFolder = pathOfFolder?.Substring(pathOfFolder.IndexOf('\\') + 1);

                if (folderInfo != null)
                {
                    Ret = new FolderItem(UserEmailID, folderInfo)
                    {
                        ItemID = folderInfo.EntryIdString,
                        ItemName = folderInfo.DisplayName,
                        Path = pathOfFolder,
                        ParentItemID = Item.ParentItemID,
                        FolderType = FolderType.Mailbox,
                    };
                }

                // The record links the source folder ID to the destination entry ID, and Write
                // later resolves parents through it.
                var filesystemFolder = new FilesystemFolder
                {
                    SourceID = Item.ItemID,
                    Name = Item.ItemName,
                    Path = pathOfFolder,
                    ItemType = ItemType.Contact,
                    DestinationID = folderInfo.EntryIdString
                };
                PSTRepository.FolderRepo.Insert(filesystemFolder);

                // A folder not yet in the cached list is appended, so a later folder with the same
                // name counts it and gets a new name.
                if (DestinationFolderList.FirstOrDefault(f => f.SourceID == Item.ItemID) != null)
                {
                    DestinationFolderList.Where(f => f.Name == Item.ItemName
                  && f.ItemType == ItemType.Contact).Select(f => f = (filesystemFolder));
                }
                else
                {
                    DestinationFolderList.Add(filesystemFolder);
                }
            }
            catch (Exception ex)
            {
                throw new ProviderException("Error creating Contact folder", new Error(ErrorCode.GenericError, ex));
            }
            return Ret;
        }
    }
}
