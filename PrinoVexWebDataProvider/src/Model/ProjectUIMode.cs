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
        // Named as the execution service and handler name them; no member above means these.
        REVIEW = 4,
        Advanced = 5,
        MigrationAcitivityMode = 6,
        UserOfExcellenceReport = 7,
        SamanageSSAPI = 8,
        SamanageRPA = 9,
        SamanageRPAPST = 10,
    }
}
