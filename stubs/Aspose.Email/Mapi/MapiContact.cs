// Stand-in: written from the calls this project makes, not the library's code.
// An Outlook contact, its fields grouped in property sets as the code reads and writes them.
using System;
using Newtonsoft.Json;

namespace Aspose.Email.Mapi
{
    public enum MapiContactGender
    {
        Unspecified = 0,
        Female = 1,
        Male = 2
    }

    public enum MapiContactPhotoImageFormat
    {
        Jpeg
    }

    public class MapiContact : MapiMessageItemBase
    {
        internal const string ContactClass = "IPM.Contact";

        public MapiContact()
        {
            Events = new MapiContactEventPropertySet(Properties);
        }

        /// <summary>A contact's subject is its display name unless one was given.</summary>
        public override string Subject
        {
            get { return base.Subject ?? NameInfo?.DisplayName ?? NameInfo?.FileUnder; }
            set { base.Subject = value; }
        }

        public MapiContactNamePropertySet NameInfo { get; set; } = new MapiContactNamePropertySet();

        public MapiContactElectronicAddressPropertySet ElectronicAddresses { get; private set; } = new MapiContactElectronicAddressPropertySet();

        public MapiContactTelephonePropertySet Telephones { get; private set; } = new MapiContactTelephonePropertySet();

        public MapiContactPhysicalAddressPropertySet PhysicalAddresses { get; private set; } = new MapiContactPhysicalAddressPropertySet();

        public MapiContactProfessionalPropertySet ProfessionalInfo { get; private set; } = new MapiContactProfessionalPropertySet();

        public MapiContactPersonalInfoPropertySet PersonalInfo { get; private set; } = new MapiContactPersonalInfoPropertySet();

        public MapiContactOtherPropertySet OtherFields { get; private set; } = new MapiContactOtherPropertySet();

        /// <summary>Birthday and anniversary, kept in the contact's properties.</summary>
        [JsonIgnore]
        public MapiContactEventPropertySet Events { get; }

        public MapiContactPhoto Photo { get; set; }

        internal override string ItemMessageClass => ContactClass;
    }

    public class MapiContactNamePropertySet
    {
        public string DisplayName { get; set; }

        public string DisplayNamePrefix { get; set; }

        public string GivenName { get; set; }

        public string MiddleName { get; set; }

        public string Surname { get; set; }

        public string Generation { get; set; }

        public string Initials { get; set; }

        public string Nickname { get; set; }

        /// <summary>How the contact is filed: "Surname, GivenName", or the display name.</summary>
        [JsonIgnore]
        public string FileUnder
        {
            get
            {
                if (!string.IsNullOrEmpty(Surname) && !string.IsNullOrEmpty(GivenName))
                    return Surname + ", " + GivenName;
                if (!string.IsNullOrEmpty(Surname) || !string.IsNullOrEmpty(GivenName))
                    return Surname ?? GivenName;
                return DisplayName;
            }
        }
    }

    public class MapiContactElectronicAddress
    {
        public string DisplayName { get; set; }

        public string EmailAddress { get; set; }

        public string FaxNumber { get; set; }

        [JsonIgnore]
        public bool IsEmpty => string.IsNullOrEmpty(EmailAddress) && string.IsNullOrEmpty(DisplayName) && string.IsNullOrEmpty(FaxNumber);
    }

    public class MapiContactElectronicAddressPropertySet
    {
        public MapiContactElectronicAddress Email1 { get; private set; } = new MapiContactElectronicAddress();

        public MapiContactElectronicAddress Email2 { get; private set; } = new MapiContactElectronicAddress();

        public MapiContactElectronicAddress Email3 { get; private set; } = new MapiContactElectronicAddress();

        public MapiContactElectronicAddress BusinessFax { get; private set; } = new MapiContactElectronicAddress();

        public MapiContactElectronicAddress HomeFax { get; private set; } = new MapiContactElectronicAddress();

        public MapiContactElectronicAddress PrimaryFax { get; private set; } = new MapiContactElectronicAddress();

        /// <summary>The first of the three e-mail addresses that is set (Email1 when none is).</summary>
        [JsonIgnore]
        public MapiContactElectronicAddress DefaultEmailAddress
        {
            get
            {
                if (!string.IsNullOrEmpty(Email1.EmailAddress))
                    return Email1;
                if (!string.IsNullOrEmpty(Email2.EmailAddress))
                    return Email2;
                return !string.IsNullOrEmpty(Email3.EmailAddress) ? Email3 : Email1;
            }
        }
    }

    public class MapiContactTelephonePropertySet
    {
        public string AssistantTelephoneNumber { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string Business2TelephoneNumber { get; set; }
        public string CallbackTelephoneNumber { get; set; }
        public string CarTelephoneNumber { get; set; }
        public string CompanyMainTelephoneNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string Home2TelephoneNumber { get; set; }
        public string IsdnNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
        public string PagerTelephoneNumber { get; set; }
        public string PrimaryTelephoneNumber { get; set; }
        public string RadioTelephoneNumber { get; set; }
        public string TelexNumber { get; set; }
        public string TtyTddPhoneNumber { get; set; }
    }

    public class MapiContactPhysicalAddress
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string StateOrProvince { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string PostOfficeBox { get; set; }
    }

    public class MapiContactPhysicalAddressPropertySet
    {
        public MapiContactPhysicalAddress HomeAddress { get; private set; } = new MapiContactPhysicalAddress();

        public MapiContactPhysicalAddress WorkAddress { get; private set; } = new MapiContactPhysicalAddress();

        public MapiContactPhysicalAddress OtherAddress { get; private set; } = new MapiContactPhysicalAddress();
    }

    public class MapiContactProfessionalPropertySet
    {
        public string Title { get; set; }
        public string CompanyName { get; set; }
        public string DepartmentName { get; set; }
        public string OfficeLocation { get; set; }
        public string ManagerName { get; set; }
        public string Assistant { get; set; }
        public string Profession { get; set; }
    }

    public class MapiContactPersonalInfoPropertySet
    {
        public string BusinessHomePage { get; set; }
        public string PersonalHomePage { get; set; }
        /// <summary>The web page shown for the contact.</summary>
        public string Html { get; set; }
        public string[] Children { get; set; }
        public string SpouseName { get; set; }
        public string ReferredByName { get; set; }
        public string Hobbies { get; set; }
        public string Notes { get; set; }
        public string InstantMessagingAddress { get; set; }
        public string ComputerNetworkName { get; set; }
        public string CustomerId { get; set; }
        public string FreeBusyLocation { get; set; }
        public string Language { get; set; }
        public string Location { get; set; }
        public string OrganizationalIdNumber { get; set; }
        public MapiContactGender Gender { get; set; }
    }

    public class MapiContactOtherPropertySet
    {
        /// <summary>The follow-up text of a flagged contact, such as "Follow up".</summary>
        public string ReminderTopic { get; set; }
        public string UserField1 { get; set; }
        public string UserField2 { get; set; }
        public string UserField3 { get; set; }
        public string UserField4 { get; set; }
    }

    /// <summary>Birthday and wedding anniversary, read and written as the contact's date properties.</summary>
    public class MapiContactEventPropertySet
    {
        private readonly MapiPropertyCollection properties;

        internal MapiContactEventPropertySet(MapiPropertyCollection properties)
        {
            this.properties = properties;
        }

        public DateTime Birthday
        {
            get { return properties[MapiPropertyTag.PR_BIRTHDAY]?.GetDateTime() ?? DateTime.MinValue; }
            set { properties.Set(MapiProperty.FromDateTime(MapiPropertyTag.PR_BIRTHDAY, value)); }
        }

        public DateTime WeddingAnniversary
        {
            get { return properties[MapiPropertyTag.PR_WEDDING_ANNIVERSARY]?.GetDateTime() ?? DateTime.MinValue; }
            set { properties.Set(MapiProperty.FromDateTime(MapiPropertyTag.PR_WEDDING_ANNIVERSARY, value)); }
        }
    }

    public class MapiContactPhoto
    {
        public MapiContactPhoto(byte[] data, MapiContactPhotoImageFormat format)
        {
            Data = data;
            Format = format;
        }

        public byte[] Data { get; }

        [JsonProperty]
        internal MapiContactPhotoImageFormat Format { get; }
    }
}
