/*
 * Prepares every source and destination authentication config of a project before execution by
 * rebuilding each one through a single per-config routine. The project overload walks both lists
 * and writes each rebuilt config back into its entry, passing whether the entry is a source so the
 * right authentication mode is chosen. The per-config routine fills in a default service-account
 * config when none exists, syncs it, clears the login authority and server URL, applies
 * provider-specific settings, trims whitespace and returns the result of Build. The project is
 * changed in place and also returned.
 */
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using System;

namespace PrinoVex.Web.ExecutionService.Utility
{
	public static class AuthConfigUtil
	{

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static PrinoVex.Web.DataProvider.Model.Master.Project BuildAuthenticationConfig(PrinoVex.Web.DataProvider.Model.Master.Project project)
		{
			// A null list is skipped, so a project with neither list comes back unchanged.
			if (project.SourceAuthConfigs != null)
			{
				foreach (var sourceAuthConfig in project.SourceAuthConfigs)
				{
					// Sources use the project's SourceType and the source flag true; destinations
					// below use DestinationType and false.
					sourceAuthConfig.AuthConfig = BuildAuthenticationConfig(project, sourceAuthConfig.AuthConfig, project.SourceType, true);
				}
			}
			if (project.DestinationAuthConfigs != null)
			{
				foreach (var destinationAuthConfig in project.DestinationAuthConfigs)
				{
					destinationAuthConfig.AuthConfig = BuildAuthenticationConfig(project, destinationAuthConfig.AuthConfig, project.DestinationType, false);
				}
			}
			return project;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static AuthenticationConfig BuildAuthenticationConfig(PrinoVex.Web.DataProvider.Model.Master.Project project,
			AuthenticationConfig authConfig, ProviderType providerType, bool IsSourceAuthConfigs)
		{
			// A default is created only for the four provider types handled below.
			if (authConfig == null)
			{
				ServiceAccount sa = null;
				switch (providerType)
				{
					case ProviderType.Google_GSuite:
					case ProviderType.Microsoft_Office365:
						// Google and Office 365 get an empty certificate file carrying a fixed
						// password; PublicFolder and LotusNotesShell get the same without a
						// password.
						sa = new ServiceAccount()
						{
							CertificateFile = new CertificateFile()
							{
								Content = string.Empty,
								Name = string.Empty,
								Password = "notasecret"
							}
						};
						authConfig = new AuthenticationConfig(AuthenticationType.ServiceAccount);
						authConfig.SetServiceAccount(sa);
						break;
					case ProviderType.PublicFolder:
					case ProviderType.LotusNotesShell:
						sa = new ServiceAccount()
						{
							CertificateFile = new CertificateFile()
							{
								Content = string.Empty,
								Name = string.Empty
							}
						};
						authConfig = new AuthenticationConfig(AuthenticationType.ServiceAccount);
						authConfig.SetServiceAccount(sa);
						break;
				}
			}

			authConfig.Sync();
			//Reset
			authConfig.SetLoginAuthority(string.Empty);
			// The server URL is kept before clearing so that only Box gets its original value
			// back; every other provider ends with an empty URL unless a case below sets one.
			var temp_ServerUrl = authConfig.ServerUrl;
			authConfig.SetServerUrl(string.Empty);
			//External IDP Client To Recognize that this is an internal user mapping and not an external IDP Client
			switch (providerType)
			{
				//LN mysteriously requires PublicFolder Login Authority
				case ProviderType.PublicFolder:
				case ProviderType.LotusNotesShell:
					// These fixed values replace the just-cleared login authority and server URL.
					authConfig.SetLoginAuthority("DirectMailBoxMapping");
					authConfig.SetServerUrl("InternalIDPClient");
					authConfig.SetIsAdminUser(true);
					break;
				case ProviderType.Microsoft_Exchange:
					if (!string.IsNullOrEmpty(authConfig.AdminEmailID))
					{
						// The user ID is replaced only when an admin email is present; otherwise
						// it keeps its synced value.
						authConfig.SetUserID(authConfig.AdminEmailID);
					}
					break;
				case ProviderType.Google_GSuite:
				case ProviderType.Microsoft_Office365:
					if (IsSourceAuthConfigs)
					{
						authConfig.SetAuthenticationMode(AuthenticationMode.SourceAuth);
					}
					else
					{
						authConfig.SetAuthenticationMode(AuthenticationMode.DestinationAuth);
					}
					authConfig.SetIsAdminUser(true);
					// Each workload has a fixed slot and unmarked slots stay null, so if only
					// Email is marked the array is null, null, null, Email.
					string[] ar = new string[4];
					if (project.WorkLoadOptions.Calendar.MarkedForExecution)
					{
						ar[0] = "Calendar";
					}
					if (project.WorkLoadOptions.Contact.MarkedForExecution)
					{
						ar[1] = "Contact";
					}
					if (project.WorkLoadOptions.Document.MarkedForExecution)
					{
						ar[2] = "Document";
					}
					if (project.WorkLoadOptions.Email.MarkedForExecution)
					{
						ar[3] = "Email";
					}
					authConfig.SetSelectedWorkloads(ar);
					break;

				case ProviderType.FileSystem:
				case ProviderType.Monitored:
				case ProviderType.AmazonS3:
				case ProviderType.OpenText:
				case ProviderType.OneDirve_GCCH:
				case ProviderType.Dropbox:
				case ProviderType.GenericS3:
					// Same mode choice as the Google and Office 365 case, but without marking the
					// user as admin.
					if (IsSourceAuthConfigs)
					{
						authConfig.SetAuthenticationMode(AuthenticationMode.SourceAuth);
					}
					else
					{
						authConfig.SetAuthenticationMode(AuthenticationMode.DestinationAuth);
					}

					authConfig.FileSystem.FolderPath = authConfig.FileSystem.FolderPath;
					string[] ar1 = new string[4];
					if (project.WorkLoadOptions.Calendar.MarkedForExecution)
					{
						ar1[0] = "Calendar";
					}
					if (project.WorkLoadOptions.Contact.MarkedForExecution)
					{
						ar1[1] = "Contact";
					}
					if (project.WorkLoadOptions.Document.MarkedForExecution)
					{
						ar1[2] = "Document";
					}
					if (project.WorkLoadOptions.Email.MarkedForExecution)
					{
						ar1[3] = "Email";
					}
					authConfig.SetSelectedWorkloads(ar1);
					break;
				case ProviderType.Box:
					authConfig.SetServerUrl(temp_ServerUrl);
					break;
				default:
					break;
			}
			// Trimming runs after every provider case, so values set above are trimmed as well.
			TrimValues(authConfig);
			return authConfig.Build();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static void TrimValues(AuthenticationConfig c)
		{
			// A null config is left alone.
			if (c == null)
			{
				return;
			}
			// Only non-empty fields are trimmed; null and empty values are kept as they are.
			if (c.ServiceAccount != null && !string.IsNullOrEmpty(c.ServiceAccount.ServiceAccountID))
			{
				c.ServiceAccount.ServiceAccountID = c.ServiceAccount.ServiceAccountID.Trim();
			}
			if (!string.IsNullOrEmpty(c.AdminEmailID))
			{
				c.SetAdminID(c.AdminEmailID.Trim());
			}

			if (c.ExchangeServer != null && !string.IsNullOrEmpty(c.ExchangeServer.ActiveDirectoryIP))
			{
				c.ExchangeServer.ActiveDirectoryIP = c.ExchangeServer.ActiveDirectoryIP.Trim();
			}
			if (c.ExchangeServer != null && !string.IsNullOrEmpty(c.ExchangeServer.ServerIP))
			{
				c.ExchangeServer.ServerIP = c.ExchangeServer.ServerIP.Trim();
			}
		}
	}
}
