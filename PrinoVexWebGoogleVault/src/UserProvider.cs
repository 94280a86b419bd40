/*
 * Reads Google Workspace users through the Admin SDK Directory API. Initialize must run first: it
 * runs base initialization and then builds DirectoryServiceObj from the Authenticator's
 * credential, which Read, the nested UserIterator and GetUserMetaData all use. A single read
 * fetches one user by ID. A query returns a UserIterator that pages through the account's users,
 * using the next-page token kept from the previous response. GetUserMetaData re-authenticates as
 * the given user, looks the user up and flags the selected workloads, and the try/catch blocks in
 * it and in the read and initialize methods wrap failures in ProviderException with an unknown
 * application error code.
 */
namespace PrinoVex.Web.GoogleVault
{
    #region Imports
    /* ********************************************************** */
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    using Google.Apis.Admin.Directory.directory_v1;
    using Google.Apis.Admin.Directory.directory_v1.Data;

    using PrinoVex.Web.Common;
    #endregion

    public delegate TResult InvokeApi<TResult>();

    public class UserProvider : GoogleVaultBaseProvider<UserItem>, IUserProvider<UserItem>
        , IProviderAuthenticator
    {
        /// <summary>
        /// Stays null until Initialize assigns it, so a read before Initialize fails with a
        /// NullReferenceException, which the catch blocks wrap.
        /// </summary>
        public DirectoryService DirectoryServiceObj;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override UserItem Read(ProviderSelect ProviderSelect)
        {
            try
            {
                var RequestGet = this.DirectoryServiceObj.Users.Get(ProviderSelect.ItemID);
                User User = RequestGet.Execute();

                if (User != null)
                {
                    // The item is keyed by the returned user's PrimaryEmail.
                    return new UserItem(User.PrimaryEmail, User);
                }

                // A null result from the client gives a null item rather than an exception.
                return null;
            }
            catch (Exception Ex)
            {
                // The original exception is kept inside Error, so the cause is not lost.
                throw new ProviderException("Error reading user", new Error(Common.ErrorCode.ApplicationError_Unknown, Ex));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IProvider<UserItem> Initialize()
        {
            try
            {
                // Base initialization runs before the Authenticator's credential and config are
                // read below.
                base.Initialize();

                // If the credential does not implement IConfigurableHttpClientInitializer, the
                // cast throws and is wrapped as ProviderException.
                this.DirectoryServiceObj = new DirectoryService(new Google.Apis.Services.BaseClientService.Initializer
                {
                    HttpClientInitializer = (Google.Apis.Http.IConfigurableHttpClientInitializer)this.Authenticator.Credential,
                    ApplicationName = base.Authenticator.AuthenticationConfig.ApplicationName
                });

                // Returning the provider lets callers chain Initialize with a read.
                return this;
            }
            catch (Exception Ex)
            {
                throw new ProviderException("Error initialize user provider", new Error(Common.ErrorCode.ApplicationError_Unknown, Ex));
            }
        }

        /// <summary>
        /// Pages through users. Initialize must be called before GetPageData, and each GetPageData
        /// call fetches the next page.
        /// </summary>
        public class UserIterator : BasePageIterator<UserItem>
        {
            private readonly UserProvider Context;
            private global::Google.Apis.Admin.Directory.directory_v1.UsersResource.ListRequest UserListRequestObj;
            /// <summary>
            /// Last response received; its NextPageToken drives both the next request and
            /// HasNextPage.
            /// </summary>
            private Users UsersList;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public UserIterator(UserProvider Context)
            {
                this.Context = Context;
                this.UserEmailID = this.Context.UserEmailID;
                this.Authenticator = this.Context.Authenticator;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override List<UserItem> GetPageData()
            {
                try
                {
                    List<UserItem> PageData = new List<UserItem>();

                    // On the first call UsersList is null, so no page token is sent; later calls
                    // copy the token from the previous response. Example: with page size 100 and
                    // 250 users, successive calls return 100, 100 and 50 items, and after the
                    // third the token is null.
                    if (this.UsersList != null && this.UsersList.NextPageToken != null)
                    {
                        this.UserListRequestObj.PageToken = this.UsersList.NextPageToken;
                    }

                    this.UsersList = this.UserListRequestObj.Execute();

                    // A page with no users array yields an empty list, not null.
                    if (this.UsersList != null && this.UsersList.UsersValue != null)
                    {
                        // Listed users are keyed by PrimaryEmail, as in the single-user Read.
                        PageData = this.UsersList.UsersValue.Select(user => new UserItem(user.PrimaryEmail, user)
                        {
                            FirstName = user.Name?.GivenName,
                            LastName = user.Name?.FamilyName
                        }).ToList();
                    }

                    return PageData;
                }
                catch (Exception Ex)
                {
                    throw new ProviderException("Error getting user page data", new Error(Common.ErrorCode.ApplicationError_Unknown, Ex));
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool HasNextPage()
            {
                // Returns false before the first GetPageData call, so a loop must fetch a page
                // before testing this.
                return this.UsersList != null && this.UsersList.NextPageToken != null;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                try
                {
                    // Depends on the provider's Initialize having built DirectoryServiceObj.
                    this.UserListRequestObj = this.Context.DirectoryServiceObj.Users.List();
                    // "my_customer" is the Directory API alias for the account of the
                    // authenticated administrator.
                    this.UserListRequestObj.Customer = "my_customer";
                    // SelectFields is joined into a partial-response mask, e.g.
                    // users(primaryEmail) and nextPageToken become
                    // "users(primaryEmail),nextPageToken"; if nextPageToken is not selected,
                    // paging stops after one page.
                    this.UserListRequestObj.Fields = string.Join(",", ProviderQuery.SelectFields);
                    this.UserListRequestObj.MaxResults = ProviderQuery.PageSize;
                    this.UserListRequestObj.SortOrder = UsersResource.ListRequest.SortOrderEnum.ASCENDING;
                }
                catch (Exception Ex)
                {
                    throw new ProviderException("Error initialize user provider", new Error(Common.ErrorCode.ApplicationError_Unknown, Ex));
                }

                // True whenever no exception was thrown, since the request was just assigned.
                return this.UserListRequestObj != null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<UserItem> Read(ProviderQuery ProviderQuery)
        {
            UserIterator UserIterator = new UserIterator(this);
            // The boolean result is ignored; setup failures reach the caller as exceptions.
            UserIterator.Initialize(ProviderQuery);

            return UserIterator;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReAuthenticateService()
        {
			return this.Authenticator.RefreshToken();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override UserItem Write(UserItem UserItem)
        {
            throw new NotImplementedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Dictionary<string, UserItem> Write(List<UserItem> UserItems)
        {
            throw new NotImplementedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            throw new NotImplementedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            throw new NotImplementedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem WriteFolder(FolderItem Item)
        {
            throw new NotImplementedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsAdminUser(UserItem UserItem)
        {
            throw new NotImplementedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UserMetaData GetUserMetaData(UserItem UserItem)
        {
            UserMetaData UserMetaData = null;
            try
            {
                // Re-initializes the Authenticator with this user's ID and a non-admin flag, then
                // authenticates; this same Authenticator is used by the provider's other calls.
                base.Authenticator.Initialize(
                    base.Authenticator.AuthenticationConfig
                        .SetUserID(UserItem.UserEmailID)
                        .SetIsAdminUser(false)
                    ).Authenticate();

                UserMetaData = new UserMetaData(UserItem.UserEmailID);

                UserAppMetaData UserAppMetaData = new UserAppMetaData(UserItem.UserEmailID);

                // Uses the DirectoryServiceObj built in Initialize, and passes this provider to
                // the helper together with the call.
                User GetUser = GoogleVaultHelper.InvokeApiCall<UserProvider, User>(
                    () => this.DirectoryServiceObj.Users.Get(UserItem.UserEmailID).Execute(),
                    this
                );

                // Reached only if the lookup returned; a failed lookup throws and is wrapped
                // below, so false is never set here.
                UserMetaData.SetIsUserExist(true); // True
                // Suspended is a nullable bool, so a null value compares unequal to false and the
                // user counts as inactive.
                UserMetaData.SetIsActive(GetUser.Suspended == false);

                UserMetaData.SetUserAppMetaData(UserAppMetaData);

                // Workload names are matched exactly in SelectedWorkloads; a workload that is not
                // selected leaves its entry unset.
                if (this.Authenticator.AuthenticationConfig.SelectedWorkloads.Contains("Email"))
                {
                    UserMetaData.UserAppMetaData.Email = this.IsWorkLoadEnable(UserItem.UserEmailID);
                }

                if (this.Authenticator.AuthenticationConfig.SelectedWorkloads.Contains("Document"))
                {
                    UserMetaData.UserAppMetaData.Document = this.IsWorkLoadEnable(UserItem.UserEmailID);
                }
            }
            catch (Exception Ex)
            {
                throw new ProviderException("Error in GetUserMetaData ", new Error(Common.ErrorCode.ApplicationError_Unknown, Ex));
            }

            return UserMetaData;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private AppMetaData IsWorkLoadEnable(string userEmailID)
        {
            AppMetaData AppMetaData = null;
            try
            {
                // Created before the call that may fail, so the catch can still mark it disabled.
                AppMetaData = new AppMetaData();

                base.Initialize();

                // Enabled is true only when base initialization completes without throwing.
                AppMetaData.Enabled = true;
            }
            catch (Exception)
            {
                // Do not stop operation for this exception
                AppMetaData.Enabled = false;
            }

            return AppMetaData;
        }
    }
}
