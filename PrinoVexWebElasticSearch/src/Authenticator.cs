/*
 * Authenticates against the MailXaminer server through the static MailXaminerProxy and ends an
 * ingestion session there. Initialize must run first, because it stores the configuration whose
 * server URL and case ID the later calls read, and it returns the same instance. Authenticate logs
 * in only when the proxy holds no token. FetchPermissions grants a fixed set of flags for the
 * chosen mode, and LogOFF closes out the user's data load job.
 */
using System;
using PrinoVex.Forensic.MailXaminerServerProxy;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.ElasticSearch
{
    public class Authenticator : IAuthenticator
    {
        public bool IsAuthenticated { get; private set; }
        public string Token { get; set; }
        public string UserEmailID { get; private set; }
        public object Credential { get; private set; }
        public AuthenticationConfig AuthenticationConfig { get; private set; }

        public bool Authenticate()
        {
            // A login happens only when the proxy's shared AuthToken is empty, so later calls
            // reuse the token that is already there.
            if (string.IsNullOrEmpty(MailXaminerProxy.AuthToken))
            {
                var AuthenticatedUserName = "MigratorApi";
                var AuthenticatedPassCode = "<API_PASSCODE>";
                Token = MailXaminerProxy.GetAuthenticationToken(AuthenticationConfig.MailXaminer.MailXaminerServerUrl, AuthenticatedUserName, AuthenticatedPassCode);
            }
            // Token always ends up as the proxy's AuthToken, and the method reports success only
            // when that value is non-empty.
            Token = MailXaminerProxy.AuthToken;
            return !string.IsNullOrEmpty(Token);
        }

        public WorkLoadPermissions FetchPermissions(PermissionMode mode)
        {
            WorkLoadPermissions Permissions = new WorkLoadPermissions();
            // Authenticate is called here only to get a token, and its result does not change the
            // flags granted.
            Authenticate();

            // Each mode sets only its own Read or Write flags on user, email and calendar, and any
            // other mode returns the permissions object as it was constructed.
            if (mode == PermissionMode.READ)
            {
                Permissions.User.Read = new ApiPermission { Value = true, IsValidationDone = true };
                Permissions.Email.Read = new ApiPermission { Value = true, IsValidationDone = true };
                Permissions.Calendar.Read = new ApiPermission { Value = true, IsValidationDone = true };
            }
            if (mode == PermissionMode.WRITE)
            {
                Permissions.User.Write = new ApiPermission { Value = true, IsValidationDone = true };
                Permissions.Email.Write = new ApiPermission { Value = true, IsValidationDone = true };
                Permissions.Calendar.Write = new ApiPermission { Value = true, IsValidationDone = true };
            }

            return Permissions;
        }

        public IAuthenticator Initialize(AuthenticationConfig AuthenticationConfig)
        {
            this.UserEmailID = AuthenticationConfig.UserID;
            this.AuthenticationConfig = AuthenticationConfig;
            IsAuthenticated = false;
            return this;
        }

        public bool LogOFF()
        {
            // The job is looked up by the case ID and the user ID stored in Initialize. Its ingest
            // task is marked complete before the data load plugin runs on it, and the method
            // returns true unless one of these calls throws.
            Forensic.DataProvider.Model.Case.DataLoadJob objDataLoadJob = MailXaminerProxy.GetDataLoadJobByEvidence(AuthenticationConfig.MailXaminer.CaseID, UserEmailID);
            MailXaminerProxy.MarkIngestTaskAsComplete(AuthenticationConfig.MailXaminer.CaseID, objDataLoadJob);
            MailXaminerProxy.InvokeDataloadPlugin(AuthenticationConfig.MailXaminer.CaseID, objDataLoadJob);
            return true;
        }

        public bool RefreshToken()
        {
            throw new NotImplementedException();
       }
    }
}
