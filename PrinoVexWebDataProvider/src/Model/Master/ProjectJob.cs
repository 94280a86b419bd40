/*
 * Defines an Entity Framework Core entity mapped to the "ProjectJob" table. It records one run of
 * work for a project: the From/To range, the execution status, start and completion times, and a
 * HandlerContext.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using PrinoVex.Web.Common;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    [Table("ProjectJob")]
    public class ProjectJob : BaseEntity
    {
        /// <summary>
        /// From and To are plain non-nullable DateTime values, so an unset value stays at
        /// DateTime.MinValue.
        /// </summary>
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public ExecutionStatus Status { get; set; }
        [ForeignKey("Project")]
        public long ProjectID { get; set; }
        /// <summary>
        /// StartedOn and CompletedOn are non-nullable, so a job that has not started or finished
        /// keeps DateTime.MinValue.
        /// </summary>
        public DateTime StartedOn { get; set; }
        public DateTime CompletedOn { get; set; }
        public HandlerContext HandlerContext { get; set; }
    }

    public partial class ProjectJobConfiguration : IEntityTypeConfiguration<ProjectJob>
    {
    }


}
