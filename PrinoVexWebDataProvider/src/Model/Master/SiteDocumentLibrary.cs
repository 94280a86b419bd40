/*
 * Maps the site document library and its job record for Entity Framework Core onto the shared
 * Resource and ResourceJob tables. Each constructor runs the base constructor first and then
 * replaces Summary with one built by InitializeSiteDocumentLibWorkLoadSummary, so a new library
 * and a new job start from summaries made by the same initializer. The two configuration classes
 * apply only the base mapping.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace PrinoVex.Web.DataProvider.Model.Master
{
    [Table("Resource")]
    public class SiteDocumentLibrary : Resource
    {
        public SiteDocumentLibrary() : base()
        {
            Summary = new WorkLoadSummaryDetails().InitializeSiteDocumentLibWorkLoadSummary();
        }

        public string AccountInfoIDCSV { get; set; }
    }
    internal class SiteDocumentLibraryConfiguration : ResourceConfiguration<SiteDocumentLibrary>
    {
        public override void Configure(EntityTypeBuilder<SiteDocumentLibrary> modelBuilder)
        {
            base.Configure(modelBuilder);
        }
    }

    [Table("ResourceJob")]
    public class SiteDocumentLibraryJob : ResourceJob
    {

        public SiteDocumentLibraryJob() : base()
        {
            Summary = new WorkLoadSummaryDetails().InitializeSiteDocumentLibWorkLoadSummary();

        }
    }
    internal class SiteDocumentLibraryJobConfiguration : ResourceJobConfiguration<SiteDocumentLibraryJob>
    {
        public override void Configure(EntityTypeBuilder<SiteDocumentLibraryJob> modelBuilder)
        {
            base.Configure(modelBuilder);
        }
    }
}
