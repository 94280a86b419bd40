using System.Diagnostics.CodeAnalysis;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.DataProvider.Model
{
    /// <summary>
    /// The values run from 1 to 15, so 0 is not a provider, and combining them with | gives another
    /// member's value.
    /// </summary>
    [System.Flags]
    public enum ProviderType
    {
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
        [EnumString("DownloadMBOX")]
        Download_MBOX = 15
    }
}
