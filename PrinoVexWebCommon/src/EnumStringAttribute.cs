using System;

namespace PrinoVex.Web.Common
{
    /// <summary>
    /// Display text of an enum member, read back by Extensions.GetEnumString().
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EnumStringAttribute : Attribute
    {
        public readonly string Value;
        public EnumStringAttribute(string Value)
        {
            this.Value = Value;
        }
    }
}
