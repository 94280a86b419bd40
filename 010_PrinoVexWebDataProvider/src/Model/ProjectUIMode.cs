using System.Diagnostics.CodeAnalysis;

namespace PrinoVex.Web.DataProvider.Model
{
    /// <summary>
    /// Sequential values; do not combine them.
    /// </summary>
    [System.Flags]
    public enum ProjectUIMode
    {
        Default = 0,
        DataIngestion_MX = 1,
        DataIngestion_Backup = 2,
        DataIngestion_Restore = 3,
    }
}
