/*
 * Role is an EF Core entity with a long key, a required and indexed Name, an IsActive flag, a
 * Category and created/updated timestamps. The seed code fills in two roles.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Forensic.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    [Index(nameof(Name))]
    public class Role
    {
        [Key]
        public long ID { get; set; }
        [Required]
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public Category Category { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime UpdatedOn { get; set; }
    }
}
