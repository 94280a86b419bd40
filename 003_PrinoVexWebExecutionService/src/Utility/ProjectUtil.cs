/*
 * Two project helpers. One checks the project's workload options and says whether every selected
 * option that requires a permission on the given side has passed validation. The other picks a
 * report title from the project's UI mode.
 */
using System.Runtime.CompilerServices;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;

namespace PrinoVex.Web.ExecutionService.Utility
{
    public static class ProjectUtil
    {
        /// <summary>
        /// Returns false at the first default or marked option whose permission on the chosen side
        /// is required and either not yet validated or validated as false; otherwise returns true.
        /// For example, a marked option with SourcePermission required, validated and false gives
        /// false when IsSource is true. Options that are not selected, or not required, never
        /// block. Every public property of WorkLoadOptions is cast to WorkLoadOption and read, so
        /// each must be of that type and non-null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsPlatformValidationDone(Project Project, bool IsSource)
        {
            foreach (var pwol in Project.WorkLoadOptions.GetType().GetProperties())
            {
                WorkLoadOption wol = (WorkLoadOption)pwol.GetValue(Project.WorkLoadOptions);
                if (IsSource)
                {
                    if ((wol.IsDefault || wol.MarkedForExecution) && wol.SourcePermission.IsRequired)
                    {
                        if (!wol.SourcePermission.IsValidationDone)
                            return false;
                        if (!wol.SourcePermission.Value)
                            return false;
                    }
                }
                else
                {
                    if (wol.IsDefault || wol.MarkedForExecution)
                    {
                        if (wol.DestinationPermission.IsRequired)
                        {
                            if (!wol.DestinationPermission.IsValidationDone)
                                return false;
                            if (!wol.DestinationPermission.Value)
                                return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Three UI modes have fixed titles; any other mode falls back to the name of ProjectMode,
        /// not of ProjectUIMode.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetReportName(Project Project)
        {
            string ReportName = "";
            switch (Project.ProjectUIMode)
            {
                case ProjectUIMode.Default:
                    {
                        ReportName = "Project Performance Report";
                        break;
                    }
                case ProjectUIMode.MigrationAcitivityMode:
                    {
                        ReportName = "Project Migration Performance Report";
                        break;
                    }
                case ProjectUIMode.UserOfExcellenceReport:
                    {
                        ReportName = "User Of Excellence Report";
                        break;
                    }
                default:
                    {
                        ReportName = Project.ProjectMode.ToString();
                        break;
                    }
            }
            return ReportName;
        }
    }
}
