using System.Diagnostics.CodeAnalysis;

namespace PrinoVex.Web.DataProvider.Model
{
    /// <summary>
    /// Sequential values despite Flags; treat them as single choices, not combinations.
    /// </summary>
    [System.Flags]
    public enum ProjectMode
    {
        Migration = 0,
        Backup = 1,
        Restore = 2,
        GVaultDownloader = 3,
        Export = 4,
        Import = 5,
    }
}
