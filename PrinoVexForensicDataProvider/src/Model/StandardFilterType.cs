/*
 * Standard filter kind, pattern (0) or media (1).
 */
namespace PrinoVex.Forensic.DataProvider.Model
{
    public enum StandardFilterType
    {
        Pattern = 0,
        Media = 1
    }
}
