/*
 * Defines an Entity Framework Core entity mapped to the "Schedule" table. It describes a recurring
 * job for a Project: its name, job type, schedule type, standard job name, target resource and
 * interval, whether it is enabled, and the runs recorded for it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    [Table("Schedule")]
    public class Schedule : BaseEntity
    {
        public Project Project { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// StringEnumConverter makes Newtonsoft.Json write this enum as its member name instead of
        /// a number and read names back. The next three enum properties use the same attribute.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ScheduleJobType JobType { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ScheduleType ScheduleType { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public StandardJobName JobName { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Common.ResourceName ResourceName { get; set; }
        public bool IsEnabled { get; set; }
        public ScheduleInterval ScheduleInterval { get; set; }
        /// <summary>
        /// This list has no initializer, so it stays null until it is assigned or loaded.
        /// </summary>
        public List<ScheduleRun> ScheduleRuns { get; set; }
    }
}
