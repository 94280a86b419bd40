/*
 * Supplies each derived entity with a long primary key named ID that the database generates on
 * insert.
 */
using System.ComponentModel.DataAnnotations;

namespace PrinoVex.Web.PST.DataProvider.Model
{
    public abstract class BaseEntity
    {
        [Key]
        [System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedAttribute(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
    }
}
