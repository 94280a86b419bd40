/*
 * Gives Windows job-object information classes explicit numbers; declaration order differs from
 * numeric order, so only the values matter.
 */
namespace PrinoVex.Web.ExecutionService {
    public enum JOBOBJECTINFOCLASS {
        JobObjectAssociateCompletionPortInformation = 7,
        JobObjectBasicLimitInformation = 2,
        JobObjectBasicUIRestrictions = 4,
        JobObjectEndOfJobTimeInformation = 6,
        JobObjectExtendedLimitInformation = 9,
        JobObjectSecurityLimitInformation = 5,
        JobObjectCpuRateControlInformation = 15
    }
}
