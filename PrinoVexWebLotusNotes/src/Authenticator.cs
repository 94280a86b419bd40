/*
 * Checks that a Lotus Notes NSF service connection can be opened for one user, and reports the
 * read permissions the scanner may use. Initialize stores the user's configuration and logger and
 * must run first, because Authenticate and FetchPermissions read AuthenticationConfig and Logger.
 * Authenticate probes the service once and caches the result in IsAuthenticated, so later calls
 * return without reconnecting until LogOFF clears it. FetchPermissions calls Authenticate and, for
 * mailboxes that are not live, also checks for a user mapping file.
 */
using System;
using System.IO;
using log4net;
using System.Runtime.InteropServices;
using PrinoVex.Web.Common;
using PrinoVex.Web.ScannerDataProvider.Model;

namespace PrinoVex.Web.LotusNotes
{
    public class Authenticator : IAuthenticator
    {
        public bool IsAuthenticated { get; private set; }

        public string UserEmailID { get; private set; }

        public AuthenticationConfig AuthenticationConfig { get; private set; }

        public string Token { get; set; }

        public object Credential { get;private set; }

        private ILog Logger;

        public IAuthenticator Initialize(AuthenticationConfig AuthenticationConfig)
        {
            this.UserEmailID = AuthenticationConfig.UserID;
            this.AuthenticationConfig = AuthenticationConfig;
            Logger = LotusNotesHelper.SetLogger(this.UserEmailID);
            return this;
        }

        public bool Authenticate()
        {
            // Only an instance that is not yet authenticated probes the service; a cached true is
            // returned as it is.
            if (!this.IsAuthenticated)
            {
                // OAuth configurations go through a separate method, but that method runs the same
                // probe as the basic path.
                if (this.AuthenticationConfig.AuthenticationType == AuthenticationType.OAuth)
                {
                    this.ServiceAccountAuthentication();
                }
                else
                {
                    this.BasicAuthentication();
                }
            }
            return this.IsAuthenticated;
        }

        private void ServiceAccountAuthentication()
        {
            this.BasicAuthentication();
        }

        /// <summary>
        /// Opens a wrapper around the NSF service, asks it for a client and counts a non-null
        /// client as success. A null client leaves IsAuthenticated false without throwing. Any
        /// exception also sets it false and is rethrown as AuthenticatorException, carrying
        /// AuthenticationFailed and the original exception.
        /// </summary>
        public void BasicAuthentication()
        {
            NSFServiceWrapper helper = null;
            try
            {
                helper = new NSFServiceWrapper(AuthenticationConfig);
                helper.Initialize(Logger);
                var NSFClient = helper.GetLotusNotesService("");
                if (NSFClient != null)
                {
                    this.IsAuthenticated = true;
                }
                else
                {
                    this.IsAuthenticated = false;
                }
                // The finally block still runs after this return, so the probe connection is
                // closed on success as well.
                return;
            }
            catch (Exception ex)
            {
                this.IsAuthenticated = false;
                throw new AuthenticatorException(ex.Message, new Error(ErrorCode.AuthenticationFailed, ex));
            }
            finally
            {
                // The null check covers a constructor that threw before helper was assigned.
                helper?.Close(true);
            }
        }

        public bool RefreshToken()
        {
            return true;
        }


        public WorkLoadPermissions FetchPermissions(PermissionMode mode)
        {
            if (!this.Authenticate())
            {
                throw new AuthenticatorException("Failed to authenticate", new Error(ErrorCode.AuthenticationFailed));
            }
            else if (!AuthenticationConfig.IsLiveMailbox && !File.Exists(AuthenticationConfig.FileSystem.FolderPath + "/NSFUserMapping.csv"))
            {
                throw new AuthenticatorException("NSFUserMapping.csv file is not present ", new Error(ErrorCode.AuthenticationFailed));
            }

            return this.SetPermissions();
        }

        /// <summary>
        /// Returns fixed permissions without querying the server: read is granted and marked as
        /// validated for users, email, contacts and calendar.
        /// </summary>
        private WorkLoadPermissions SetPermissions()
        {
            return new WorkLoadPermissions
            {
                User =
                {
                    Read =
                    {
                        IsValidationDone = true,
                        Value = true
                    }
                },
                Email =
                {
                    Read =
                    {
                        IsValidationDone = true,
                        Value = true
                    }
                },
                Contact =
                {
                    Read =
                    {
                        IsValidationDone = true,
                        Value = true
                    }
                },
                Calendar =
                {
                    Read =
                    {
                        IsValidationDone = true,
                        Value = true
                    }
                },
                /// Specification Read Not Applicable
                Document =
                {
                    Read =
                    {
                        IsRequired = false
                    }
                },
                /// Specification Read Not Applicable
                Directory =
                {
                    Read =
                    {
                        IsRequired = false
                    }
                },
            };
        }

        /// <summary>
        /// Currently loggof of LotusNotes user functionality is not avalable in API for GIven UserName So
        /// Function defined for future use
        /// </summary>
        /// <returns></returns>
        public bool LogOFF()
        {
            // An exception while releasing is swallowed and reported as false, and Credential and
            // IsAuthenticated keep their values.
            try
            {
                if (Credential != null)
                {
                    Marshal.ReleaseComObject(Credential);
                }

                Credential = null;
                // Clearing the flag makes the next Authenticate call probe the service again.
                IsAuthenticated =  false;
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }
    }
}
