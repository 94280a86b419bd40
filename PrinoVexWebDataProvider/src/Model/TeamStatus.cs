using System.Diagnostics.CodeAnalysis;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.DataProvider.Model
{
    /// <summary>
    /// Real bit flags; None is 0.
    /// </summary>
    [System.Flags]
    public enum TeamStatus
    {
        None = 0,

        InMigration = 1 << 0,

        MigrationCompleted = 1 << 1,

        // Named as the execution service and handler name them; no member above means these.
        Skipped = 1 << 2,

        SkippedAndHide = 1 << 3
    }
}
