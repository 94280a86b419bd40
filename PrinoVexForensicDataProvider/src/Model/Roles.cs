/*
 * Role names that can be given to users; each member's EnumString text spells its name with
 * spaces, so AuditLogExaminer carries "Audit Log Examiner".
 */
using PrinoVex.Forensic.Common;

namespace PrinoVex.Forensic.DataProvider.Model
{
    public enum Roles
    {
        [EnumString("Administrator")]
        Administrator,

        [EnumString("Investigator")]
        Investigator,

        [EnumString("Reviewer")]
        Reviewer,

        [EnumString("Audit Log Examiner")]
        AuditLogExaminer,

        [EnumString("User Management Administrator")]
        UserManagementAdministrator,

        [EnumString("Device Management Administrator")]
        DeviceManagementAdministrator
    }
}
