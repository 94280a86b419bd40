namespace PrinoVex.Web.MicrosoftExchange
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.DirectoryServices.Protocols;
    using System.Net;
    using PrinoVex.Web.Common;
    using log4net;



    /// <summary>
    /// Lets directory calls be passed as deferred work to ExchangeHelper.InvokeApiCall, which
    /// receives the provider alongside.
    /// </summary>
    public delegate TResult InvokeApi<TResult>();
    /// <summary>
    /// Provider to handle all user's related request 
    /// and this provider is subject to Microsoft Exchange
    /// </summary>
    public class UserProvider : ExchangeBaseProvider<UserItem>, IUserProvider<UserItem>
    {
        #region Methods

        /// <summary>
        /// Read user account from the Exchange server's Active Directory
        /// </summary>
        /// <param name="ProviderSelect">ProviderSelect</param>
        /// <returns>UserItem</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override UserItem Read(ProviderSelect ProviderSelect)
        {
            string email = null;
            try
            {
                string SearchBase;
                LdapConnection Site = OpenDirectory(ExchangeConstant.Protocol
                                + this.Authenticator.AuthenticationConfig.ExchangeServer.ActiveDirectoryIP,
                                this.Authenticator.AuthenticationConfig.AdminEmailID, this.Authenticator.AuthenticationConfig.Password, out SearchBase);
                // The address is matched against proxyaddresses with an upper-case SMTP: prefix,
                // which marks the primary address. ItemID is escaped first so that '*', '(' or ')'
                // in it cannot widen or reshape the filter.
                SearchRequest directorySearcher = new SearchRequest(SearchBase, "(&(objectClass=user)(proxyaddresses=SMTP:" + EscapeLdapFilterValue(ProviderSelect.ItemID) + "))", SearchScope.Subtree);
                InvokeApi<SearchResultEntry> invokeApi = () =>
                {
                    // With nothing matched there is no first entry: that throws, and the catch
                    // below reports it as a ProviderException rather than an empty result.
                    return ((SearchResponse)Site.SendRequest(directorySearcher)).Entries[0];
                };
                var ADsPath = ExchangeHelper.InvokeApiCall(invokeApi, this);
                foreach (string email1 in Values(ADsPath, ExchangeConstant.EmailAddress))
                {
                    // The check is case-sensitive, so lower-case smtp: secondary addresses are
                    // skipped and the first upper-case entry wins. If there is none, email stays
                    // null and the UserItem is built with a null address.
                    if (email1.ToString().Contains("SMTP:"))
                    {
                        // Replace strips every "SMTP:" in the value, not only the prefix.
                        email = email1.ToString().Replace("SMTP:", string.Empty);
                        break;
                    }
                }
                return new UserItem(email, ADsPath);
            }
            catch (Exception exception)
            {
                // Any failure, including a missing user, is surfaced as InternalError with the
                // original exception attached.
                throw new ProviderException("Error reading user", new Error(ErrorCode.InternalError, exception));
            }
        }

        /// <summary>
        /// Binds to the directory that a path names, "LDAP://host[:port]" or, for the global
        /// catalog, "GC://host[:port]" (port 3268), as the given account (simple bind), and finds
        /// the naming context a search starts from: the server's default one, else its first.
        /// </summary>
        internal static LdapConnection OpenDirectory(string Path, string UserName, string Password, out string SearchBase)
        {
            bool GlobalCatalog = Path.StartsWith(ExchangeConstant.ProtocolIncludeSubDomain);
            string Server = Path.Substring(GlobalCatalog ? ExchangeConstant.ProtocolIncludeSubDomain.Length : ExchangeConstant.Protocol.Length);
            int Port = GlobalCatalog ? 3268 : 389;
            int Colon = Server.LastIndexOf(':');
            if (Colon > 0 && Server.IndexOf(']') < Colon)
            {
                Port = int.Parse(Server.Substring(Colon + 1));
                Server = Server.Substring(0, Colon);
            }
            LdapConnection Connection = new LdapConnection(new LdapDirectoryIdentifier(Server, Port), new NetworkCredential(UserName, Password), AuthType.Basic);
            Connection.SessionOptions.ProtocolVersion = 3;
            Connection.Bind();
            SearchResultEntry RootDSE = ((SearchResponse)Connection.SendRequest(new SearchRequest(null, "(objectClass=*)", SearchScope.Base, "defaultNamingContext", "namingContexts"))).Entries[0];
            SearchBase = Values(RootDSE, "defaultNamingContext").Concat(Values(RootDSE, "namingContexts")).First();
            return Connection;
        }

        /// <summary>
        /// The values of an entry's attribute as text; none when the entry lacks it.
        /// </summary>
        internal static string[] Values(SearchResultEntry Entry, string Name)
        {
            return Entry.Attributes.Contains(Name) ? (string[])Entry.Attributes[Name].GetValues(typeof(string)) : new string[0];
        }

        /// <summary>
        /// Escapes the characters that have a meaning in an LDAP search filter
        /// </summary>
        /// <param name="value">Value to put into the filter</param>
        /// <returns>Escaped value</returns>
        private static string EscapeLdapFilterValue(string value)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            StringBuilder builder = new StringBuilder(value.Length);
            foreach (char character in value)
            {
                switch (character)
                {
                    // Each character is mapped on its own, so an inserted backslash is never
                    // escaped twice. For example, "a*b(" becomes "a\2ab\28".
                    case '\\':
                        builder.Append("\\5c");
                        break;
                    case '*':
                        builder.Append("\\2a");
                        break;
                    case '(':
                        builder.Append("\\28");
                        break;
                    case ')':
                        builder.Append("\\29");
                        break;
                    case '\0':
                        builder.Append("\\00");
                        break;
                    // All other characters, including non-ASCII ones, pass through as they are.
                    default:
                        builder.Append(character);
                        break;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Read the user's Meta Data
        /// </summary>
        /// <param name="UserItem">UserItem</param>
        /// <returns>UserMetaData</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UserMetaData GetUserMetaData(UserItem UserItem)
        {
            UserMetaData UserMetaData = null;
            try
            {
                // The configuration is switched to this user and authentication runs before any
                // metadata is built. If authentication fails, the exception is wrapped below and
                // no metadata is returned.
                this.Authenticator
                    .Initialize(this.Authenticator.AuthenticationConfig
                                            .SetUserID(UserItem.UserEmailID))
                    .Authenticate();
                UserMetaData = new UserMetaData(UserItem.UserEmailID);
                UserAppMetaData UserAppMetaData = new UserAppMetaData(UserItem.UserEmailID);
                // After authentication succeeds, existence and the mail, calendar and contact
                // flags are set to true without any further per-service check.
                UserMetaData.SetIsUserExist(true);
                UserMetaData.SetUserAppMetaData(UserAppMetaData);
                // Each AppMetaData is created before its Enabled flag is set, so none of the three
                // is left null.
                UserMetaData.UserAppMetaData.Email = new AppMetaData();
                UserMetaData.UserAppMetaData.Email.Enabled = true;
                UserMetaData.UserAppMetaData.Calendar = new AppMetaData();
                UserMetaData.UserAppMetaData.Calendar.Enabled = true;
                UserMetaData.UserAppMetaData.Contact = new AppMetaData();
                UserMetaData.UserAppMetaData.Contact.Enabled = true;
            }
            catch (Exception exception)
            {
                throw new ProviderException("Error in GetUserMetaData ", new Error(ErrorCode.InternalError, exception));
            }
            return UserMetaData;
        }

        /// <summary>
        /// Identity user neing a admin or not
        /// </summary>
        /// <param name="UserItem">UserItem</param>
        /// <returns>true = admin ; false = not admin</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsAdminUser(UserItem UserItem)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Read user's iterator 
        /// </summary>
        /// <param name="ProviderQuery">Items Filter and skipping specification</param>
        /// <returns>Iterator Collection to use items</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<UserItem> Read(ProviderQuery ProviderQuery)
        {
            // Initialize must run before the iterator is handed out, because GetPageData uses the
            // searcher it creates.
            UserIterator userIterator = new UserIterator(this);
            userIterator.Initialize(ProviderQuery);
            return userIterator;
        }

        /// <summary>
        /// Read folder not implemented yet
        /// </summary>
        /// <param name="ProviderSelect">ProviderSelect</param>
        /// <returns>FolderItem</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem ReadFolder(ProviderSelect ProviderSelect)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Read folder poage data not implemented yet
        /// </summary>
        /// <param name="ProviderQuery">Items Filter and skipping specification</param>
        /// <returns>Iterator Collection to use items</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Write User Item not implemented yet
        /// </summary>
        /// <param name="Item">Item to Create/Update</param>
        /// <returns>Created/Updated User Item</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override UserItem Write(UserItem Item)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Write User Items not implemented yet
        /// </summary>
        /// <param name="Items">Items to Create/Update</param>
        /// <returns>Dictionary of Created/Updated User Item withe their ids </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override System.Collections.Generic.Dictionary<string, UserItem> Write(System.Collections.Generic.List<UserItem> Items)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Write Folder Item not implemented yet
        /// </summary>
        /// <param name="Item">Item to Create/Update</param>
        /// <returns>Created/Updated Folder Item</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FolderItem WriteFolder(FolderItem Item)
        {
            throw new System.NotImplementedException();
        }

        #endregion Methods

        /// <summary>
        /// Used to iterates through each page data of users
        /// </summary>
        public class UserIterator : BasePageIterator<UserItem>
        {
            #region Data

            private readonly UserProvider Context;
            private LdapConnection Directory;
            private SearchRequest UserDirectorySearcherObj;
            private int PageSize;

            #endregion Data

            #region Initialization

            /// <summary>
            /// Initializes a new instance of the UserIterator class
            /// </summary>
            /// <param name="Context">User Provider instance</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public UserIterator(UserProvider Context)
            {
                this.Context = Context;
                // The iterator takes the provider's user and authenticator at construction. Later
                // changes to the provider's fields are not seen by it.
                this.UserEmailID = this.Context.UserEmailID;
                this.Authenticator = this.Context.Authenticator;
            }

            #endregion Initialization

            #region Methods

            /// <summary>
            /// Gets the current data iterated by HasNextPage
            /// </summary>
            /// <returns>List of user items</returns>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override List<UserItem> GetPageData()
            {
                // The page size set in Initialize pages the search, and every server page is
                // pulled in turn. One call returns all matching users, which is why HasNextPage
                // always answers false. Each call runs the whole search again.
                InvokeApi<List<SearchResultEntry>> dr = () =>
                {
                    List<SearchResultEntry> Found = new List<SearchResultEntry>();
                    PageResultRequestControl Paging = new PageResultRequestControl(PageSize);
                    this.UserDirectorySearcherObj.Controls.Clear();
                    if (PageSize > 0)
                    {
                        this.UserDirectorySearcherObj.Controls.Add(Paging);
                    }
                    do
                    {
                        SearchResponse Response = (SearchResponse)Directory.SendRequest(this.UserDirectorySearcherObj);
                        Found.AddRange(Response.Entries.Cast<SearchResultEntry>());
                        Paging.Cookie = Response.Controls.OfType<PageResultResponseControl>().FirstOrDefault()?.Cookie;
                    } while (PageSize > 0 && Paging.Cookie != null && Paging.Cookie.Length > 0);
                    return Found;
                };
                List<UserItem> UserItems = new List<UserItem>();
                try
                {
                    foreach (var item in ExchangeHelper.InvokeApiCall(dr, Context))
                    {
                        var directoryEntry = item;
                        var mails = Values(directoryEntry, ExchangeConstant.EmailAddress);
                        for (int i = 0; i < mails.Length; i++)
                        {
                            // Only case-sensitive "SMTP:" values count. An entry with several such
                            // values yields one UserItem per value, all sharing the same directory
                            // entry.
                            if (mails[i] != null && !string.IsNullOrEmpty(mails[i].ToString())
                                                && mails[i].ToString().StartsWith("SMTP:"))
                            {
                                UserItem userItem = new UserItem(mails[i].ToString().Substring(mails[i].ToString().IndexOf(":") + 1,
                                                                                              mails[i].ToString().Length -
                                                                                              (mails[i].ToString().IndexOf(":") + 1)),
                                                                                              directoryEntry);
                                // Value is null when the attribute is absent, so the names are
                                // then null rather than empty.
                                userItem.FirstName = Values(directoryEntry, ExchangeConstant.GivenName).FirstOrDefault();
                                userItem.LastName = Values(directoryEntry, ExchangeConstant.LastName).FirstOrDefault();
                                UserItems.Add(userItem);
                            }
                        }
                        // Clearing the local after each entry does not change the results, since
                        // it is reassigned on the next pass.
                        mails = null;
                    }
                    return UserItems;
                }
                catch (Exception exception)
                {
                    // An error part-way through the enumeration discards the users already
                    // collected, and no partial list is returned.
                    throw new ProviderException("Error getting user page data", new Error(ErrorCode.InternalError, exception));
                }
            }

            /// <summary>
            /// Flag to specify. current data contains more data or not
            /// </summary>
            /// <returns>true = has next data ; false = no next data</returns>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool HasNextPage()
            {
                return false;
            }

            /// <summary>
            /// Initialize the pagination iterator
            /// </summary>
            /// <param name="ProviderQuery">Max Items per page and skipping specification</param>
            /// <returns>true = successfully inited ; false = failed initiation</returns>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override bool Initialize(ProviderQuery ProviderQuery)
            {
                try
                {
                    string PropertyValueCollection;
                    // IncludeSubDomain only chooses a different protocol prefix for the same
                    // ActiveDirectoryIP.
                    if (Authenticator.AuthenticationConfig.ExchangeServer.IncludeSubDomain)
                    {
                        PropertyValueCollection = ExchangeConstant.ProtocolIncludeSubDomain
                        + this.Authenticator.AuthenticationConfig.ExchangeServer.ActiveDirectoryIP;
                    }
                    else
                    {
                        PropertyValueCollection = ExchangeConstant.Protocol
                                                  + this.Authenticator.AuthenticationConfig.ExchangeServer.ActiveDirectoryIP;
                    }
                    // The connection is bound with the admin credentials, so the search runs as the
                    // admin account.
                    string SearchBase;
                    this.Directory = OpenDirectory(PropertyValueCollection, this.Authenticator.AuthenticationConfig.AdminEmailID, this.Authenticator.AuthenticationConfig.Password, out SearchBase);
                    // objectCategory=* requires the attribute to be present, in addition to
                    // objectClass=user.
                    this.UserDirectorySearcherObj = new SearchRequest(SearchBase, "(&(objectCategory=*)(objectClass=user))", SearchScope.Subtree);
                    // Referrals are not followed, so objects held in other naming contexts do not
                    // appear in the results.
                    this.Directory.SessionOptions.ReferralChasing = ReferralChasingOptions.None;
                    // Only these attributes are fetched in the search results, and GetPageData
                    // reads them from there.
                    this.UserDirectorySearcherObj.Attributes.Add(ExchangeConstant.GivenName);
                    this.UserDirectorySearcherObj.Attributes.Add(ExchangeConstant.SamAccountName);
                    this.UserDirectorySearcherObj.Attributes.Add(ExchangeConstant.LastName);
                    this.UserDirectorySearcherObj.Attributes.Add(ExchangeConstant.EmailAddress);
                    // A PageSize of zero turns paging off, and the server's size limit then caps
                    // the result count.
                    this.PageSize = ProviderQuery.PageSize;
                    return true;
                }
                catch (Exception exception)
                {
                    throw new ProviderException("Error initialize user provider iterator", new Error(ErrorCode.InternalError, exception));
                }
            }

            #endregion Methods
        }
    }
}
