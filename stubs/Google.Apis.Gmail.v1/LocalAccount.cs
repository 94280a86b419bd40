// Part of the stand-ins for the unserved Google API clients (Gmail, Calendar, Drive, People; this
// file is compiled into each of them), not of Google's clients. Google's servers cannot be reached,
// so each user's data is a folder:
//   <PRINOVEX_STANDIN_ROOT>/google/<domain>/users/<local part>/
// (the root defaults to <temp>/prinovex-standin), the same folder the Admin Directory stand-in
// lists. The signed-in user is the one the service-account credential impersonates.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Google.Apis
{
    internal static class LocalAccount
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Formatting = Formatting.Indented
        };

        public static string GoogleRoot
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("PRINOVEX_STANDIN_ROOT");
                if (string.IsNullOrEmpty(root))
                    root = Path.Combine(Path.GetTempPath(), "prinovex-standin");
                return Path.Combine(root, "google");
            }
        }

        /// <summary>The folder of the user "local@domain", which must exist.</summary>
        public static string UserFolder(string service, string email)
        {
            int at = email?.LastIndexOf('@') ?? -1;
            string folder = at <= 0 ? null
                : Path.Combine(GoogleRoot, email.Substring(at + 1).ToLowerInvariant(), "users", email.Substring(0, at).ToLowerInvariant());
            if (folder == null || !Directory.Exists(folder))
                throw Error(service, HttpStatusCode.NotFound, "No user " + email + " in the domain.");
            return folder;
        }

        /// <summary>
        /// The user the service's credential acts for: the user a service-account credential
        /// impersonates. Other credentials name no user here, so the call is refused.
        /// </summary>
        public static string SignedInUser(string service, BaseClientService.Initializer initializer)
        {
            string user = (initializer?.HttpClientInitializer as ServiceAccountCredential)?.User;
            if (string.IsNullOrEmpty(user))
                throw Error(service, HttpStatusCode.Unauthorized, "The credential names no user (a service account acting for a user is needed).");
            return user;
        }

        public static string NewId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 16);
        }

        public static T Read<T>(string file)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(file), Settings);
        }

        /// <summary>A copy of a request body, so that what is kept is not the caller's object.</summary>
        public static T Copy<T>(T value)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value, Settings), Settings);
        }

        public static void Write(string file, object value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonConvert.SerializeObject(value, Settings));
        }

        /// <summary>One page of a list; the page token is the position of the page's first item.</summary>
        public static IList<T> Page<T>(string service, IList<T> items, int? pageSize, int defaultSize, string pageToken, out string nextPageToken)
        {
            int start = 0;
            if (!string.IsNullOrEmpty(pageToken) && (!int.TryParse(pageToken, out start) || start < 0))
                throw Error(service, HttpStatusCode.BadRequest, "Invalid page token.");
            int size = pageSize ?? defaultSize;
            if (size < 1)
                throw Error(service, HttpStatusCode.BadRequest, "Invalid page size.");
            nextPageToken = start + size < items.Count ? (start + size).ToString() : null;
            return items.Skip(start).Take(size).ToList();
        }

        public static GoogleApiException Error(string service, HttpStatusCode status, string message)
        {
            return new GoogleApiException(service, message) { HttpStatusCode = status };
        }
    }
}
