/*
 * Comparison and matching operators, each tagged with EnumString display text. Most of these texts
 * are spaced words such as "Does not contain", while Equal and NotEqual use symbols. And, Or and
 * None share this enum with the comparisons. No member sets an explicit value, so Equal is 0 and
 * inserting a member shifts every later value.
 */
namespace PrinoVex.Forensic.Common
{
    public enum Operator
    {
        [EnumString("=")]
        Equal,

        [EnumString("!=")]
        NotEqual,

        [EnumString("Contains")]
        Contains,

        [EnumString("Does not contain")]
        NotContains,

        [EnumString("Starts with")]
        StartsWith,

        [EnumString("Ends With")]
        EndsWith,

        [EnumString("Is Empty")]
        IsEmpty,

        [EnumString("Is Not Empty")]
        IsNotEmpty,

        [EnumString("Greater Than")]
        GreaterThan,

        [EnumString("Greater Than Equal")]
        GreaterThanEqual,

        [EnumString("Less Than")]
        LessThan,

        [EnumString("Less Than Equal")]
        LessThanEqual,

        [EnumString("Between")]
        Between,

        [EnumString("Not Between")]
        NotBetween,

        [EnumString("Like")]
        Like,

        [EnumString("Wildcard")]
        WildCard,

        [EnumString("Fuzzy")]
        Fuzzy,

        [EnumString("Is Not Null")]
        IsNotNull,

        /// <summary>
        /// The member name is all caps, but its EnumString text is "Matches".
        /// </summary>
        [EnumString("Matches")]
        MATCHES,

        [EnumString("And")]
        And,

        [EnumString("Or")]
        Or,

        [EnumString("None")]
        None,
    }
}
