using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.PST
{
	/// <summary>
	/// Authenticator for data files in a local folder: there is no remote login, so access is
	/// judged from the configured folder. Reading data files (PST mode) needs the folder to exist;
	/// writing them needs write access to it.
	/// </summary>
	public class Authenticator : IAuthenticator
	{
		public bool IsAuthenticated { get; private set; }
		public string Token { get; set; }
		public string UserEmailID { get; private set; }
		public object Credential { get; private set; }
		public AuthenticationConfig AuthenticationConfig { get; private set; }

		public IAuthenticator Initialize(AuthenticationConfig AuthenticationConfig)
		{
			this.AuthenticationConfig = AuthenticationConfig;
			UserEmailID = AuthenticationConfig.UserID;
			return this;
		}

		public bool Authenticate()
		{
			return IsAuthenticated = true;
		}

		/// <summary>
		/// Sets the Read flags (PST mode) or the Write flags (any other mode) of every workload,
		/// or throws AuthenticatorException when the folder fails the check.
		/// </summary>
		public WorkLoadPermissions FetchPermissions(PermissionMode mode)
		{
			bool IsRead = AuthenticationConfig.AuthenticationMode == AuthenticationMode.PST;
			string FolderPath = AuthenticationConfig.FileSystem?.FolderPath;
			bool Status = IsRead ? Directory.Exists(FolderPath) : HasFolderWritePermission(FolderPath);
			if (!Status)
				throw new AuthenticatorException("Failed to authenticate", new Error(ErrorCode.NO_READ_WRITE_PERMISSION));

			WorkLoadPermissions Permissions = new WorkLoadPermissions();
			foreach (Workload Workload in new[] { Permissions.User, Permissions.Email, Permissions.Contact, Permissions.Calendar, Permissions.Document, Permissions.Directory })
			{
				ApiPermission Permission = IsRead ? Workload.Read : Workload.Write;
				Permission.IsValidationDone = Permission.Value = true;
			}
			return Permissions;
		}

		/// <summary>
		/// The folder's first WriteData rule for the current account or its groups must allow it;
		/// off Windows, where folders have no access control list, its owner's write bit decides.
		/// </summary>
		private static bool HasFolderWritePermission(string FolderPath)
		{
			if (string.IsNullOrEmpty(FolderPath) || !Directory.Exists(FolderPath))
				return false;
			if (!OperatingSystem.IsWindows())
				return (File.GetUnixFileMode(FolderPath) & UnixFileMode.UserWrite) != 0;
			WindowsIdentity CurrentUser = WindowsIdentity.GetCurrent();
			foreach (FileSystemAccessRule Rule in new DirectoryInfo(FolderPath).GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier)))
				if ((Rule.FileSystemRights & FileSystemRights.WriteData) != 0 && (Rule.IdentityReference.Equals(CurrentUser.User) || (CurrentUser.Groups != null && CurrentUser.Groups.Contains(Rule.IdentityReference))))
					return Rule.AccessControlType != AccessControlType.Deny;
			return false;
		}

		public bool RefreshToken()
		{
			return true;
		}

		public bool LogOFF()
		{
			return true;
		}
	}
}
