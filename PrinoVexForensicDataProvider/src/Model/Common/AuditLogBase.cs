/*
 * Shared audit fields: the required action taken, the required time it happened, and an optional
 * free-text description.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace PrinoVex.Forensic.DataProvider.Model.Common
{
	public class AuditLogbase : BaseEntity
	{
		[Required]
		public Action Action { get; set; }
		public string Description { get; set; }
		[Required]
		public DateTime ActionOn { get; set; }
	}
}
