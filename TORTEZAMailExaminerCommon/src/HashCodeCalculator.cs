using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using TORTEZA.MailConstants;
using TORTEZA.SysMessagingItems;

namespace TORTEZA.MailExaminerCommon
{
    /// <summary>
    /// Hash algorithms. SHA256 is the same value as enum_sha256.
    /// </summary>
    public enum enum_hash
    {
        enum_md5 = 0,
        enum_sha1 = 1,
        enum_sha256 = 2,
        SHA256 = enum_sha256
    }

    /// <summary>
    /// Hashes an item over the values of the properties named. Each named property (or field) is
    /// read by reflection, its value written as invariant text, and the values joined with the
    /// unit separator (U+001F), so "ab","c" and "a","bc" hash apart; a name the item lacks adds an
    /// empty value. With no names, the default list of the item's kind in DefaultHashProperties
    /// is used. The hash of the UTF-8 bytes is returned as lower-case hex.
    /// </summary>
    public class HashCodeCalculator
    {
        private const char VALUE_SEPARATOR = '\u001F';

        public string getHash(object p_objItem, List<string> p_lstProperties, enum_hash p_eHash)
        {
            if (p_objItem == null)
                throw new ArgumentNullException(nameof(p_objItem));

            IList<string> lstProperties = p_lstProperties;
            if (lstProperties == null || lstProperties.Count == 0)
                lstProperties = DefaultHashProperties.For(p_objItem);

            StringBuilder sbValues = new StringBuilder();
            for (int i = 0; i < lstProperties.Count; i++)
            {
                if (i > 0)
                    sbValues.Append(VALUE_SEPARATOR);
                sbValues.Append(ValueAsText(ReadMember(p_objItem, lstProperties[i])));
            }
            return ComputeHash(Encoding.UTF8.GetBytes(sbValues.ToString()), p_eHash);
        }

        public string getMailSHA1HashCode(Mail p_objMail)
        {
            return getHash(p_objMail, null, enum_hash.enum_sha1);
        }

        public string getMailSHA1HashCode(Mail p_objMail, List<string> p_lstProperties)
        {
            return getHash(p_objMail, p_lstProperties, enum_hash.enum_sha1);
        }

        public string getMailSHA256HashCode(Mail p_objMail)
        {
            return getHash(p_objMail, null, enum_hash.enum_sha256);
        }

        public string getMailSHA256HashCode(Mail p_objMail, List<string> p_lstProperties)
        {
            return getHash(p_objMail, p_lstProperties, enum_hash.enum_sha256);
        }

        public string GetAppointmentSHA1HashCode(AppointmentItem p_objAppointment)
        {
            return getHash(p_objAppointment, null, enum_hash.enum_sha1);
        }

        public string GetAppointmentSHA256HashCode(AppointmentItem p_objAppointment)
        {
            return getHash(p_objAppointment, null, enum_hash.enum_sha256);
        }

        public string GetCalendarSHA1HashCode(AppointmentItem p_objAppointment, List<string> p_lstProperties)
        {
            return getHash(p_objAppointment, p_lstProperties, enum_hash.enum_sha1);
        }

        public string GetCalendarSHA256HashCode(AppointmentItem p_objAppointment, List<string> p_lstProperties)
        {
            return getHash(p_objAppointment, p_lstProperties, enum_hash.enum_sha256);
        }

        public string GetDocumentSHA1HashCode(MetaDataProperties p_objDocument)
        {
            return getHash(p_objDocument, null, enum_hash.enum_sha1);
        }

        public string GetDocumentSHA1HashCode(MetaDataProperties p_objDocument, List<string> p_lstProperties)
        {
            return getHash(p_objDocument, p_lstProperties, enum_hash.enum_sha1);
        }

        public string GetDocumentSHA256HashCode(MetaDataProperties p_objDocument)
        {
            return getHash(p_objDocument, null, enum_hash.enum_sha256);
        }

        public string GetDocumentSHA256HashCode(MetaDataProperties p_objDocument, List<string> p_lstProperties)
        {
            return getHash(p_objDocument, p_lstProperties, enum_hash.enum_sha256);
        }

        /// <summary>
        /// Lower-case hex of the hash of the bytes.
        /// </summary>
        public static string ComputeHash(byte[] p_arrData, enum_hash p_eHash)
        {
            byte[] arrHash;
            switch (p_eHash)
            {
                case enum_hash.enum_md5:
                    arrHash = MD5.HashData(p_arrData);
                    break;
                case enum_hash.enum_sha1:
                    arrHash = SHA1.HashData(p_arrData);
                    break;
                default:
                    arrHash = System.Security.Cryptography.SHA256.HashData(p_arrData);
                    break;
            }
            return Convert.ToHexString(arrHash).ToLowerInvariant();
        }

        /// <summary>
        /// The public property or field of that name; the exact name first, then ignoring case.
        /// </summary>
        private static object ReadMember(object p_objItem, string p_strName)
        {
            if (string.IsNullOrEmpty(p_strName))
                return null;
            Type type = p_objItem.GetType();
            foreach (BindingFlags flags in new[] { BindingFlags.Public | BindingFlags.Instance, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase })
            {
                PropertyInfo property = type.GetProperty(p_strName, flags);
                if (property != null && property.CanRead && property.GetIndexParameters().Length == 0)
                    return property.GetValue(p_objItem);
                FieldInfo field = type.GetField(p_strName, flags);
                if (field != null)
                    return field.GetValue(p_objItem);
            }
            return null;
        }

        private static string ValueAsText(object p_objValue)
        {
            switch (p_objValue)
            {
                case null:
                    return string.Empty;
                case string strValue:
                    return strValue;
                case DateTime dtValue:
                    return dtValue.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
                case byte[] arrValue:
                    return Convert.ToBase64String(arrValue);
                case IDictionary dictValue:
                    List<string> lstEntries = new List<string>();
                    foreach (DictionaryEntry entry in dictValue)
                        lstEntries.Add(ValueAsText(entry.Key) + "=" + ValueAsText(entry.Value));
                    lstEntries.Sort(StringComparer.Ordinal);
                    return string.Join(";", lstEntries);
                case IEnumerable enumValue:
                    List<string> lstItems = new List<string>();
                    foreach (object objItem in enumValue)
                        lstItems.Add(ValueAsText(objItem));
                    return string.Join(";", lstItems);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return p_objValue.ToString();
            }
        }
    }
}
