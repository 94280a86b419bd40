/*
 * Works out which operations the current user may perform on a configured file-system folder and
 * reports them as workload permissions. Initialize must run first, because it stores the
 * configuration that every other member reads. Authenticate marks the instance authenticated for
 * the Modern and Basic modes without checking any credential. FetchPermissions authenticates on
 * demand, then probes the folder. In Modern mode it checks only that the folder exists and fills
 * the read flags; in any other mode it checks write access and fills the write flags. A failed
 * probe surfaces as an AuthenticatorException carrying NO_READ_WRITE_PERMISSION.
 */
using System;
using System.IO;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.MBOX
{
	public class Authenticator : IAuthenticator
	{
		public bool IsAuthenticated { get; private set; }
		public string Token { get; set; }
		public string UserEmailID { get; private set; }
		public object Credential { get; private set; }
		public AuthenticationConfig AuthenticationConfig { get; private set; }

		/// <summary>
		/// Returns true for Modern or Basic mode. For any other mode it returns IsAuthenticated
		/// unchanged, which is false on a fresh instance.
		/// </summary>
		public bool Authenticate()
		{
			if (AuthenticationConfig.AuthenticationMode.Equals(AuthenticationMode.Modern))
			{
				return IsAuthenticated = true;
			}
			if (AuthenticationConfig.AuthenticationMode.Equals(AuthenticationMode.Basic))
			{
				return IsAuthenticated = true;
			}
			return IsAuthenticated;
		}

		/// <summary>
		/// Example: in Basic mode with a writable folder, status is true, so all six workloads get
		/// Write.Value and Write.IsValidationDone set to true, and the read flags keep their
		/// starting values. A false status throws, and the catch turns that or any other exception
		/// into the same AuthenticatorException.
		/// </summary>
		public WorkLoadPermissions FetchPermissions(PermissionMode mode)
		{
			WorkLoadPermissions ListofAllowedOperations = null;
			try
			{
				if (!IsAuthenticated)
				{
					Authenticate();
				}

				ListofAllowedOperations = ExtractPermissionsFromPath(AuthenticationConfig.FileSystem.FolderPath, mode, out bool Status);
				if (!Status)
				{
					throw new AuthenticatorException("Failed to authenticate", new Error(ErrorCode.NO_READ_WRITE_PERMISSION));
				}
			}
			catch (Exception ex)
			{
				throw new AuthenticatorException("Failed to authenticate", new Error(ErrorCode.NO_READ_WRITE_PERMISSION));
			}

			return ListofAllowedOperations;
		}

		/// <summary>
		/// Returns the same instance so calls can be chained. Call this before Authenticate or
		/// FetchPermissions, since both dereference AuthenticationConfig.
		/// </summary>
		public IAuthenticator Initialize(AuthenticationConfig AuthenticationConfigObj)
		{
			this.AuthenticationConfig = AuthenticationConfigObj;
			UserEmailID = AuthenticationConfig.UserID;
			return this;
		}

		/// <summary>
		/// Fills only one half of the permissions per call: Modern sets the read flags from whether
		/// the folder exists, and other modes set the write flags from validatePath. Status passes
		/// the probe's outcome back so the caller can reject it.
		/// </summary>
		private WorkLoadPermissions ExtractPermissionsFromPath(string FolderPath, PermissionMode mode, out bool status)
		{
			WorkLoadPermissions ListofAllowedOperations = new WorkLoadPermissions();
			if (AuthenticationConfig.AuthenticationMode == AuthenticationMode.Modern)
			{
				status = System.IO.Directory.Exists(FolderPath);
				this.UpdateReadWrites(ListofAllowedOperations, status);
			}
			else
			{
				status = this.validatePath(AuthenticationConfig.FileSystem.FolderPath);
				this.UpdateReadWrites(ListofAllowedOperations, status, true);
			}

			return ListofAllowedOperations;
		}

		/// <summary>
		/// Any exception from DriveInfo or from the permission check is swallowed and leaves the
		/// result false.
		/// </summary>
		private bool validatePath(string folderPath)
		{
			bool hasAccessNow = false;
			try
			{
				var drive = new System.IO.DriveInfo(System.IO.Path.GetPathRoot(folderPath));

				if (drive.DriveType != System.IO.DriveType.Network && drive.AvailableFreeSpace < 10000000000)
				{
					hasAccessNow = false;
				}

				hasAccessNow = HasFolderWritePermission(folderPath);
			}
			catch (Exception ex)
			{
			}
			return hasAccessNow;
		}

		private bool HasFolderWritePermission(string destDir)
		{
			if (string.IsNullOrEmpty(destDir) || !System.IO.Directory.Exists(destDir))
			{
				return false;
			}

			// Folders off Windows have no access control list: their owner's write bit decides.
			if (!OperatingSystem.IsWindows())
			{
				return (File.GetUnixFileMode(destDir) & UnixFileMode.UserWrite) != 0;
			}

			try
			{
				var directoryInfo = new System.IO.DirectoryInfo(destDir);
				var directorySecurity = directoryInfo.GetAccessControl();
				// The current Windows account; rules for other identities are skipped.
				var currentUser = System.Security.Principal.WindowsIdentity.GetCurrent();

				// Explicit and inherited rules are both returned, and identities come back as
				// security identifiers so they can be compared against the user's and group SIDs.
				var accessRules = directorySecurity.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier));
				foreach (System.Security.AccessControl.FileSystemAccessRule rule in accessRules)
				{
					// The first write rule for the current account or its groups decides; with
					// none, the folder counts as not writable.
					if (!rule.IdentityReference.Equals(currentUser.User) && (currentUser.Groups == null || !currentUser.Groups.Contains(rule.IdentityReference)))
					{
						continue;
					}
					if ((rule.FileSystemRights & System.Security.AccessControl.FileSystemRights.WriteData) > 0 && rule.AccessControlType != System.Security.AccessControl.AccessControlType.Deny)
					{
						return true;
					}
					else if ((rule.FileSystemRights & System.Security.AccessControl.FileSystemRights.WriteData) > 0)
					{
						return false;
					}
				}
				return false;
			}
			catch
			{
				// A failure while reading the ACL or the current identity counts as not writable.
				return false;
			}
		}

		/// <summary>
		/// Returns true and changes no state; LogOFF below behaves the same way.
		/// </summary>
		public bool RefreshToken()
		{
			return true;
		}

		public bool LogOFF()
		{
			return true;
		}

		/// <summary>
		/// Sets IsValidationDone and Value to the same status for all six workloads, touching only
		/// the Read side or only the Write side as isWrite selects.
		/// </summary>
		void UpdateReadWrites(WorkLoadPermissions ListofAllowedOperations, bool status, bool isWrite = false)
		{
			if (!isWrite)
			{
				ListofAllowedOperations.User.Read.IsValidationDone = status;
				ListofAllowedOperations.User.Read.Value = status;
				ListofAllowedOperations.Email.Read.IsValidationDone = status;
				ListofAllowedOperations.Email.Read.Value = status;
				ListofAllowedOperations.Contact.Read.IsValidationDone = status;
				ListofAllowedOperations.Contact.Read.Value = status;
				ListofAllowedOperations.Calendar.Read.IsValidationDone = status;
				ListofAllowedOperations.Calendar.Read.Value = status;
				ListofAllowedOperations.Document.Read.IsValidationDone = status;
				ListofAllowedOperations.Document.Read.Value = status;
				ListofAllowedOperations.Directory.Read.IsValidationDone = status;
				ListofAllowedOperations.Directory.Read.Value = status;
			}
			else
			{
				ListofAllowedOperations.User.Write.IsValidationDone = status;
				ListofAllowedOperations.User.Write.Value = status;
				ListofAllowedOperations.Email.Write.IsValidationDone = status;
				ListofAllowedOperations.Email.Write.Value = status;
				ListofAllowedOperations.Contact.Write.IsValidationDone = status;
				ListofAllowedOperations.Contact.Write.Value = status;
				ListofAllowedOperations.Calendar.Write.IsValidationDone = status;
				ListofAllowedOperations.Calendar.Write.Value = status;
				ListofAllowedOperations.Document.Write.IsValidationDone = status;
				ListofAllowedOperations.Document.Write.Value = status;
				ListofAllowedOperations.Directory.Write.IsValidationDone = status;
				ListofAllowedOperations.Directory.Write.Value = status;
			}
		}
	}
}
