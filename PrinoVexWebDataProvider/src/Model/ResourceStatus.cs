/*
 * Display states for a resource and for its validation. ResourceStatus members take implicit
 * values from 0 upward in declaration order, each paired with a label through EnumString.
 * ResourceValidationStatus has no labels.
 */
using System.Diagnostics.CodeAnalysis;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.Resource;

namespace PrinoVex.Web.DataProvider.Model
{
    /// <summary>
    /// Values are implicit, so inserting a member shifts every later number. For example, Updated
    /// is now 8 and TeamMember is 14, which matters wherever these numbers are stored.
    /// </summary>
    public enum ResourceStatus
    {
        /// <summary>
        /// None is 0, the default, and shows as N/A.
        /// </summary>
        [EnumString("N/A")]
        None,

        [EnumString("Disabled")]
        Disabled,

        [EnumString("Already Exist")]
        AlreadyExsist,

        [EnumString("Creation Successful")]
        CreationSucessful,

        [EnumString("Creation Failed")]
        CreationFailed,

        [EnumString("In Migration Mode")]
        InMigrationMode,

        [EnumString("Migration Mode Completed")]
        MigrationCompleted,

        // Named as the execution service and handler name them; no member above means these.
        [EnumString("Created With Channels")]
        ExecutedTeamWithChannel,

        [EnumString("Updated")]
        Updated,

        [EnumString("Provisioning")]
        Provision,

        [EnumString("Skipped")]
        Skipped,

        [EnumString("Skipped And Hidden")]
        SkippedAndHide,

        [EnumString("Migrating")]
        Migrating,

        [EnumString("Not Migrated")]
        Unmigrated,

        [EnumString("Team Member")]
        TeamMember
    }

    /// <summary>
    /// None is 0, Successfull 1, Failed 2.
    /// </summary>
    public enum ResourceValidationStatus
    {
        None,

        Successfull,

        Failed
    }
}
