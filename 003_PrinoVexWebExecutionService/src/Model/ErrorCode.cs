/*
 * Defines numeric error codes grouped by range: zero for success, the 1000s for platform service
 * errors, the 2000s for task engine errors and the 9000s for system errors.
 */
namespace PrinoVex.Web.ExecutionService.Model
{

    public enum ErrorCode
    {

        // Success
        None = 0,

        // Platform service errors (1000 - 1999)
        ProjectNotFound = 1000,
        NullActivationKey = 1001,
        MalformedActivationKey = 1002,
        ActivationFailed = 1003,
        AuthenticationFailed = 1004,
        ApiCallFailed = 1005,

        // Task engine errors (2000 − 2999)
        JobCreationFailed = 2000,
        JobNotFound = 2001,
        JobConflict = 2002,

        // System errors (9000 - 9999)
        Other = 9000,
        FatalException = 9001,
        MissingHttpHeader = 9002

    }
}
