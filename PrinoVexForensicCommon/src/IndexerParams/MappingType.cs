/*
 * Two field mapping kinds: Text, which is 0 and the default, and Keyword.
 */
namespace PrinoVex.Forensic.Common.IndexerParams
{
    public enum MappingType
    {
        Text,
        Keyword
    }
}
