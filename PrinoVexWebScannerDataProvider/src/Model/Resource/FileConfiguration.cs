/*
 * Entity Framework configuration for File with an empty Configure, so the File mapping comes only
 * from its attributes and the conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Runtime.CompilerServices;

namespace PrinoVex.Web.ScannerDataProvider.Model.Resource
{
    class FileConfiguration : IEntityTypeConfiguration< File>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Configure(EntityTypeBuilder< File> modelBuilder)
        {
        }
    }
}
