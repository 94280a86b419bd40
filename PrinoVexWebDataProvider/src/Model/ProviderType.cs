/*
 * Defines the provider kinds as fixed integer values and tags each with an EnumString attribute
 * whose string can differ from the member name, so code that works with the strings and code that
 * works with the names see different keys.
 */
using System.Diagnostics.CodeAnalysis;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.DataProvider.Model
{
    /// <summary>
    /// The values run from 1 to 34, so 0 is not a provider, and combining them with | gives another
    /// member's value.
    /// </summary>
    [System.Flags]
    public enum ProviderType
    {
        /// <summary>
        /// The Google_ and Microsoft_ prefixes are in the member names only; the attribute strings
        /// drop them, so string matching uses GSuite, not Google_GSuite.
        /// </summary>
        [EnumString("GSuite")]
        Google_GSuite = 1,
        [EnumString("Office365")]
        Microsoft_Office365 = 2,
        [EnumString("ExchangeServer")]
        Microsoft_Exchange = 3,
        [EnumString("IMAP")]
        IMAP = 4,
        [EnumString("GoogleVault")]
        Google_GVault = 5,
        /// <summary>
        /// The string here is Outlook, not PST, so a lookup by string and a lookup by member name
        /// use different keys for this value.
        /// </summary>
        [EnumString("Outlook")]
        PST = 6,
        [EnumString("MBOX")]
        MBOX = 7,
        [EnumString("LotusNotes")]
        IBM_LotusNotes = 8,
        [EnumString("Office365Archive")]
        Microsoft_Office365_Archive = 9,
        [EnumString("FileSystem")]
        FileSystem = 10,
        [EnumString("Elasticsearch")]
        Elasticsearch = 11,
        [EnumString("EML")]
        EML = 12,
        [EnumString("MSG")]
        MSG = 13,
        [EnumString("PDF")]
        PDF = 14,
        /// <summary>
        /// The member name has an underscore that the string DownloadMBOX does not.
        /// </summary>
        [EnumString("DownloadMBOX")]
        Download_MBOX = 15,
        // Named as the execution service and handler name them; no member above means these.
        [EnumString("OneDrive")]
        OneDrive = 16,
        [EnumString("GoogleDrive")]
        GoogleDrive = 17,
        [EnumString("VeritasSourceServer")]
        VeritasSourceServer = 18,
        [EnumString("EnCaseSourceServer")]
        EnCaseSourceServer = 19,
        [EnumString("EDiscoverySharePoint")]
        EDiscoverySharePoint = 20,
        [EnumString("PublicFolder")]
        PublicFolder = 21,
        [EnumString("LotusNotesShell")]
        LotusNotesShell = 22,
        [EnumString("Monitored")]
        Monitored = 23,
        [EnumString("AmazonS3")]
        AmazonS3 = 24,
        [EnumString("OpenText")]
        OpenText = 25,
        /// <summary>
        /// The string keeps the member name's exact spelling, OneDirve_GCCH, so string matches need
        /// that spelling.
        /// </summary>
        [EnumString("OneDirve_GCCH")]
        OneDirve_GCCH = 26,
        [EnumString("Dropbox")]
        Dropbox = 27,
        [EnumString("GenericS3")]
        GenericS3 = 28,
        [EnumString("Box")]
        Box = 29,
        [EnumString("ExchangeAdminAPI")]
        ExchangeAdminAPI = 30,
        [EnumString("PROJWebDated")]
        PROJWebDated = 31,
        [EnumString("ImageStreamRegistry")]
        ImageStreamRegistry = 32,
        [EnumString("SharePointOnlineProvider")]
        SharePointOnlineProvider = 33,
        /// <summary>
        /// At 34 this is the highest value; a member added after it without an explicit value would
        /// get 35.
        /// </summary>
        [EnumString("TeamProvider")]
        TeamProvider = 34
    }
}
