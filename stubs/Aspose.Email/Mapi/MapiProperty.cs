// Stand-in: written from the calls this project makes, not the library's code.
// A MAPI property is a tag (id in the high 16 bits, type in the low 16 bits, as in the MS-OXCDATA
// specification) and its raw bytes; the getters read the bytes by the tag's type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Aspose.Email.Mapi
{
    /// <summary>Tags of the MAPI properties the code reads or writes (values from MS-OXPROPS).</summary>
    public static class MapiPropertyTag
    {
        public const long PR_IMPORTANCE = 0x00170003;
        public const long PR_SENT_REPRESENTING_NAME_W = 0x0042001F;
        public const long PR_SENT_REPRESENTING_EMAIL_ADDRESS_W = 0x0065001F;
        public const long PR_MESSAGE_SIZE = 0x0E080003;
        public const long PR_RECORD_KEY = 0x0FF90102;
        public const long PR_FLAG_STATUS = 0x10900003;
        public const long PR_FLAG_COMPLETE_TIME = 0x10910040;
        public const long PR_CREATION_TIME = 0x30070040;
        public const long PR_LAST_MODIFICATION_TIME = 0x30080040;
        public const long PR_WEDDING_ANNIVERSARY = 0x3A410040;
        public const long PR_BIRTHDAY = 0x3A420040;
    }

    public class MapiProperty
    {
        internal const int PT_LONG = 0x0003;
        internal const int PT_BOOLEAN = 0x000B;
        internal const int PT_I8 = 0x0014;
        internal const int PT_STRING8 = 0x001E;
        internal const int PT_UNICODE = 0x001F;
        internal const int PT_SYSTIME = 0x0040;
        internal const int PT_BINARY = 0x0102;

        [JsonConstructor]
        public MapiProperty(long tag, byte[] data)
        {
            Tag = tag;
            Data = data ?? new byte[0];
        }

        public long Tag { get; }

        public byte[] Data { get; }

        internal int PropertyType => (int)(Tag & 0xFFFF);

        internal static MapiProperty FromString(long tag, string value)
        {
            return new MapiProperty(tag, Encoding.Unicode.GetBytes(value ?? ""));
        }

        internal static MapiProperty FromInt(long tag, int value)
        {
            return new MapiProperty(tag, BitConverter.GetBytes(value));
        }

        internal static MapiProperty FromDateTime(long tag, DateTime value)
        {
            long fileTime = value == DateTime.MinValue ? 0 : value.ToFileTimeUtc();
            return new MapiProperty(tag, BitConverter.GetBytes(fileTime));
        }

        public string GetString()
        {
            switch (PropertyType)
            {
                case PT_UNICODE:
                    return Encoding.Unicode.GetString(Data).TrimEnd('\0');
                case PT_STRING8:
                    return Encoding.UTF8.GetString(Data).TrimEnd('\0');
                default:
                    return GetValue()?.ToString();
            }
        }

        public long GetLong()
        {
            if (Data.Length >= 8)
                return BitConverter.ToInt64(Data, 0);
            if (Data.Length >= 4)
                return BitConverter.ToInt32(Data, 0);
            if (Data.Length >= 2)
                return BitConverter.ToInt16(Data, 0);
            return Data.Length == 1 ? Data[0] : 0;
        }

        public DateTime GetDateTime()
        {
            long fileTime = Data.Length >= 8 ? BitConverter.ToInt64(Data, 0) : 0;
            return fileTime <= 0 ? DateTime.MinValue : DateTime.FromFileTimeUtc(fileTime);
        }

        /// <summary>The value as the type of the tag says: int, long, bool, string, DateTime or byte[].</summary>
        public object GetValue()
        {
            switch (PropertyType)
            {
                case PT_LONG:
                    return Data.Length >= 4 ? BitConverter.ToInt32(Data, 0) : 0;
                case PT_I8:
                    return GetLong();
                case PT_BOOLEAN:
                    return Data.Length > 0 && Data[0] != 0;
                case PT_UNICODE:
                case PT_STRING8:
                    return GetString();
                case PT_SYSTIME:
                    return GetDateTime();
                default:
                    return Data;
            }
        }

        public override string ToString()
        {
            object value = GetValue();
            if (value is byte[] bytes)
                return string.Concat(bytes.Select(b => b.ToString("X2")));
            return value?.ToString() ?? "";
        }
    }

    /// <summary>The properties of one item, keyed by tag; a missing tag reads as null.</summary>
    public class MapiPropertyCollection
    {
        [JsonProperty]
        private readonly Dictionary<long, MapiProperty> items = new Dictionary<long, MapiProperty>();

        public MapiProperty this[long tag] => items.TryGetValue(tag, out var p) ? p : null;

        internal void Set(MapiProperty property) => items[property.Tag] = property;

        internal void SetIfMissing(MapiProperty property)
        {
            if (!items.ContainsKey(property.Tag))
                items[property.Tag] = property;
        }
    }
}
