/*
 * Holds the site side of the model. SiteResource and SiteWorkLoadOptions describe the selectable
 * document-library and generic-list work loads, while Site and SiteJob are Entity Framework Core
 * entities in the Resource and ResourceJob tables. Site trims its URLs on assignment and fills its
 * work-load options and summary at construction, while SiteJob fills only the summary. The
 * configuration classes defer entirely to their bases.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    public class SiteResource : ResourceOptionBase
    {
        public SiteResource()
        {
            WorkLoadOptions = new SiteWorkLoadOptions();
        }
    }

    public class SiteWorkLoadOptions
    {
        public WorkLoadOption SiteDocumentLibrary { get; set; }
        public WorkLoadOption SiteGenericList { get; set; }

        public SiteWorkLoadOptions()
        {
            SiteDocumentLibrary = new WorkLoadOption()
            {
                SourcePermission = new PrinoVex.Web.Common.ApiPermission(),
                DestinationPermission = new PrinoVex.Web.Common.ApiPermission()
            };
            SiteGenericList = new WorkLoadOption()
            {
                SourcePermission = new PrinoVex.Web.Common.ApiPermission(),
                DestinationPermission = new PrinoVex.Web.Common.ApiPermission()
            };
        }
    }

    [Table("Resource")]
    public class Site : Resource
    {
        private string sourceUrl;
        private string destinationUrl;

        public string SourceUrl
        {
            get => sourceUrl;
            // Non-empty values are trimmed, so " abc " is stored as "abc" and "   " becomes empty.
            // Null and empty pass through unchanged, so the property can read null despite the
            // constructor's empty start.
            set => sourceUrl = !string.IsNullOrEmpty(value) ? value.Trim() : value;
        }
        public string DestinationUrl
        {
            get => destinationUrl;
            set => destinationUrl = !string.IsNullOrEmpty(value) ? value.Trim() : value;
        }

        public Site() : base()
        {
            // The fields are set directly, bypassing the trimming setters, so a new Site starts
            // with empty strings rather than null.
            sourceUrl = string.Empty;
            destinationUrl = string.Empty;
            // This uses the WorkLoadOptions type built by InitializeSiteWorkload, not the
            // SiteWorkLoadOptions class used by SiteResource.
            WorkLoadOptions = new WorkLoadOptions().InitializeSiteWorkload();
            Summary = new WorkLoadSummaryDetails().InitalizeSitesWorkloadSummary();
        }
    }

    internal class SiteConfiguration : ResourceConfiguration<Site>
    {
        public override void Configure(EntityTypeBuilder<Site> modelBuilder)
        {
            base.Configure(modelBuilder);
        }
    }

    [Table("ResourceJob")]
    public class SiteJob : ResourceJob
    {

        public SiteJob() : base()
        {
            Summary = new WorkLoadSummaryDetails().InitalizeSitesWorkloadSummary();
        }
    }
    internal class SiteJobConfiguration : ResourceJobConfiguration<SiteJob>
    {
        public override void Configure(EntityTypeBuilder<SiteJob> modelBuilder)
        {
            base.Configure(modelBuilder);
        }
    }
}
