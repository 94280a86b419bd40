namespace PrinoVex.Web.Google
{
    #region Imports
    /* ********************************************************** */
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    using global::Google.Apis.Admin.Directory.directory_v1;
    using global::Google.Apis.Admin.Directory.directory_v1.Data;

    using PrinoVex.Web.Common;
    #endregion

    /// <summary>
    /// The users of the Google Workspace domain, through the Admin Directory.
    /// </summary>
    public class UserProvider : GoogleBaseProvider<UserItem>, IUserProvider<UserItem>
    {
        public DirectoryService DirectoryServiceObj;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IProvider<UserItem> Initialize()
        {
            try
            {
                base.Initialize();
                this.DirectoryServiceObj = new DirectoryService(ServiceInitializer);
                return this;
            }
            catch (Exception Ex)
            {
                throw new ProviderException("Error initialize user provider", new Error(ErrorCode.ApplicationError_Unknown, Ex));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override UserItem Read(ProviderSelect ProviderSelect)
        {
            try
            {
                return ToUserItem(this.DirectoryServiceObj.Users.Get(ProviderSelect.ItemID).Execute());
            }
            catch (Exception Ex)
            {
                throw UserFail("Error reading user", Ex);
            }
        }

        /// <summary>
        /// A user the directory does not know is reported as MailBoxDoesNotExist, so that the
        /// callers mark it as not existing; any other failure as ProviderUnknownError.
        /// </summary>
        private static ProviderException UserFail(string Message, Exception Ex)
        {
            bool NotFound = (Ex as global::Google.GoogleApiException)?.HttpStatusCode == System.Net.HttpStatusCode.NotFound;
            return new ProviderException(Message, new Error(NotFound ? ErrorCode.MailBoxDoesNotExist : ErrorCode.ProviderUnknownError, Ex));
        }

        private static UserItem ToUserItem(User User)
        {
            return new UserItem(User.PrimaryEmail, User)
            {
                ItemID = User.PrimaryEmail,
                ItemName = User.PrimaryEmail,
                FirstName = User.Name?.GivenName,
                LastName = User.Name?.FamilyName
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<UserItem> Read(ProviderQuery ProviderQuery)
        {
            UserIterator UserIterator = new UserIterator(this);
            UserIterator.Initialize(ProviderQuery);
            return UserIterator;
        }

        /// <summary>
        /// Pages through the users of the configured domain (else of the whole account), in
        /// ascending order, one directory page a call.
        /// </summary>
        public class UserIterator : BasePageIterator<UserItem>
        {
            private readonly UserProvider Context;
            private UsersResource.ListRequest UserListRequestObj;
            private Users UsersList;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public UserIterator(UserProvider Context)
            {
                this.Context = Context;
                this.UserEmailID = this.Context.UserEmailID;
                this.Authenticator = this.Context.Authenticator;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                try
                {
                    this.UserListRequestObj = this.Context.DirectoryServiceObj.Users.List();
                    string DomainName = this.Authenticator.AuthenticationConfig.DomainName;
                    if (string.IsNullOrEmpty(DomainName))
                    {
                        // "my_customer" is the Directory API alias for the account the credential
                        // belongs to.
                        this.UserListRequestObj.Customer = "my_customer";
                    }
                    else
                    {
                        this.UserListRequestObj.Domain = DomainName;
                    }
                    if (ProviderQuery.SelectFields != null)
                    {
                        this.UserListRequestObj.Fields = string.Join(",", ProviderQuery.SelectFields);
                    }
                    this.UserListRequestObj.MaxResults = ProviderQuery.PageSize;
                    this.UserListRequestObj.SortOrder = UsersResource.ListRequest.SortOrderEnum.ASCENDING;
                }
                catch (Exception Ex)
                {
                    throw new ProviderException("Error initialize user provider", new Error(ErrorCode.ApplicationError_Unknown, Ex));
                }
                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override List<UserItem> GetPageData()
            {
                try
                {
                    // The first call goes out without a page token; each later one asks for the
                    // page after the one just read.
                    if (this.UsersList != null && this.UsersList.NextPageToken != null)
                    {
                        this.UserListRequestObj.PageToken = this.UsersList.NextPageToken;
                    }
                    this.UsersList = this.UserListRequestObj.Execute();
                    return this.UsersList?.UsersValue?.Select(ToUserItem).ToList() ?? new List<UserItem>();
                }
                catch (Exception Ex)
                {
                    throw new ProviderException("Error getting user page data", new Error(ErrorCode.ApplicationError_Unknown, Ex));
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool HasNextPage()
            {
                return this.UsersList != null && this.UsersList.NextPageToken != null;
            }
        }

        /// <summary>
        /// Adds the user to the domain with its name and password.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override UserItem Write(UserItem UserItem)
        {
            try
            {
                return ToUserItem(this.DirectoryServiceObj.Users.Insert(new User
                {
                    PrimaryEmail = UserItem.UserEmailID,
                    Name = new UserName { GivenName = UserItem.FirstName, FamilyName = UserItem.LastName },
                    Password = UserItem.Password
                }).Execute());
            }
            catch (Exception Ex)
            {
                throw new ProviderException("Error writing user", new Error(ErrorCode.ProviderUnknownError, Ex));
            }
        }

        /// <summary>
        /// Whether the user exists and is active, and, for each selected workload, whether the
        /// service account can sign in as the user. A user the directory does not know throws
        /// MailBoxDoesNotExist.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UserMetaData GetUserMetaData(UserItem UserItem)
        {
            UserMetaData UserMetaData = new UserMetaData(UserItem.UserEmailID);
            User GetUser;
            try
            {
                GetUser = this.DirectoryServiceObj.Users.Get(UserItem.UserEmailID).Execute();
            }
            catch (Exception Ex)
            {
                throw UserFail("Error in GetUserMetaData ", Ex);
            }
            UserMetaData.SetIsUserExist(true);
            // A Suspended value of null counts as not active, because only an explicit false
            // passes this comparison.
            UserMetaData.SetIsActive(GetUser.Suspended == false);

            // The user's own sign-in is tried on a copy of the configuration, so this provider's
            // authenticator keeps its identity.
            bool Enabled;
            try
            {
                var UserConfig = AuthenticationConfig.DeserializeFromJSonString(this.Authenticator.AuthenticationConfig.SerializeToJSonString())
                    .SetUserID(UserItem.UserEmailID)
                    .SetIsAdminUser(false);
                Enabled = new Authenticator().Initialize(UserConfig).Authenticate();
            }
            catch (Exception)
            {
                // Do not stop operation for this exception
                Enabled = false;
            }
            UserAppMetaData UserAppMetaData = new UserAppMetaData(UserItem.UserEmailID);
            var SelectedWorkloads = this.Authenticator.AuthenticationConfig.SelectedWorkloads;
            if (SelectedWorkloads.Contains("Email"))
                UserAppMetaData.Email = new AppMetaData { Enabled = Enabled };
            if (SelectedWorkloads.Contains("Calendar"))
                UserAppMetaData.Calendar = new AppMetaData { Enabled = Enabled };
            if (SelectedWorkloads.Contains("Contact"))
                UserAppMetaData.Contact = new AppMetaData { Enabled = Enabled };
            if (SelectedWorkloads.Contains("Document"))
                UserAppMetaData.Document = new AppMetaData { Enabled = Enabled };
            UserMetaData.SetUserAppMetaData(UserAppMetaData);
            return UserMetaData;
        }
    }
}
