// Stand-in: written from the calls this project makes, not the library's code.
// A contact read from a vCard; the parsing (folding, encodings, versions 2.1 to 4.0) is done by
// FolkerKinzel.VCards.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FolkerKinzel.VCards;
using FolkerKinzel.VCards.Enums;
using FolkerKinzel.VCards.Models.Properties;
using FolkerKinzel.VCards.Models.Properties.Parameters;

namespace Aspose.Email.PersonalInfo.VCard
{
    [Flags]
    public enum VCardEmailType
    {
        None = 0,
        Internet = 1,
        X400 = 2,
        Telex = 4
    }

    [Flags]
    public enum VCardTelephoneType
    {
        None = 0,
        Pref = 1,
        Work = 2,
        Home = 4,
        Cellular = 8,
        Fax = 16,
        Pager = 32
    }

    [Flags]
    public enum VCardDeliveryAddressType
    {
        Pref = 1,
        Work = 2,
        Home = 4,
        /// <summary>An address whose card names neither home nor work.</summary>
        Unspecified = 8
    }

    public enum VCardUrlType
    {
        Unspecified = 0,
        Home = 1,
        Work = 2
    }

    public class VCardContact
    {
        private VCardContact()
        {
        }

        public List<VCardEmail> Emails { get; } = new List<VCardEmail>();

        public List<VCardTelephoneNumber> TelephoneNumbers { get; } = new List<VCardTelephoneNumber>();

        public List<VCardDeliveryAddress> DeliveryAddresses { get; } = new List<VCardDeliveryAddress>();

        public VCardIdentificationInfo IdentificationInfo { get; } = new VCardIdentificationInfo();

        public VCardOrganization Organization { get; private set; }

        public VCardExplanatoryInfo ExplanatoryInfo { get; } = new VCardExplanatoryInfo();

        /// <summary>The card's "X-" lines as written: NAME;PARAMETERS:VALUE and a line break.</summary>
        public List<string> ExtendedProperties { get; } = new List<string>();

        /// <summary>Reads the first card of a vCard stream.</summary>
        public static VCardContact Load(Stream stream, Encoding encoding)
        {
            FolkerKinzel.VCards.VCard card = Vcf.Deserialize(stream, encoding, true).FirstOrDefault()
                ?? throw new FormatException("The stream holds no vCard.");
            var contact = new VCardContact();

            foreach (TextProperty email in card.EMails ?? Enumerable.Empty<TextProperty>())
            {
                if (email?.Value != null)
                    contact.Emails.Add(new VCardEmail(email.Value, EmailTypeOf(email.Parameters)));
            }
            foreach (TextProperty phone in card.Phones ?? Enumerable.Empty<TextProperty>())
            {
                if (phone?.Value != null)
                    contact.TelephoneNumbers.Add(new VCardTelephoneNumber(phone.Value, TelephoneTypeOf(phone.Parameters)));
            }
            foreach (AddressProperty address in card.Addresses ?? Enumerable.Empty<AddressProperty>())
            {
                if (address?.Value == null)
                    continue;
                VCardDeliveryAddressType type = 0;
                if (address.Parameters.PropertyClass.HasValue && address.Parameters.PropertyClass.Value.HasFlag(PCl.Work))
                    type |= VCardDeliveryAddressType.Work;
                if (address.Parameters.PropertyClass.HasValue && address.Parameters.PropertyClass.Value.HasFlag(PCl.Home))
                    type |= VCardDeliveryAddressType.Home;
                if (type == 0)
                    type = VCardDeliveryAddressType.Unspecified;
                if (address.Parameters.Preference == 1)
                    type |= VCardDeliveryAddressType.Pref;
                contact.DeliveryAddresses.Add(new VCardDeliveryAddress
                {
                    AddressType = type,
                    PoBox = Join(address.Value.POBox),
                    Street = Join(address.Value.Street),
                    Locality = Join(address.Value.Locality),
                    Region = Join(address.Value.Region),
                    PostalCode = Join(address.Value.PostalCode),
                    CountryName = Join(address.Value.Country)
                });
            }

            VCardIdentificationInfo identification = contact.IdentificationInfo;
            identification.DisplayName = card.DisplayNames?.FirstOrDefault(p => p != null)?.Value;
            NameProperty name = card.NameViews?.FirstOrDefault(p => p != null);
            if (name?.Value != null)
            {
                identification.FullName.FamilyName = Join(name.Value.Surnames);
                identification.FullName.GivenName = Join(name.Value.Given);
                identification.FullName.MiddleName = Join(name.Value.Given2);
                identification.FullName.HonorificPrefixes = Join(name.Value.Prefixes);
                identification.FullName.HonorificPostfixes = Join(name.Value.Suffixes);
            }
            identification.Nickname = Join(card.NickNames?.FirstOrDefault(p => p != null)?.Value);
            DateAndOrTimeProperty birthday = card.BirthDayViews?.FirstOrDefault(p => p != null);
            if (birthday?.Value != null)
            {
                if (birthday.Value.DateTimeOffset.HasValue)
                    identification.Birthday = birthday.Value.DateTimeOffset;
                else if (birthday.Value.DateOnly.HasValue)
                    identification.Birthday = new DateTimeOffset(birthday.Value.DateOnly.Value.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero);
            }

            OrgProperty organization = card.Organizations?.FirstOrDefault(p => p != null);
            string title = card.Titles?.FirstOrDefault(p => p != null)?.Value;
            if (organization?.Value != null || title != null)
            {
                contact.Organization = new VCardOrganization
                {
                    Organization = organization?.Value?.Name,
                    Departments = organization?.Value?.Units?.ToArray() ?? new string[0],
                    Title = title
                };
            }

            VCardExplanatoryInfo explanatory = contact.ExplanatoryInfo;
            string[] notes = (card.Notes ?? Enumerable.Empty<TextProperty>()).Where(n => n?.Value != null).Select(n => n.Value).ToArray();
            explanatory.Note = notes.Length == 0 ? null : string.Join(Environment.NewLine, notes);
            explanatory.Revision = card.Updated?.Value.UtcDateTime ?? DateTime.MinValue;
            foreach (TextProperty url in card.Urls ?? Enumerable.Empty<TextProperty>())
            {
                if (url?.Value == null)
                    continue;
                VCardUrlType type = url.Parameters.PropertyClass.HasValue && url.Parameters.PropertyClass.Value.HasFlag(PCl.Home) ? VCardUrlType.Home
                    : url.Parameters.PropertyClass.HasValue && url.Parameters.PropertyClass.Value.HasFlag(PCl.Work) ? VCardUrlType.Work : VCardUrlType.Unspecified;
                explanatory.Urls.Add(new VCardUrl(url.Value, type));
            }

            foreach (NonStandardProperty extended in card.NonStandards ?? Enumerable.Empty<NonStandardProperty>())
            {
                if (extended == null)
                    continue;
                var line = new StringBuilder(extended.Key);
                if (!string.IsNullOrEmpty(extended.Parameters.CharSet))
                    line.Append(";CHARSET=").Append(extended.Parameters.CharSet);
                line.Append(':').Append(extended.Value).Append("\r\n");
                contact.ExtendedProperties.Add(line.ToString());
            }
            return contact;
        }

        private static VCardEmailType EmailTypeOf(ParameterSection parameters)
        {
            string type = (parameters.EMailType ?? "").ToUpperInvariant();
            if (type == "X400")
                return VCardEmailType.X400;
            if (type == "TLX" || type == "TELEX")
                return VCardEmailType.Telex;
            return VCardEmailType.Internet;
        }

        private static VCardTelephoneType TelephoneTypeOf(ParameterSection parameters)
        {
            VCardTelephoneType type = VCardTelephoneType.None;
            PCl? propertyClass = parameters.PropertyClass;
            if (propertyClass.HasValue && propertyClass.Value.HasFlag(PCl.Work))
                type |= VCardTelephoneType.Work;
            if (propertyClass.HasValue && propertyClass.Value.HasFlag(PCl.Home))
                type |= VCardTelephoneType.Home;
            Tel? kind = parameters.PhoneType;
            if (kind.HasValue && kind.Value.HasFlag(Tel.Cell))
                type |= VCardTelephoneType.Cellular;
            if (kind.HasValue && kind.Value.HasFlag(Tel.Fax))
                type |= VCardTelephoneType.Fax;
            if (kind.HasValue && kind.Value.HasFlag(Tel.Pager))
                type |= VCardTelephoneType.Pager;
            if (parameters.Preference == 1)
                type |= VCardTelephoneType.Pref;
            return type;
        }

        private static string Join(IEnumerable<string> parts)
        {
            if (parts == null)
                return null;
            string text = string.Join(" ", parts.Where(p => !string.IsNullOrEmpty(p)));
            return text.Length == 0 ? null : text;
        }
    }

    public class VCardEmail
    {
        internal VCardEmail(string address, VCardEmailType type)
        {
            EmailAddress = address;
            EmailType = type;
        }

        public string EmailAddress { get; }

        public VCardEmailType EmailType { get; }
    }

    public class VCardTelephoneNumber
    {
        internal VCardTelephoneNumber(string number, VCardTelephoneType type)
        {
            TelephoneNumber = number;
            TelephoneType = type;
        }

        public string TelephoneNumber { get; }

        public VCardTelephoneType TelephoneType { get; }
    }

    public class VCardDeliveryAddress
    {
        public VCardDeliveryAddressType AddressType { get; internal set; }
        public string PoBox { get; internal set; }
        public string Street { get; internal set; }
        public string Locality { get; internal set; }
        public string Region { get; internal set; }
        public string PostalCode { get; internal set; }
        public string CountryName { get; internal set; }
    }

    public class VCardIdentificationInfo
    {
        public string DisplayName { get; internal set; }

        public VCardName FullName { get; } = new VCardName();

        public string Nickname { get; internal set; }

        public DateTimeOffset? Birthday { get; internal set; }
    }

    public class VCardName
    {
        public string FamilyName { get; internal set; }
        public string GivenName { get; internal set; }
        public string MiddleName { get; internal set; }
        public string HonorificPrefixes { get; internal set; }
        public string HonorificPostfixes { get; internal set; }
    }

    public class VCardOrganization
    {
        public string Organization { get; internal set; }

        public string Title { get; internal set; }

        public string[] Departments { get; internal set; }
    }

    public class VCardExplanatoryInfo
    {
        public string Note { get; internal set; }

        /// <summary>When the card was last changed (REV); DateTime.MinValue when it does not say.</summary>
        public DateTime Revision { get; internal set; }

        public List<VCardUrl> Urls { get; } = new List<VCardUrl>();
    }

    public class VCardUrl
    {
        internal VCardUrl(string url, VCardUrlType type)
        {
            Url = url;
            UrlType = type;
        }

        public string Url { get; }

        public VCardUrlType UrlType { get; }
    }
}
