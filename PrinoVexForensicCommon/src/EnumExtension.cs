/*
 * Reads display strings and scope metadata from attributes placed on enum fields, and falls back
 * to the member name. Each method finds the field by the value's ToString text through reflection
 * and then reads one attribute. AccessControlScopes uses GetScopeString and GetAlternateScopes to
 * build its table.
 */
using System;

namespace PrinoVex.Forensic.Common
{
    public sealed class EnumStringAttribute : Attribute
    {
        public readonly string Value;             
        public EnumStringAttribute(string Value)
        {
            this.Value = Value;
        }
    }

    public static class EnumExtension
    {
        public static string GetEnumString(this Enum value)
        {
            var type = value.GetType();
            var name = value.ToString();
            var fieldInfo = type.GetField(name);
            // Undefined values and combined flag values have no field with that name, so the
            // ToString text itself is returned.
            if (fieldInfo == null)
                return name;

            EnumStringAttribute attribute = Attribute.GetCustomAttribute(fieldInfo, typeof(EnumStringAttribute)) as EnumStringAttribute;
            if (attribute == null)
                return name;

            return attribute.Value;
        }

        public static string GetScopeString(this Scopes value)
        {
            var type = value.GetType();
            var name = value.ToString();
            var fieldInfo = type.GetField(name);
            if (fieldInfo == null)
                return name;

            ScopeMetaDataAttribute attribute = Attribute.GetCustomAttribute(fieldInfo, typeof(ScopeMetaDataAttribute)) as ScopeMetaDataAttribute;
            if (attribute == null)
                return name;

            return attribute.Name;
        }

        public static Scopes[] GetAlternateScopes(this Scopes value)
        {
            var type = value.GetType();
            var name = value.ToString();
            var fieldInfo = type.GetField(name);
            // Returns an empty array when the value has no field or no ScopeMetaDataAttribute;
            // otherwise it returns whatever array the attribute holds.
            if (fieldInfo == null)
                return new Scopes[0];

            ScopeMetaDataAttribute attribute = Attribute.GetCustomAttribute(fieldInfo, typeof(ScopeMetaDataAttribute)) as ScopeMetaDataAttribute;
            if (attribute == null)
                return new Scopes[0];

            return attribute.AlternateScopes;
        }
    }
}
