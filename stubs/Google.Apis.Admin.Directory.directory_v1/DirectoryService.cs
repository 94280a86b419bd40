// Stand-in for Google.Apis.Admin.Directory.directory_v1, which is not served here. Written from the
// callers in PrinoVex.Web.GoogleVault and PrinoVex.Web.Google (users get, list and insert). Google's
// servers cannot be reached, so
// the directory is a local folder: each user is a folder
//   <PRINOVEX_STANDIN_ROOT>/google/<domain>/users/<local part>/
// holding, if wanted, a user.json in the Directory API's JSON form (primaryEmail, name.givenName,
// name.familyName, isAdmin, suspended). The root defaults to <temp>/prinovex-standin.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Services;
using Newtonsoft.Json;

namespace Google.Apis.Admin.Directory.directory_v1
{
    public class DirectoryService
    {
        public DirectoryService(BaseClientService.Initializer initializer)
        {
            Users = new UsersResource();
        }

        public virtual UsersResource Users { get; }

        /// <summary>The folder that holds the domains of the local directory.</summary>
        internal static string GoogleRoot
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("PRINOVEX_STANDIN_ROOT");
                if (string.IsNullOrEmpty(root))
                    root = Path.Combine(Path.GetTempPath(), "prinovex-standin");
                return Path.Combine(root, "google");
            }
        }

        internal static GoogleApiException Error(HttpStatusCode status, string message)
        {
            return new GoogleApiException("admin", message) { HttpStatusCode = status };
        }
    }

    public class UsersResource
    {
        public virtual GetRequest Get(string userKey)
        {
            return new GetRequest(userKey);
        }

        public virtual ListRequest List()
        {
            return new ListRequest();
        }

        public virtual InsertRequest Insert(User body)
        {
            return new InsertRequest(body);
        }

        /// <summary>Reads the user of a user folder; fields that user.json lacks stay unset.</summary>
        private static User ReadUser(string domain, string folder)
        {
            string file = Path.Combine(folder, "user.json");
            var user = File.Exists(file) ? JsonConvert.DeserializeObject<User>(File.ReadAllText(file)) ?? new User() : new User();
            if (string.IsNullOrEmpty(user.PrimaryEmail))
                user.PrimaryEmail = Path.GetFileName(folder) + "@" + domain;
            return user;
        }

        public class GetRequest
        {
            private readonly string m_UserKey;

            public GetRequest(string userKey)
            {
                m_UserKey = userKey;
            }

            /// <summary>Looks the user up by primary email ("local@domain").</summary>
            public virtual User Execute()
            {
                int at = m_UserKey?.LastIndexOf('@') ?? -1;
                if (at > 0)
                {
                    string domain = m_UserKey.Substring(at + 1).ToLowerInvariant();
                    string folder = Path.Combine(DirectoryService.GoogleRoot, domain, "users", m_UserKey.Substring(0, at).ToLowerInvariant());
                    if (System.IO.Directory.Exists(folder))
                        return ReadUser(domain, folder);
                }
                throw DirectoryService.Error(HttpStatusCode.NotFound, "Resource Not Found: userKey");
            }
        }

        /// <summary>
        /// Adds a user: its folder, and a user.json with its name (the password is not kept). The
        /// domain must be one under the root, the address new.
        /// </summary>
        public class InsertRequest
        {
            private readonly User m_Body;

            public InsertRequest(User body)
            {
                m_Body = body;
            }

            public virtual User Execute()
            {
                string email = m_Body?.PrimaryEmail;
                int at = email?.LastIndexOf('@') ?? -1;
                if (at <= 0 || email.IndexOfAny(new[] { '/', '\\' }) >= 0 || string.IsNullOrEmpty(m_Body.Name?.GivenName) || string.IsNullOrEmpty(m_Body.Name?.FamilyName) || string.IsNullOrEmpty(m_Body.Password))
                    throw DirectoryService.Error(HttpStatusCode.BadRequest, "Invalid Input: a user needs a primary email, a given and family name and a password");
                string domain = Path.Combine(DirectoryService.GoogleRoot, email.Substring(at + 1).ToLowerInvariant());
                if (!System.IO.Directory.Exists(Path.Combine(domain, "users")))
                    throw DirectoryService.Error(HttpStatusCode.BadRequest, "Domain not found.");
                string folder = Path.Combine(domain, "users", email.Substring(0, at).ToLowerInvariant());
                if (System.IO.Directory.Exists(folder))
                    throw DirectoryService.Error(HttpStatusCode.Conflict, "Entity already exists.");
                var user = new User { PrimaryEmail = email, Name = m_Body.Name, IsAdmin = false, Suspended = m_Body.Suspended ?? false };
                System.IO.Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "user.json"), JsonConvert.SerializeObject(user, Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
                return user;
            }
        }

        /// <summary>
        /// Lists the users of the Domain, else of every domain under the root (the one customer of
        /// this machine), ordered by primary email, one page of MaxResults (default 100) at a time.
        /// PageToken is the position of the page's first user. Fields is taken but not applied:
        /// the users come whole.
        /// </summary>
        public class ListRequest
        {
            public virtual string Customer { get; set; }
            public virtual string Domain { get; set; }
            public virtual string Fields { get; set; }
            public virtual int? MaxResults { get; set; }
            public virtual string PageToken { get; set; }
            public virtual SortOrderEnum? SortOrder { get; set; }

            public enum SortOrderEnum
            {
                ASCENDING,
                DESCENDING
            }

            public virtual Users Execute()
            {
                var users = new List<User>();
                if (System.IO.Directory.Exists(DirectoryService.GoogleRoot))
                {
                    foreach (var domainFolder in System.IO.Directory.GetDirectories(DirectoryService.GoogleRoot))
                    {
                        if (!string.IsNullOrEmpty(Domain) && !string.Equals(Path.GetFileName(domainFolder), Domain, StringComparison.OrdinalIgnoreCase))
                            continue;
                        string usersFolder = Path.Combine(domainFolder, "users");
                        if (System.IO.Directory.Exists(usersFolder))
                            users.AddRange(System.IO.Directory.GetDirectories(usersFolder).Select(f => ReadUser(Path.GetFileName(domainFolder), f)));
                    }
                }
                var ordered = users.OrderBy(u => u.PrimaryEmail, StringComparer.OrdinalIgnoreCase).ToList();
                if (SortOrder == SortOrderEnum.DESCENDING)
                    ordered.Reverse();

                int start = 0;
                if (!string.IsNullOrEmpty(PageToken) && !int.TryParse(PageToken, out start))
                    throw DirectoryService.Error(HttpStatusCode.BadRequest, "Invalid Input: pageToken");
                int size = MaxResults ?? 100;
                if (size < 1 || size > 500)
                    throw DirectoryService.Error(HttpStatusCode.BadRequest, "Invalid Input: maxResults");

                var page = ordered.Skip(start).Take(size).ToList();
                return new Users
                {
                    UsersValue = page.Count > 0 ? page : null,
                    NextPageToken = start + size < ordered.Count ? (start + size).ToString() : null
                };
            }
        }
    }
}

namespace Google.Apis.Admin.Directory.directory_v1.Data
{
    public class User
    {
        [JsonProperty("primaryEmail")]
        public virtual string PrimaryEmail { get; set; }

        [JsonProperty("name")]
        public virtual UserName Name { get; set; }

        [JsonProperty("password")]
        public virtual string Password { get; set; }

        [JsonProperty("isAdmin")]
        public virtual bool? IsAdmin { get; set; }

        [JsonProperty("suspended")]
        public virtual bool? Suspended { get; set; }
    }

    public class UserName
    {
        [JsonProperty("givenName")]
        public virtual string GivenName { get; set; }

        [JsonProperty("familyName")]
        public virtual string FamilyName { get; set; }
    }

    /// <summary>One page of a users list.</summary>
    public class Users
    {
        [JsonProperty("users")]
        public virtual IList<User> UsersValue { get; set; }

        [JsonProperty("nextPageToken")]
        public virtual string NextPageToken { get; set; }
    }
}
