/*
 * Reports folder-based permissions for a file-system workload. Initialize stores the configuration
 * and puts its folder path in the static RootPath, so it must run before FetchPermissions.
 * FetchPermissions then tests the configured folder. In read mode the folder only has to exist; in
 * any other mode the Users group needs a write grant on it. The result fills either the read flags
 * or the write flags of every workload category. Authenticate, RefreshToken and LogOFF do no work
 * and report success.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace PrinoVex.Web.FileSystem
{
    public class Authenticator : PrinoVex.Web.Common.IAuthenticator
    {
        public bool IsAuthenticated { get; private set; }
        public string UserEmailID { get; private set; }
        public PrinoVex.Web.Common.AuthenticationConfig AuthenticationConfig { get; private set; }

        public string Token { get; set; }

        public object Credential { get; private set; }

        /// <summary>
        /// Static, so the latest Initialize call on any instance sets this value for all readers.
        /// </summary>
        public static string RootPath { get; private set; }

        public PrinoVex.Web.Common.IAuthenticator Initialize(PrinoVex.Web.Common.AuthenticationConfig AuthenticationConfig)
        {
            this.UserEmailID = AuthenticationConfig.UserID;
            Authenticator.RootPath = AuthenticationConfig.FileSystem.FolderPath;
            this.AuthenticationConfig = AuthenticationConfig;
            return this;
        }
        /// <summary>
        /// No credential is checked here, so FetchPermissions always goes on to the folder test.
        /// </summary>
        public bool Authenticate()
        {
            return true;
        }
        public bool RefreshToken()
        {
            return true;
        }
        /// <summary>
        /// Every failure ends as the same AuthenticatorException with AuthenticationFailed: a
        /// missing folder, a denied write check or an exception from the ACL lookup. The catch also
        /// rewraps the exception thrown by the status check. On success perm is never null, because
        /// Authenticate returns true.
        /// </summary>
        public PrinoVex.Web.Common.WorkLoadPermissions FetchPermissions(PrinoVex.Web.Common.PermissionMode mode)
        {
            PrinoVex.Web.Common.WorkLoadPermissions perm = null;

            try
            {
                bool status = false;
                perm = Authenticate() ? ExtractPermissionsFromPath(AuthenticationConfig.FileSystem.FolderPath, mode, ref status) : null;
                if (status == false)
                {
                    throw new PrinoVex.Web.Common.AuthenticatorException("Failed to authenticate", new PrinoVex.Web.Common.Error(PrinoVex.Web.Common.ErrorCode.AuthenticationFailed));
                }
            }
            catch
            {
                throw new PrinoVex.Web.Common.AuthenticatorException("Failed to authenticate", new PrinoVex.Web.Common.Error(PrinoVex.Web.Common.ErrorCode.AuthenticationFailed));
            }

            return perm;
        }

        /// <summary>
        /// Only one half of each flag pair is filled: FileSystemRead mode sets the six Read flags
        /// and every other mode sets the six Write flags. IsValidationDone mirrors Value, so a
        /// failed check leaves the flags marked as not validated rather than validated and denied.
        /// </summary>
        private PrinoVex.Web.Common.WorkLoadPermissions ExtractPermissionsFromPath(String FolderPath, PrinoVex.Web.Common.PermissionMode mode, ref bool status)
        {
            PrinoVex.Web.Common.WorkLoadPermissions perm = new PrinoVex.Web.Common.WorkLoadPermissions();
            if (this.AuthenticationConfig.AuthenticationMode == PrinoVex.Web.Common.AuthenticationMode.FileSystemRead)
            {
                status = Directory.Exists(FolderPath);
                perm.User.Read.IsValidationDone = status;
                perm.User.Read.Value = status;
                perm.Email.Read.IsValidationDone = status;
                perm.Email.Read.Value = status;
                perm.Contact.Read.IsValidationDone = status;
                perm.Contact.Read.Value = status;
                perm.Calendar.Read.IsValidationDone = status;
                perm.Calendar.Read.Value = status;
                perm.Document.Read.IsValidationDone = status;
                perm.Document.Read.Value = status;
                perm.Directory.Read.IsValidationDone = status;
                perm.Directory.Read.Value = status;
            }
            else
            {
                status = HasFolderWritePermission(FolderPath);
                perm.User.Write.IsValidationDone = status;
                perm.User.Write.Value = status;
                perm.Email.Write.IsValidationDone = status;
                perm.Email.Write.Value = status;
                perm.Contact.Write.IsValidationDone = status;
                perm.Contact.Write.Value = status;
                perm.Calendar.Write.IsValidationDone = status;
                perm.Calendar.Write.Value = status;
                perm.Document.Write.IsValidationDone = status;
                perm.Document.Write.Value = status;
                perm.Directory.Write.IsValidationDone = status;
                perm.Directory.Write.Value = status;
            }
            return perm;
        }
        bool HasFolderWritePermission(string destDir)
        {
            // A null, empty or missing path returns false before any platform-specific check runs.
            if (string.IsNullOrEmpty(destDir) || !Directory.Exists(destDir)) return false;
            // Folders off Windows have no access control list: their owner's write bit decides.
            if (!OperatingSystem.IsWindows()) return (File.GetUnixFileMode(destDir) & UnixFileMode.UserWrite) != 0;
            var dirInfo = new DirectoryInfo(destDir);
            var dirSecurity = dirInfo.GetAccessControl();
            var users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            // Rules are compared by SID, so the group is built as a SecurityIdentifier and the
            // rules are requested in that form; the two true arguments include both explicit and
            // inherited rules.
            var rules = dirSecurity.GetAccessRules(true, true, typeof(SecurityIdentifier));
            // Only rules for the Users group are looked at; the first one carrying WriteData decides.
            foreach (System.Security.AccessControl.AuthorizationRule seg in rules)
            {
                var rule = (FileSystemAccessRule)seg;
                if (!users.Equals(rule.IdentityReference)) continue;
                // A rule without WriteData is skipped, so a later rule may still grant
                // write access.
                if (((rule.FileSystemRights & FileSystemRights.WriteData) > 0))
                {
                    if (rule.AccessControlType != AccessControlType.Deny)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            // Reached when no Users-group rule mentions WriteData; grants to other groups or to
            // the running account are not counted.
            return false;
        }

        public bool LogOFF()
        {
            return true;
        }

    }
}
