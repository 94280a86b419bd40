using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrinoVex.Web.Common
{
    /// <summary>
    /// How a provider signs in for a project: built with the Set methods, each of which returns
    /// the config, stored as JSON with the project and copied by a JSON round trip.
    /// </summary>
    public class AuthenticationConfig
    {
        [JsonProperty, JsonConverter(typeof(StringEnumConverter))]
        public AuthenticationType AuthenticationType { get; private set; }
        [JsonProperty, JsonConverter(typeof(StringEnumConverter))]
        public AuthenticationMode AuthenticationMode { get; private set; }
        [JsonProperty]
        public string UserID { get; private set; }
        [JsonProperty]
        public string Password { get; private set; }
        [JsonProperty]
        public string AdminEmailID { get; private set; }
        [JsonProperty]
        public bool IsAdminUser { get; private set; }
        public bool IsLiveMailbox { get; set; }
        [JsonProperty]
        public string ServerUrl { get; private set; }
        [JsonProperty]
        public string LoginAuthority { get; private set; }
        [JsonProperty]
        public string DomainName { get; private set; }
        public string WorkSpaceName { get; set; }
        public string ApplicationName { get; set; }
        [JsonProperty]
        public List<string> Scope { get; private set; } = new List<string>();
        [JsonProperty]
        public List<string> SelectedWorkloads { get; private set; } = new List<string>();
        [JsonProperty]
        public ServiceAccount ServiceAccount { get; private set; }
        [JsonProperty]
        public FileSystemConfig FileSystem { get; private set; }
        public ExchangeServerConfig ExchangeServer { get; set; }
        public OAuthConfig OAuth { get; set; }
        [JsonProperty]
        public IMAPConfig IMAP { get; private set; }
        public MailXaminer MailXaminer { get; set; }

        public AuthenticationConfig()
        {
        }

        public AuthenticationConfig(AuthenticationType AuthenticationType)
        {
            this.AuthenticationType = AuthenticationType;
        }

        public AuthenticationConfig SetAuthenticationMode(AuthenticationMode AuthenticationMode)
        {
            this.AuthenticationMode = AuthenticationMode;
            return this;
        }

        public AuthenticationConfig SetUserID(string UserID)
        {
            this.UserID = UserID;
            return this;
        }

        public AuthenticationConfig SetPassword(string Password)
        {
            this.Password = Password;
            return this;
        }

        public AuthenticationConfig SetAdminID(string AdminEmailID)
        {
            this.AdminEmailID = AdminEmailID;
            return this;
        }

        public AuthenticationConfig SetIsAdminUser(bool IsAdminUser)
        {
            this.IsAdminUser = IsAdminUser;
            return this;
        }

        public AuthenticationConfig SetServerUrl(string ServerUrl)
        {
            this.ServerUrl = ServerUrl;
            return this;
        }

        public AuthenticationConfig SetLoginAuthority(string LoginAuthority)
        {
            this.LoginAuthority = LoginAuthority;
            return this;
        }

        public AuthenticationConfig SetDomainName(string DomainName)
        {
            this.DomainName = DomainName;
            return this;
        }

        public AuthenticationConfig SetScope(string[] Scope)
        {
            this.Scope = Scope?.ToList() ?? new List<string>();
            return this;
        }

        /// <summary>
        /// Empty slots of the array (workloads not selected) are dropped.
        /// </summary>
        public AuthenticationConfig SetSelectedWorkloads(string[] SelectedWorkloads)
        {
            this.SelectedWorkloads = SelectedWorkloads?.Where(x => !string.IsNullOrEmpty(x)).ToList() ?? new List<string>();
            return this;
        }

        public AuthenticationConfig SetServiceAccount(ServiceAccount ServiceAccount)
        {
            this.ServiceAccount = ServiceAccount;
            return this;
        }

        public AuthenticationConfig SetFileSystem(FileSystemConfig FileSystem)
        {
            this.FileSystem = FileSystem;
            return this;
        }

        public AuthenticationConfig SetIMAP(IMAPConfig IMAP)
        {
            this.IMAP = IMAP;
            return this;
        }

        /// <summary>
        /// Brings the sign-in user in line with the admin account: a config that names an admin
        /// and no user signs in as the admin.
        /// </summary>
        public AuthenticationConfig Sync()
        {
            if (string.IsNullOrEmpty(UserID) && !string.IsNullOrEmpty(AdminEmailID))
                UserID = AdminEmailID;
            return this;
        }

        public AuthenticationConfig Build()
        {
            return this;
        }

        public string SerializeToJSonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static AuthenticationConfig DeserializeFromJSonString(string JSonString)
        {
            return JsonConvert.DeserializeObject<AuthenticationConfig>(JSonString);
        }
    }

    public class CertificateFile
    {
        public string Name { get; set; }
        /// <summary>
        /// The certificate file, base64.
        /// </summary>
        public string Content { get; set; }
        public string Password { get; set; }

        public byte[] GetBytes()
        {
            return string.IsNullOrEmpty(Content) ? new byte[0] : Convert.FromBase64String(Content);
        }
    }

    public class ServiceAccount
    {
        public string ServiceAccountID { get; set; }
        public CertificateFile CertificateFile { get; set; }
    }

    public class FileSystemConfig
    {
        public string FolderPath { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// Size in gigabytes at which a data file written is split.
        /// </summary>
        public long FileSize { get; set; }
    }

    /// <summary>
    /// The providers switch on the names of these members.
    /// </summary>
    public enum ExchangeServerVersion
    {
        EXCHANGE2007,
        EXCHANGE2010,
        EXCHANGE2013,
        EXCHANGE2016,
        EXCHANGE2019
    }

    public class ExchangeServerConfig
    {
        public string ServerIP { get; set; }
        public string ActiveDirectoryIP { get; set; }
        public bool IncludeSubDomain { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public ExchangeServerVersion ExchangeServerVersion { get; set; }
    }

    public class OAuthConfig
    {
        public string ClientID { get; set; }
        public string Secretkey { get; set; }
        public string TokenPath { get; set; }
    }

    public class IMAPConfig
    {
        public string Url { get; set; }
        public int Port { get; set; }
    }

    /// <summary>
    /// The case server and the case that an Elasticsearch destination loads into.
    /// </summary>
    public class MailXaminer
    {
        public string MailXaminerServerUrl { get; set; }
        public string DataIngestionUrl { get; set; }
        public long CaseID { get; set; }
        public int DataLoadPluginID { get; set; }
        public string LoadSettings { get; set; }
        public string AssignedDomain { get; set; }
    }
}
