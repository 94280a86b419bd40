/*
 * Gives WorkloadFolder a unique index on SourceID, the same rule WorkLoadFileConfiguration sets
 * for files, so duplicate SourceIDs in this table are rejected.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Runtime.CompilerServices;

namespace PrinoVex.Web.ScannerDataProvider.Model.Resource
{
    class WorkloadFolderConfiguration : IEntityTypeConfiguration<WorkloadFolder>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Configure(EntityTypeBuilder<WorkloadFolder> modelBuilder)
        {
            modelBuilder.HasIndex(p => p.SourceID).IsUnique();
        }
    }
}
