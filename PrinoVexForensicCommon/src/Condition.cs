/*
 * Logical conditions tagged with operator text; Not is set to 3, so no member has the value 2.
 */
namespace PrinoVex.Forensic.Common
{
    public enum Condition
    {
        [EnumString("&&")]
        And,

        [EnumString("||")]
        Or,

        [EnumString("!")]
        Not = 3
    }
}
