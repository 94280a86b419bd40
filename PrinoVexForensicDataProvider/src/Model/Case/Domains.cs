/*
 * Maps the Domains table to an entity holding a domain name and a type, both as plain strings.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
	[Table("Domains")]
	public class Domains : BaseEntity
	{
		public string DomainName { get; set; }
		public string Type { get; set; }

	}
}
