/*
 * Standard jobs a project runs, numbered explicitly from 0 to 12, each with a lower-case display
 * label through EnumString. Fixed numbers let members be reordered without changing any job's
 * value.
 */
using System.Diagnostics.CodeAnalysis;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.DataProvider.Model
{
    [System.Flags]
    public enum StandardJobName
    {
        /// <summary>
        /// Being 0, this is also the value of an unset StandardJobName.
        /// </summary>
        [EnumString("fetch source resources")]
        FetchSourceResources = 0,
        [EnumString("import resources")]
        ImportResourceMappings = 1,
        [EnumString("validate resources")]
        ValidateResources = 2,
        /// <summary>
        /// StartExecution displays as "migrate".
        /// </summary>
        [EnumString("migrate")]
        StartExecution = 3,
        [EnumString("stop execution")]
        StopExecution = 4,
        [EnumString("generate detailed report")]
        GenerateDetailedReport = 5,
        [EnumString("creates resource")]
        CreateResources = 6,
        /// <summary>
        /// MarkMigrationCompleted displays as "completes the open resource".
        /// </summary>
        [EnumString("completes the open resource")]
        MarkMigrationCompleted = 7,
        // Named as the execution service and handler name them; no member above means these.
        [EnumString("discover user data space")]
        DiscoverUserDataSpace = 8,
        [EnumString("validate migration")]
        ValidateMigration = 9,
        [EnumString("delete partial sharepoint sites")]
        DeleteSharePointPartialSites = 10,
        [EnumString("back up dirty items")]
        BackupDirtyItems = 11,
        [EnumString("delete dirty items")]
        DeleteDirtyItems = 12
    }
}
