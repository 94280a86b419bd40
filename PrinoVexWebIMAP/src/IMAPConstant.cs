using System.Runtime.CompilerServices;
using Chilkat;

namespace PrinoVex.Web.IMAP
{
    /// <summary>
    /// The constants used by IMAP API and protocol
    /// </summary>
    public static class IMAPConstant
    {
        /// <summary>
        /// Chunk size to read
        /// </summary>
        public static int ReadChunkSize = 1024000;

        /// <summary>
        /// Receive timeout setting for IMAP
        /// </summary>
        public static int ReceiveTimeout = 120000;

        /// <summary>
        /// Read timeout setting for IMAP
        /// </summary>
        public static int ReadTimeout = 120000;

        /// <summary>
        /// IMAP Server hostname
        /// </summary>
        public static string ImapHostName = null;

        /// <summary>
        /// IMAP port
        /// </summary>
        public static int ImapPort = 0;

        /// <summary>
        /// The search terms carry their own spacing so they can be joined directly. SentSince opens
        /// the criteria and has no leading space, while SentBefore, Since and Before start with
        /// one. For example, SentSince + "01-Jan-2020" + SentBefore + "01-Feb-2020" gives
        /// "SENTSINCE 01-Jan-2020 SENTBEFORE 01-Feb-2020".
        /// </summary>
        public const string SentSince = "SENTSINCE ";
        /// <summary>
        /// IMAP constant term for Sent before
        /// </summary>
        public const string SentBefore = " SENTBEFORE ";

        /// <summary>
        /// IMAP constant term for search
        /// </summary>
        public const string Search = "SEARCH";

        /// <summary>
        /// IMAP constant term for since
        /// </summary>
        public const string Since = " SINCE ";

        /// <summary>
        /// IMAP constant term for before
        /// </summary>
        public const string Before = " BEFORE ";

        /// <summary>
        /// IMAP constant term for UID
        /// </summary>
        public const string UID = "UID ";

        /// <summary>
        /// Constant term for seen status
        /// </summary>
        public const string SEEN = "SEEN";

        /// <summary>
        /// Constant term for unseen
        /// </summary>
        public const string UNSEEN = "UNSEEN";

        /// <summary>
        /// Constant term for Seen status
        /// </summary>
        public const string SeenStatus = "ckx-imap-seen";

        /// <summary>
        /// Constatn term for Message ID
        /// </summary>
        public const string Message_ID = "Message-ID";

        /// <summary>
        /// Constant term for header
        /// </summary>
        public const string Header = "HEADER";

        /// <summary>
        /// Constant value of gmail hostname
        /// </summary>
        public const string GmailHostname = "imap.gmail.com";

        /// <summary>
        /// Constant value of zoho hostname
        /// </summary>
        public const string ZohoHostname1 = "imap.zoho.in";

        /// <summary>
        /// Other constant values of zoho hostname
        /// </summary>
        public const string ZohoHostname2 = "imappro.zoho.com";

        /// <summary>
        /// Constant value of icloud hostname
        /// </summary>
        public const string IcloudHostname = "imap.mail.me.com";

        /// <summary>
        /// Constant value of yahoo hostname
        /// </summary>
        public const string YahooHostname = "imap.mail.yahoo.com";

        /// <summary>
        /// constant value of office365 hostname
        /// </summary>
        public const string Office365Hostname = "outlook.office365.com";

        /// <summary>
        /// Constant value of hotmail hostname
        /// </summary>
        public const string HotmailHostname = "imap-mail.outlook.com";

        /// <summary>
        /// Outlook hostname
        /// </summary>
        public const string OutlookHostname = "imap-mail.outlook.com";

        /// <summary>
        /// Constatn value of aol hostname
        /// </summary>
        public const string AOLHostname = "imap.aol.com";

        /// <summary>
        /// Gmail all mail constant folder
        /// </summary>
        public const string GmailAllMail = @"[Gmail]/All Mail";

        /// <summary>
        /// Gmail chats constant folder
        /// </summary>
        public const string GmailChats = @"[Gmail]/All Mail";

        /// <summary>
        /// Gmail trash constant folder
        /// </summary>
        public const string GmailTrash = @"[Gmail]/Trash";

        /// <summary>
        /// Constant for gmail string
        /// </summary>
        public const string GmailName = "[Gmail]";

        /// <summary>
        /// Constant term for trash
        /// </summary>
        public const string Trash = "Trash";

        /// <summary>
        /// Constant term for deletedmessages
        /// </summary>
        public const string DeletedMessages = "Deleted Messages";

        /// <summary>
        /// Constant term for Arrive
        /// </summary>
        public const string Archive = "Archive";

        /// <summary>
        /// Alternate constant term for Archive
        /// </summary>
        public const string _Archive = "_Archive";

        /// <summary>
        /// Constant value for deleteditems
        /// </summary>
        public const string DeletedItems = "Deleted Items";

        /// <summary>
        /// Constant value for deleted
        /// </summary>
        public const string Deleted = "Deleted";

        /// <summary>
        /// Constant message for chilkat license to fail
        /// </summary>
        public const string LicenseValidationFailed = "Chilkat License Validation failed";

        /// <summary>
        /// Constant message for chilkat licensing 
        /// </summary>
        public const string LicenseError1 = "Auto-unlocking for trial mode...";

        /// <summary>
        /// Constatn message for chilkat licensing
        /// </summary>
        public const string LicenseError2 = "Trial Expired";
        /// <summary>
        /// Constant message for chilkat licensing
        /// </summary>
        public const string LicenseError3 = "Component successfully unlocked using trial key";
        /// <summary>
        /// InvokeApiCall tests exception messages against the literal text "Chilkat License
        /// Validation failed", not against these constants. Editing a value here does not change
        /// that check.
        /// </summary>
        public const string LicenseError4 = "Auto unlock for 30-day trial";
    }
}
