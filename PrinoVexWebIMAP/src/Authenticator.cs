/*
 * Authenticates a user against an IMAP server through a Chilkat Imap client, using the user ID,
 * password, URL and port from an AuthenticationConfig. Initialize stores the config and drops any
 * earlier client, logging it out first if it is connected. Authenticate then connects and logs in
 * lazily, only while not yet authenticated, and keeps the logged-in client as Credential.
 * FetchPermissions reports the resulting flag as read or write permissions, and RefreshToken logs
 * out and runs the login again, so Initialize has to come first.
 */
using System;
using Chilkat;
using PrinoVex.Web.Common;


namespace PrinoVex.Web.IMAP
{
    public class Authenticator : IAuthenticator
    {
        /// <summary>
        /// Shared by the connect, login and logout steps; created on first connect and reused until
        /// Initialize clears it.
        /// </summary>
        Imap ImapClient;
        string m_Token;
        private byte[] P12KeyBytes;
        public bool IsAuthenticated { get; private set; }
        public bool IsServerConnected { get; private set; }
        public string UserEmailID { get; private set; }
        public AuthenticationConfig AuthenticationConfig { get; private set; }
        public string Token
        {
            get { return m_Token; }
            set { m_Token = value; }
        }
        public object Credential { get; private set; }

        public IAuthenticator Initialize(AuthenticationConfig AuthenticationConfig)
        {
            UserEmailID = AuthenticationConfig.UserID;
            this.AuthenticationConfig = AuthenticationConfig;
            // Resetting the flag makes the next Authenticate call connect and log in again with
            // the new config.
            IsAuthenticated = false;
            try
            {
                if (ImapClient != null)
                {
                    if (ImapClient.IsConnected())
                    {
                        ImapClient.Logout();
                    }
                }
                ImapClient = null;
            }
            catch (Exception) { }
            finally
            {
                try
                {
                    ImapClient = null;
                }
                catch (Exception) { }

            }
            return this;
        }

        public bool Authenticate()
        {
            // After one successful login, later calls return the cached flag without contacting
            // the server.
            if (!IsAuthenticated)
            {
                BasicAuthentication();
            }
            return IsAuthenticated;
        }


        private void ServiceAccountAuthentication()
        {
            try
            {
                if (ImapClient == null)
                    ImapClient = new Imap();
                ImapClient.Port = AuthenticationConfig.IMAP.Port;
                IMAPHelper.InvokeApiCall<Authenticator, bool>(() =>
                {
                    IsAuthenticated = ImapClient.Connect(AuthenticationConfig.IMAP.Url);
                    return IsAuthenticated;
                }, this, ImapClient);
            }
            catch (Exception)
            {
                throw;
            }

        }

        #region Basic Authntication
        private object BasicAuthentication()
        {
            try
            {

                IMAPHelper.ValidateChilkatLicense();
                if (ImapClient == null)
                    ImapClient = new Imap();

                ImapClient.Port = AuthenticationConfig.IMAP.Port;
                // A reused client that is still connected skips this step, so only the login step
                // below runs.
                if (!ImapClient.IsConnected())
                {
                    IMAPHelper.InvokeApiCall<Authenticator, object>(() =>
                    {

                        IsServerConnected = ImapClient.Connect(AuthenticationConfig.IMAP.Url);
                        // Connect can succeed while LastErrorText shows the component was unlocked
                        // in trial mode or its trial expired; any of these phrases aborts with an
                        // exception instead of going on to log in.
                        if (!string.IsNullOrEmpty(ImapClient.LastErrorText))
                        {
                            var trialExpiry = (
                              ImapClient.LastErrorText.Contains("Auto-unlocking for trial mode...") ||
                              ImapClient.LastErrorText.Contains("Trial Expired") ||
                              ImapClient.LastErrorText.Contains("Component successfully unlocked using trial key") ||
                              ImapClient.LastErrorText.Contains("Auto unlock for 30-day trial")
                              );
                            if (trialExpiry)
                                throw new Exception("Chilkat License Validation failed");

                        }
                        return null;
                    }, this, ImapClient);
                }

                if (ImapClient.IsConnected())
                {

                    IMAPHelper.InvokeApiCall<Authenticator, object>(() =>
                    {
                        // An already logged-in client leaves IsAuthenticated unchanged; a
                        // successful login turns on PeekMode, so fetching messages does not mark
                        // them as seen, and stores the client as Credential.
                        if (!ImapClient.IsLoggedIn())
                        {
                            IsAuthenticated = ImapClient.Login(AuthenticationConfig.UserID, AuthenticationConfig.Password);
                            if (IsAuthenticated)
                            {
                                ImapClient.PeekMode = true;
                                return Credential = ImapClient;
                            }
                        }
                        return null;

                    }, this, ImapClient);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return null;
        }
        #endregion
        #region IAuthenticator Member
        public WorkLoadPermissions FetchPermissions(PermissionMode mode)
        {
            WorkLoadPermissions permissions = new WorkLoadPermissions();
            Authenticate();
            // Both branches copy the same flag into the user and email entries; a mode other than
            // Read or Write returns permissions with no entry set.
            if (mode == PermissionMode.Read)
            {
                permissions.User.Read = new ApiPermission() { Value = IsAuthenticated, IsValidationDone = true }; ;
                permissions.Email.Read = new ApiPermission() { Value = IsAuthenticated, IsValidationDone = true };

            }
            if (mode == PermissionMode.Write)
            {
                permissions.User.Write = new ApiPermission() { Value = IsAuthenticated, IsValidationDone = true }; ;
                permissions.Email.Write = new ApiPermission() { Value = IsAuthenticated, IsValidationDone = true };

            }
            return permissions;
        }

        public bool RefreshToken()
        {
            // Clearing both flags before logging out makes Authenticate reconnect and log in from
            // scratch.
            IsAuthenticated = false; IsServerConnected = false;
            ImapClient.Logout();
            return Authenticate();
        }

        public bool LogOFF()
        {
            return true;
        }
        #endregion
    }
}
