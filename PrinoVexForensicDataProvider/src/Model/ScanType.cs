/*
 * Scan depth, either quick or advanced; Quick is zero, the default.
 */
namespace PrinoVex.Forensic.DataProvider.Model
{
    public enum ScanType
    {
        Quick,
        Advance
    }
}
