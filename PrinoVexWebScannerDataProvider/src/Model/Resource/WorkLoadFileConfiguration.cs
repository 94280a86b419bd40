/*
 * Configures WorkLoadFile with a unique index on SourceID, so the database rejects a second row
 * with the same SourceID when it is saved.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore.Metadata;

namespace PrinoVex.Web.ScannerDataProvider.Model.Resource
{
    class WorkLoadFileConfiguration : IEntityTypeConfiguration<WorkLoadFile>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Configure(EntityTypeBuilder<WorkLoadFile> modelBuilder)
        {
            modelBuilder.HasIndex(p => p.SourceID).IsUnique();
        }
    }
}
