/*
 * Search modes chosen per SearchFilter; Fuzzy has the value 0, so an unset searchType reads as
 * Fuzzy.
 */
namespace PrinoVex.Forensic.Common
{
    public enum SearchType
    {
        Fuzzy,
        Proximity,
        General,
        Regx,
        Wildcard,
        Stem,
        Terms,
        Partial,
        StartsWith,
        ANY_TERM,
        PROPERTY_TYPE,
        ExtractedText
    }
}
