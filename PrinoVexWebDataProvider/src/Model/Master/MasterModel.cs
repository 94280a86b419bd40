/*
 * Defines the master entity types. ResourceJob is one run for a resource, stored in the
 * ResourceJob table with its period, status and work summary. Its generic configuration class is
 * partial. Resources holds one collection object for each of four resource kinds.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Web.DataProvider.Model.Master.Views;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    [Table("ResourceJob")]
    public class ResourceJob : BaseEntity
    {
        public string EmailID { get; set; }
        public ExecutionType JobType { get; set; }
        public ExecutionStatus OverallStatus { get; set; }
        public DateTime ProcessStartedOn { get; set; }
        public DateTime ProcessCompletedOn { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public long ProjectJobID { get; set; }
        public long ResourceID { get; set; }
        public WorkLoadSummaryDetails Summary { get; set; }

        public ResourceJob() : base()
        {
            // New jobs start as Pending. EF Core sets properties after construction, so a loaded
            // row keeps its stored status.
            OverallStatus = ExecutionStatus.Pending;            
        }
    }

    internal partial class ResourceJobConfiguration<TResourceJob> : IEntityTypeConfiguration<TResourceJob> where TResourceJob : ResourceJob
    {
        public ResourceJobConfiguration()
        {
        }
    }

    public class Resources
    {
        public UserResource Users { get; set; }
        public TeamResource Teams { get; set; }
        public GroupResource Groups { get; set; }
        public SiteResource Sites { get; set; }
        /// <summary>
        /// All four collections are created here, so none of them is null after construction.
        /// </summary>
        public Resources()
        {
            Users = new UserResource();
            Teams = new TeamResource();
            Groups = new GroupResource();
            Sites = new SiteResource();
        }
    }
}
