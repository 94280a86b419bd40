/*
 * Custodian is an EF Core entity with a long key, a required Name and EmailAddress, an active
 * flag, a Category and created/updated timestamps. The Name column gets a database index that is
 * not unique.
 */
using Microsoft.EntityFrameworkCore;
using PrinoVex.Forensic.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
    [Index(nameof(Name))]
    public class Custodian
    {
        [Key]
        public long ID { get; set; }
        [Required]
        public string Name { get; set; }
        [Required]
        public string EmailAddress { get; set; }
        public bool Active { get; set; }
        public Category Category { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime UpdatedOn { get; set; }
    }
}
