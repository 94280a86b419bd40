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
        // Named as the execution service and handler name them; no member above means these.
        Copy = 6,
        TenantMigration = 7,
        MigrationWithoutPermission = 8,
        MigrationAssessment = 9,
        DLPAssessment = 10,
        ScanOnlyTargetComparison = 11,
        ExecutiveDashboard = 12,
        SharePointToTeam = 13,
        CloudImport = 14,
        ExportDev = 15,
        ExportPro = 16,
        ExportCorporate = 17,
    }
}
