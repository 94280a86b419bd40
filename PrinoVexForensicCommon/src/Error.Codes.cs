/*
 * Adds a free-text ErrorDetail to the partial Error class and defines numeric error codes grouped
 * by range. 1 means success; 10001 to 10008 cover connection, credential and remote-permission
 * failures; 2xxxx covers local object, storage and file problems; 30000 is the demo limit; 4xxxx
 * covers project, case, header and privilege problems; 5xxxx covers indexing and search.
 */
namespace PrinoVex.Forensic.Common
{
    public partial class Error
    {
        public string ErrorDetail { get; set; }
    }

    public enum ErrorCode
    {
        /// <summary>
        /// None is 0 and Sucess is 1, so a default ErrorCode means None, not success.
        /// </summary>
        None,
        Sucess = 1,
        NoInternetConnection = 10001,
        InvalidCredentials = 10002,
        NoSufficientPermissionforFile = 10003,
        NotFound = 10004,
        PreconditionFailed = 10005,
        Unauthorized = 10006,
        CalendarWriteDenied = 10007,
        PermissionWriteError = 10008,
        ObjectIsNull = 20000,
        InsufficientStorage = 20001,
        DirectoryNotFound = 20002,
        PathTooLong = 20003,
        FileNotFound = 20004,
        ConversionFailed = 20005,
        AccessDenied = 20006,
        DemoLimitCross = 30000,
        ProjectNotFound = 40001,
        FatalException = 40002,
        MissingHttpHeader = 40003,
        CaseNotFound = 40004,
        InsufficientPrivilege = 40005,
        IndexCreateFailed = 50001,
        SearchFailed = 50002,
        /// <summary>
        /// Other is 50000 but is declared between 50002 and 50003, so declaration order does not
        /// match numeric order here.
        /// </summary>
        Other = 50000,
        IndexNotFound = 50003,
        IndexAlreadyDeletedError = 50004,
        FailedToDeleteByQuery = 50005,
        QueryExecutionError = 50006,
        ElasticSearch_Pipeline_Create_Failed = 50007,
        Indexer_Unable_to_Initialize = 50008,
        Indexer_Inde_Name_Not_Valid = 50009
    }
}
