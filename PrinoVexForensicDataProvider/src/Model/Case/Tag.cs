/*
 * Tag entity in table Tag; the Parent reference lets tags form a tree, and Predefined is marked
 * required.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;


namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    [Table("Tag")]
    public class Tag : BaseEntity
    {
        public string Description { get; set; }
        public string Color { get; set; }
        public Tag Parent { get; set; }


        [Required]
        public bool Predefined { get; set; }
    }
}
