/*
 * Declares the generic list entity and its job for Entity Framework Core, stored in the Resource
 * and ResourceJob tables that other resource kinds also name. Both constructors call the base
 * first and then overwrite Summary using InitializeSiteGenericListWorkLoadSummary, so the list and
 * its job begin with summaries from one initializer. Neither configuration class adds mapping
 * beyond its base.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    [Table("Resource")]
    public class SiteGenericList : Resource
    {
        public SiteGenericList() : base()
        {
            Summary = new WorkLoadSummaryDetails().InitializeSiteGenericListWorkLoadSummary();
        }

        public string AccountInfoIDCSV { get; set; }
    }
    internal class SiteGenericListConfiguration : ResourceConfiguration<SiteGenericList>
    {
        public override void Configure(EntityTypeBuilder<SiteGenericList> modelBuilder)
        {
            base.Configure(modelBuilder);
        }
    }

    [Table("ResourceJob")]
    public class SiteGenericListJob : ResourceJob
    {

        public SiteGenericListJob() : base()
        {
            Summary = new WorkLoadSummaryDetails().InitializeSiteGenericListWorkLoadSummary();
      
        }
    }
    internal class SiteGenericListJobConfiguration : ResourceJobConfiguration<SiteGenericListJob>
    {
        public override void Configure(EntityTypeBuilder<SiteGenericListJob> modelBuilder)
        {
            base.Configure(modelBuilder);
        }
    }
}
