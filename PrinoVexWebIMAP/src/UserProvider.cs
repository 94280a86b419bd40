using System;
using System.Collections.Generic;
using System.Linq;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.IMAP
{
    /// <summary>
    /// The user provider of the IMAP provider module that helps in accessing the user resources from the user mapping file
    /// </summary>

    public class UserProvider : IMAPBaseProvider<UserItem>, IUserProvider<UserItem>
    {
        #region Core Overriden members
        /// <summary>
        /// Reads the user object based on the provider select query
        /// </summary>
        /// <param name="ProviderSelect">Provider select object to query for a specific user item</param>
        /// <returns>Returns the user item read where the property name refers to the user email</returns>
        public override UserItem Read(ProviderSelect ProviderSelect)
        {
            try
            {
                // The ItemID is taken as the user's email as given, with no lookup against the
                // mapping file.
                return new UserItem(ProviderSelect.ItemID, null);
            }
            catch (Exception Ex)
            {
                throw new ProviderException("Error read email ", new Error(ErrorCode.IMAP_API_EXCEPTION_OCCURRED, Ex));
            }
        }

        /// <summary>
        /// Initializes the user provider and authenticates based on the authentication config privided during module load
        /// Should be called before other API calls
        /// </summary>
        /// <returns>Returns the user provider object</returns>
        public override IProvider<UserItem> Initialize()
        {
            // This override does not call base.Initialize, so ImapClient stays unset for this
            // provider.
            return this;
        }

        /// <summary>
        /// Reads all the user items from the user mapping file based on the query
        /// </summary>
        /// <param name="ProviderQuery">Provider query object to get the paged user items</param>
        /// <returns>Returns a page iterator objects with paged user items</returns>
        public override IPageIterator<UserItem> Read(ProviderQuery ProviderQuery)
        {
            var UserPageIterator = new UserIterator(this);
            UserPageIterator.Initialize(ProviderQuery);
            return UserPageIterator;
        }


        /// <summary>
        /// Re-Authenticates with new token details
        /// </summary>
        /// <returns>Returns the flag to indicate whether re-authentication was successful</returns>
        private bool ReAuthenticateService()
        {
            return Authenticator.RefreshToken();
        }
        #endregion

        #region Unsupported User Overriden methods

        /// <summary>
        /// Write is not currently supported for IMAP provider
        /// </summary>
        /// <param name="UserItem"></param>
        /// <returns></returns>
        public override UserItem Write(UserItem UserItem)
        {
            throw new NotImplementedException();
        }

        public override Dictionary<string, UserItem>  Write(List<UserItem> UserItems)
        {
            throw new NotImplementedException();
        }

        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            throw new NotImplementedException();
        }

        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            throw new NotImplementedException();
        }

        public override FolderItem WriteFolder(FolderItem Item)
        {
            throw new NotImplementedException();
        }

        public bool IsAdminUser(UserItem UserItem)
        {
            throw new NotImplementedException();
        }

        public UserMetaData GetUserMetaData(UserItem UserItem)
        {
            //Adding services meta data
            var UserMetaDataObj = new UserMetaData(UserItem.UserEmailID);
            var UserAppMetaDataObj = new UserAppMetaData(UserItem.UserEmailID);
            // The shared authenticator is re-initialized with this user's credentials. That
            // configuration stays in place after the method returns.
            Authenticator.Initialize(Authenticator.AuthenticationConfig.SetUserID(UserItem.UserEmailID)
                                                                       .SetPassword(UserItem.Password)
                                                                       .SetIsAdminUser(false)).Authenticate();
            UserMetaDataObj.SetUserAppMetaData(UserAppMetaDataObj);
            UserMetaDataObj.UserAppMetaData.Email = new AppMetaData();
            // Existence is inferred from login success, so a wrong password reports the user as
            // absent.
            UserMetaDataObj.SetIsUserExist(Authenticator.IsAuthenticated);
            UserMetaDataObj.UserAppMetaData.Email.Enabled = Authenticator.IsAuthenticated;
            return UserMetaDataObj;
        }
        #endregion

        #region User Iterator class for paging user items
        /// <summary>
        /// The user iterator class provides paging of user items
        /// </summary>
        public class UserIterator : BasePageIterator<UserItem>
        {
            /// <summary>
            /// The user provider object reference
            /// </summary>
            private readonly UserProvider Context;

            /// <summary>
            /// User items
            /// </summary>
            public List<UserItem> UsersList;

            /// <summary>
            /// User iterator class constructor
            /// </summary>
            /// <param name="Context"></param>
            public UserIterator(UserProvider Context)
            {
                this.Context = Context;
                UserEmailID = this.Context.UserEmailID;
            }

            /// <summary>
            /// Gets the paged user item data
            /// </summary>
            /// <returns></returns>
            public override List<UserItem> GetPageData()
            {

                try
                {
                    var lstUsers = new List<UserItem>();
                    if (UsersList != null)
                    {
                        // New UserItem objects are built, carrying name and password over from the
                        // parsed rows.
                        lstUsers = UsersList.Select(user => new UserItem(user.UserEmailID, user)
                        {
                            FirstName = user.FirstName,
                            LastName = user.LastName,
                            Password = user.Password
                        }).ToList();

                    }

                    return lstUsers;
                }
                catch (Exception Ex)
                {
                    throw new ProviderException("Error getting user page data", new Error(ErrorCode.IMAP_API_EXCEPTION_OCCURRED, Ex));
                }
            }

            //There is only one page of results
            /// <summary>
            /// Determines whether we have read all the results of the user query
            /// </summary>
            /// <returns></returns>
            public override bool HasNextPage()
            {
                // The whole mapping file is loaded in Initialize, so there is only ever a single
                // page.
                return false;
            }

            /// <summary>
            /// Initializes the class
            /// </summary>
            /// <param name="ProviderQuery"></param>
            /// <returns></returns>
            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                try
                {
                    UsersList = new List<UserItem>();

                    // The file is named IMAPMapping.csv and sits under the app data path of the
                    // configured domain.
                    ReadCSV(Helper.GetAppDataDomainPath( Context.Authenticator.AuthenticationConfig.DomainName) + "/IMAPMapping.csv");
                }
                catch (Exception Ex)
                {
                    throw new ProviderException("Error initialize user provider", new Error(ErrorCode.IMAP_API_EXCEPTION_OCCURRED, Ex));
                }
                return true;
            }

            /// <summary>
            /// Reads CSV file for the user items
            /// </summary>
            /// <param name="UserListPath"></param>
            private void ReadCSV(String UserListPath)
            {
                // The header row is skipped
                // 0 - Email ID
                // 3 - encrypted password
                // 4 - firstname
                // 5 - lastname
                try
                {
                    if (UserListPath != null)
                    {
                        String[] lines = System.IO.File.ReadAllLines(UserListPath);
                        for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
                        {
                            // Row 0 is the header row.
                            if (lineIndex == 0)
                                continue;

                            // The split is a plain comma split with no quote handling, so a comma
                            // inside any field shifts every column after it.
                            String[] arr = lines[lineIndex].Split(',');
                            try
                            {
                                // At least four columns are needed because the password is at
                                // index 3. Rows with an empty column 0 or column 1 are skipped
                                // silently.
                                if (arr.Length >= 4 && !String.IsNullOrEmpty(arr[0]) && !String.IsNullOrEmpty(arr[1]))
                                {
                                    UserItem user = new UserItem(arr[0], null)
                                    {
                                        FirstName = arr.Length > 4 ? arr[4] : String.Empty,
                                        LastName = arr.Length > 5 ? arr[5] : String.Empty,
                                        Password = Helper.AES_Decrypt(arr[3], arr[0])
                                    };
                                    UsersList.Add(user);
                                }
                            }
                            catch (Exception Ex)
                            {
                                // A single failing row, for example one that fails decryption,
                                // aborts the whole read.
                                throw new ProviderException("Error Read CSV", new Error(ErrorCode.IMAP_API_EXCEPTION_OCCURRED, Ex));
                            }
                        }

                    }
                }
                catch (Exception Ex)
                {
                    throw new ProviderException("Error Read CSV", new Error(ErrorCode.IMAP_API_EXCEPTION_OCCURRED, Ex));
                }
            }
        }
        #endregion
    }
}
