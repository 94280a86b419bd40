/*
 * Holds shared settings for the Vault providers: OAuth scope lists for Google Admin Directory
 * read-only access and for eDiscovery with full Cloud Storage control, numeric defaults, and the
 * root folder for downloaded export files.
 */
using System;
using System.Collections.Generic;

namespace PrinoVex.Web.GoogleVault
{
   public static class GoogleVaultConstant
    {
        public const string CertificatePassword = "notasecret";

        public static readonly List<string> ReadUserScopes = new List<string>()
        {
            "https://www.googleapis.com/auth/admin.directory.user.readonly",
            "https://www.googleapis.com/auth/admin.directory.userschema.readonly",
            "https://www.googleapis.com/auth/admin.directory.rolemanagement.readonly"
        };

        public static readonly List<string> GVaultScopes = new List<string>()
        {
            "https://www.googleapis.com/auth/ediscovery",
            "https://www.googleapis.com/auth/devstorage.full_control"
        };

        public const int SleepTimer = 31000;

        public const int DefaultLimit = 2;

        /// <summary>
        /// This is the machine-wide application data folder, not a per-user one. EmailProvider
        /// appends "/&lt;user email&gt;/MAIL" to it when looking for PST archives.
        /// </summary>
        public static readonly string DefaultDownloadPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/PrinoVex/GoogleVaultFiles";
    }
}
