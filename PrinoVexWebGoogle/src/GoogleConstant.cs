using System.Collections.Generic;

namespace PrinoVex.Web.Google
{
    public static class GoogleConstant
    {
        public const string CertificatePassword = "notasecret";

        public const string FolderMimeType = "application/vnd.google-apps.folder";

        /// <summary>
        /// The contact group every contact of a user belongs to.
        /// </summary>
        public const string MyContactsGroup = "contactGroups/myContacts";

        /// <summary>
        /// The contact fields read and written.
        /// </summary>
        public const string PersonFields = "addresses,biographies,birthdays,emailAddresses,events,fileAses,imClients,memberships,names,nicknames,organizations,phoneNumbers,relations,sipAddresses,urls,userDefined";

        public static readonly List<string> ReadUserScopes = new List<string>()
        {
            "https://www.googleapis.com/auth/admin.directory.user"
        };

        /// <summary>
        /// Scopes of the mailbox, drive, calendars and contacts of the user a service account acts for.
        /// </summary>
        public static readonly List<string> WorkspaceScopes = new List<string>()
        {
            "https://mail.google.com/",
            "https://www.googleapis.com/auth/drive",
            "https://www.googleapis.com/auth/calendar",
            "https://www.googleapis.com/auth/contacts"
        };
    }
}
