/*
 * Stores a pairing of a source thread ID with a destination thread ID in the Thread table, and
 * configures a unique index on the source side.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace PrinoVex.Web.DataProvider.Model.Resource
{
    [Table("Thread")]
    public class Thread : BaseEntity
    {
        public string SourceThreadID { get; set; }
        public string DestinationThreadID { get; set; }
    }
    internal class ThreadConfiguration : IEntityTypeConfiguration<Thread>
    {
        public virtual void Configure(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder<Thread> modelBuilder)
        {
            // With this index, each SourceThreadID can appear in at most one stored row.
            modelBuilder.HasIndex(p => p.SourceThreadID).IsUnique();
        }
    }
}
