/*
 * Holds the settings for one workload: whether it is default or marked to run, an optional date
 * window, and source and destination permissions with their mapping flags.
 */
using PrinoVex.Web.Common;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    public class WorkLoadOption
    {
        public bool IsDefault { get; set; }
        public bool MarkedForExecution { get; set; }
        public bool ApplyDateFilter { get; set; }
        public bool UseDateFilterStrictly { get; set; }
        public DateTime StartDate { get; set; }
        [NotMapped]
        private DateTime _endDate;
        public DateTime EndDate
        {
            get { return _endDate; }
            // Only the day is kept and the time is forced to 23:59:59, so 09:30 on any day becomes
            // 23:59:59 that day and the whole last day stays in the window.
            set { _endDate = new DateTime(value.Year, value.Month, value.Day, 23, 59, 59); }
        }

        public ApiPermission SourcePermission { get; set; }
        public ApiPermission DestinationPermission { get; set; }
        public bool MigratePermissions { get; set; }
        public bool UseGroupMapping { get; set; }

        public WorkLoadOption()
        {
            StartDate = new DateTime(1990, 1, 1);
        }
    }
}
