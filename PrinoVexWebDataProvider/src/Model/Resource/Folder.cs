/*
 * Maps folder records to the FolderItem table, adding a Count column, and its EF Core
 * configuration keeps SourceID unique.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace PrinoVex.Web.DataProvider.Model.Resource
{
    [Table("FolderItem")]
    public class Folder : ProcessedItemBase
    {
        public long Count { get; set; }
    }
    internal class FolderConfiguration : IEntityTypeConfiguration<Folder>
    {
        public virtual void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<Folder> modelBuilder)
        {
            // Once this configuration is applied, saving a second Folder with a SourceID already
            // stored fails at the database.
            modelBuilder.HasIndex(p => p.SourceID).IsUnique();
        }
    }
}
