/*
 * Dashboard is an EF Core entity with a long key, an index on its required Name, and
 * created/updated timestamps. Its IsDefault flag is set on the seeded Default row.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Forensic.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    [Index(nameof(Name))]
    public class Dashboard
    {
        [Key]
        public long ID { get; set; }
        [Required]
        public string Name { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime UpdatedOn { get; set; }
        public bool IsDefault { get; set; }
    }
}
