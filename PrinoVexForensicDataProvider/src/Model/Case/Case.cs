/*
 * A case record mapped to the Case table, holding contact details, a required status and a
 * directory path for the case's stored data.
 */
using PrinoVex.Forensic.DataProvider.Model.Case.Relationships;
using PrinoVex.Forensic.DataProvider.Model.Common;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
	[Table("Case")]
	public class Case : CaseBase
	{
		public long CaseID { get; set; }
		public string Description { get; set; }
		public string Agency { get; set; }
		/// <summary>
		/// The Phone attribute checks the format of Phone during data-annotation validation; Fax
		/// gets no such check.
		/// </summary>
		[Phone]
		public string Phone { get; set; }
		public string Fax { get; set; }
		[Required]
		public CaseStatus caseStatus { get; set; }
		public string CaseDataStorageDirectory { get; set; }
		public string Avatar { get; set; }
	}
}
