using System;

namespace PrinoVex.Web.Common
{
    public static class Extensions
    {
        /// <summary>
        /// The EnumString text of the value; the member name when the value has no named field or
        /// no EnumStringAttribute.
        /// </summary>
        public static string GetEnumString(this Enum value)
        {
            var type = value.GetType();
            var name = value.ToString();
            var fieldInfo = type.GetField(name);
            if (fieldInfo == null)
                return name;

            EnumStringAttribute attribute = Attribute.GetCustomAttribute(fieldInfo, typeof(EnumStringAttribute)) as EnumStringAttribute;
            if (attribute == null)
                return name;

            return attribute.Value;
        }
    }
}
