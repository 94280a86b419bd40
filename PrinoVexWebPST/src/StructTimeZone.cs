/*
 * Pairs a time zone's display name with its standard name.
 */
namespace PrinoVex.Web.PST
{
    public struct StructTimeZone
    {
        public string displayname;
        public string standardname;
    }
}
