/*
 * How items are named: from a property or by Bates number.
 */
namespace PrinoVex.Forensic.DataProvider.Model
{
    public enum NamingConventionType
    {
        PROPERTY_BASED = 1,
        BATESNUMBER = 2
    }
}
