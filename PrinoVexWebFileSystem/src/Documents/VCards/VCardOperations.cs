/*
 * Builds vCard text from contact fields held in memory. VCard holds the name, organization, note,
 * email and web page lists and photo bytes. It also holds fixed Address and ContactNumber objects
 * created by its constructor, plus open lists for extra ones. VCard.ToString walks these in a
 * fixed order between BEGIN:VCARD and END:VCARD, passing each address the card's version and
 * asking each number for its own TEL line.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace PrinoVex.Web.FileSystem.Documents.VCards {

    /// <summary>
    /// A postal address in a vCard.
    /// </summary>
    public class Address {
        /// <summary>
        /// Set once by the constructor; its enum name becomes the TYPE parameter, for example HOME.
        /// </summary>
        public readonly AddressType Type;

        /// <summary>
        /// When true, ;PREF=1 is added after the TYPE value.
        /// </summary>
        public bool IsDefault { get; set; }
        public string StreetAddress { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string State { get; set; }
        public string PoBox { get; set; }

        public Address(AddressType Type) {
            this.Type = Type;
        }

        /// <summary>
        /// Picks the writer for the card version; an unrecognized version gives an empty string.
        /// </summary>
        public string ToString(VCardVersion vCardVersion) {
            switch (vCardVersion) {
                case VCardVersion.V2_1:
                    return ToStringV2_1();
                case VCardVersion.V3:
                    return ToStringV3();
                case VCardVersion.V4:
                    return ToStringV4();
                default:
                    return "";
            }
        }

        public string ToStringV4() {
            StringBuilder sb = new StringBuilder();

            // Fields are joined with the two characters \n, and empty ends are trimmed. For
            // example, City Paris and Country FR with the rest null give \nParis\n\n\nFR\n,
            // trimmed to Paris\n\n\nFR; inner empty fields stay.
            string label = StreetAddress?.Replace("\n", ",") + "\\n" + City + "\\n" + State + "\\n" + PostalCode + "\\n" + Country + "\\n" + PoBox;
            while (label.StartsWith("\\n")) label = label.Substring(2);
            while (label.EndsWith("\\n")) label = label.Substring(0, label.Length - 2);

            // A street with line breaks takes the quoted-printable branch, matching the =0D=0A
            // breaks written into the value below; otherwise the charset parameter is used.
            if (StreetAddress != null && StreetAddress.Contains("\n")) {

                // The two semicolons after the colon leave the first two ADR components empty
                // before the street.
                sb.AppendFormat("ADR;TYPE={0}{1};LABEL=\"{2}\";ENCODING=QUOTED-PRINTABLE:;;",
                    Type.ToString(), IsDefault ? ";PREF=1" : "", label);
            } else {
                sb.AppendFormat("ADR;TYPE={0}{1};LABEL=\"{2}\";{3}:;;",
                    Type.ToString(), IsDefault ? ";PREF=1" : "", label, VCard.UTF8Encoding
                );
            }

            // Every field, the last included, is followed by a semicolon, and null fields become
            // empty components; with only City Paris the value is ;;;Paris;;;;;.
            sb.Append(StreetAddress?.Replace("\n", "=0D=0A") + ";");
            sb.Append(City + ";");
            sb.Append(State + ";");
            sb.Append(PostalCode + ";");
            sb.Append(Country + ";");
            sb.Append(PoBox + ";");

            return sb.ToString();
        }

        public string ToStringV3() {
            return "";
        }

        public string ToStringV2_1() {
            return "";
        }
    }

    /// <summary>
    /// A fax, mobile, pager or phone number in a vCard.
    /// </summary>
    public class ContactNumber {
        /// <summary>
        /// Unlike Address.Type this can be changed after construction.
        /// </summary>
        public ContactType Type { get; set; }
        public bool IsDefault { get; set; }
        public string Number { get; set; }

        public ContactNumber(ContactType Type) {
            this.Type = Type;
        }

        /// <summary>
        /// Underscores in the enum name become semicolons, so WORK_FAX is written TYPE=WORK;FAX.
        /// Format slot 3 holds the charset and slot 2 the number after the colon.
        /// </summary>
        public override string ToString() {
            StringBuilder builder = new StringBuilder();

            // Only the two fax types are written without the VOICE parameter.
            if (Type == ContactType.HOME_FAX || Type == ContactType.WORK_FAX) {
                builder.AppendFormat("TEL;TYPE={0}{1};{3}:{2}",
                    Type.ToString()?.Replace('_', ';'),
                    IsDefault ? ";PREF=1" : "",
                    Number,
                    VCard.UTF8Encoding
                );
            } else {
                // Non-fax numbers get an extra VOICE parameter; for example CELL with IsDefault
                // set gives TEL;TYPE=CELL;PREF=1;VOICE;charset=utf-8: followed by the number.
                builder.AppendFormat("TEL;TYPE={0}{1};VOICE;{3}:{2}",
                    Type.ToString()?.Replace('_', ';'),
                    IsDefault ? ";PREF=1" : "",
                    Number, VCard.UTF8Encoding
                );
            }

            return builder.ToString();
        }
    }

    /// <summary>
    /// A vCard.
    /// </summary>
    public class VCard {
        /// <summary>
        /// Fixed at construction; it selects the VERSION text and the writer each address uses.
        /// </summary>
        public readonly VCardVersion Version;

        /// <summary>
        /// Parameter added to most text properties in the output.
        /// </summary>
        public const string UTF8Encoding = "charset=utf-8";

        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public string JobTitle { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string NickName { get; set; }
        public string BirthDate { get; set; }
        public string Organization { get; set; }
        public string Department { get; set; }
        public string Note { get; set; }
        public Address WorkAddress { get; set; }
        public Address HomeAddress { get; set; }
        /// <summary>
        /// Extra addresses written after the home and work ones; null or empty skips them.
        /// </summary>
        public List<Address> Address { get; set; }
        public ContactNumber WorkContact { get; set; }
        public ContactNumber HomeContact { get; set; }
        public ContactNumber WorkFax { get; set; }
        public ContactNumber HomeFax { get; set; }
        public ContactNumber Mobile { get; set; }
        public ContactNumber Pager { get; set; }
        public ContactNumber Primary { get; set; }


        /// <summary>
        /// Extra numbers written after the fixed ones; null or empty skips them.
        /// </summary>
        public List<ContactNumber> ContactNumber { get; set; }
        /// <summary>
        /// An entry may carry a WORK or HOME marker inside its text, which ToString uses to pick
        /// the TYPE and then removes.
        /// </summary>
        public List<string> Email { get; set; }
        public List<string> HomePage { get; set; }
        public List<string> WorkPage { get; set; }
        public byte[] Photobytes { get; set; }
        string m_FullName;
        /// <summary>
        /// Returns the value last set, or else first and last name joined by a space, so with
        /// neither set it gives a single space; setting null restores the fallback.
        /// </summary>
        public string FullName {
            get {
                if (this.m_FullName != null) {
                    return this.m_FullName;
                }

                return this.FirstName + " " + this.LastName;
            }
            set {
                this.m_FullName = value;
            }
        }


        /// <summary>
        /// Creates every list and fixed entry. ToString reads Email, HomePage and WorkPage without
        /// null checks, so setting any of them to null makes it throw.
        /// </summary>
        public VCard(VCardVersion Version) {
            this.Version = Version;

            this.Email = new List<string>();
            this.HomePage = new List<string>();
            this.WorkPage = new List<string>();

            this.WorkAddress = new Address(AddressType.WORK);
            this.HomeAddress = new Address(AddressType.HOME);
            this.Address = new List<Address>();
            this.WorkContact = new ContactNumber(ContactType.WORK);
            this.HomeContact = new ContactNumber(ContactType.HOME);
            this.WorkFax = new ContactNumber(ContactType.WORK_FAX);
            this.HomeFax = new ContactNumber(ContactType.HOME_FAX);
            this.Mobile = new ContactNumber(ContactType.CELL);
            this.Pager = new ContactNumber(ContactType.PAGER);
            this.Primary = new ContactNumber(ContactType.PRIMARY);
            this.ContactNumber = new List<ContactNumber>();
        }

        public override string ToString() {
            StringBuilder builder = new StringBuilder();


            builder.AppendLine("BEGIN:VCARD");
            builder.AppendLine("VERSION:" + GetVersion(this.Version));
            // N components are written in order: last, first, middle, prefix, suffix; null parts
            // become empty.
            builder.AppendLine(
                "N;" + VCard.UTF8Encoding + ":" + 
                this.LastName + ";" +
                this.FirstName + ";" +
                this.MiddleName + ";" +
                this.Prefix + ";" +
                this.Suffix
            );

            builder.AppendLine("FN;" + VCard.UTF8Encoding + ":" + this.FullName);
            builder.AppendLine("NICKNAME;" + VCard.UTF8Encoding + ":" + this.NickName);
            builder.AppendLine("ORG;" + VCard.UTF8Encoding + ":" + this.Organization + ";" + this.Department);
            builder.AppendLine("TITLE;" + VCard.UTF8Encoding + ":" + this.JobTitle);

            // This rewrites Note itself. CRLF is replaced before bare LF so each break becomes one
            // two-character \n escape, and semicolons get a backslash. After one call Note has no
            // line breaks, so later calls write it unchanged through the other branch.
            if (!string.IsNullOrEmpty(this.Note) && this.Note.Contains("\n")) {

                this.Note = this.Note.Replace("\r\n", "\\n");
                this.Note = this.Note.Replace("\n", "\\n");
                this.Note = this.Note.Replace(";", "\\;");
                builder.AppendLine("NOTE;" + VCard.UTF8Encoding + ":" + this.Note);
            } else {
                builder.AppendLine("NOTE;" + VCard.UTF8Encoding + ":" + this.Note);
            }

            // Home and work addresses and the six fixed numbers are always written, even when
            // empty, because the constructor creates them and this method does not test them for
            // content. Primary is written when it holds a number.
            builder.AppendLine(this.HomeAddress.ToString(this.Version));
            builder.AppendLine(this.WorkAddress.ToString(this.Version));

            if (this.Address != null && this.Address.Count > 0) {
                foreach (var address in this.Address) {
                    builder.AppendLine(address.ToString(this.Version));
                }
            }

            builder.AppendLine(this.HomeContact.ToString());
            builder.AppendLine(this.WorkContact.ToString());
            builder.AppendLine(this.WorkFax.ToString());
            builder.AppendLine(this.HomeFax.ToString());
            builder.AppendLine(this.Mobile.ToString());
            builder.AppendLine(this.Pager.ToString());
            // Primary is skipped only while Number is null; an empty string is still written.
            if (this.Primary.Number != null) {
                builder.AppendLine(this.Primary.ToString());
            }
            if (this.ContactNumber != null && this.ContactNumber.Count > 0) {
                foreach (var number in this.ContactNumber) {
                    builder.AppendLine(number.ToString());
                }
            }
            foreach (string homepage in this.HomePage) {
                builder.AppendLine("URL;HOMEPAGE;" + VCard.UTF8Encoding + ":" + homepage);
            }

            foreach (string workpage in this.WorkPage) {
                builder.AppendLine("URL;WORK;" + VCard.UTF8Encoding + ":" + workpage);
            }

            foreach (string email in this.Email) {
                if (email.Contains("WORK")) {
                    builder.AppendLine("EMAIL;TYPE=WORK;" + VCard.UTF8Encoding + ":" + email.Replace("WORK", ""));
                }
                if (email.Contains("HOME")) {
                    builder.AppendLine("EMAIL;TYPE=HOME;" + VCard.UTF8Encoding + ":" + email.Replace("HOME", ""));
                }
                // Entries with neither marker are written unchanged with TYPE=EMAIL.
                if (!email.Contains("HOME") && !email.Contains("WORK")) {
                    builder.AppendLine("EMAIL;TYPE=EMAIL;" + VCard.UTF8Encoding + ":" + email);
                }
            }

            builder.AppendLine("BDAY:" + this.BirthDate);
            // REV is the current UTC time in round-trip format, so two calls give different text.
            builder.AppendLine("REV:" + DateTime.UtcNow.ToString("o"));

            // The photo line is written only when bytes exist; they are Base64 encoded on that
            // single line.
            if (this.Photobytes != null && this.Photobytes.Length != 0) {
                builder.AppendLine("PHOTO;ENCODING=BASE64;TYPE=JPEG:" + Convert.ToBase64String(this.Photobytes));
            }

            builder.AppendLine("END:VCARD");

            return builder.ToString();
        }

        /// <summary>
        /// Maps the version to the VERSION text; an unknown value gives an empty string.
        /// </summary>
        public static string GetVersion(VCardVersion vCardVersion) {
            switch (vCardVersion) {
                case VCardVersion.V2_1:
                    return "2.1";
                case VCardVersion.V3:
                    return "3.0";
                case VCardVersion.V4:
                    return "4.0";
                default:
                    return "";
            }
        }
    }
}
