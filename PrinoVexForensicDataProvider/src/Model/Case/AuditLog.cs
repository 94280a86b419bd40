/*
 * An audit entry mapped to the AuditLog table, with the User who performed the recorded action
 * added.
 */
using PrinoVex.Forensic.DataProvider.Model.Case.Relationships;
using PrinoVex.Forensic.DataProvider.Model.Common;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
	[Table("AuditLog")]
	public class AuditLog : AuditLogbase
	{
		public User user { get; set; }
	}
}
