/*
 * Audit log categories; NoLog comes first, so it is zero and the default value.
 */
namespace PrinoVex.Forensic.DataProvider.Model
{
    //Enum for Log Categories
    public enum AuditLogCategory
    {
        NoLog,
        Scan,
        BookMark,
        Privilege,
        Export,
        Search,
        Tag,
        General,
        Report
    }
}
