/*
 * Maps the Device table onto an entity that adds nothing to Devicebase.
 */
using System.ComponentModel.DataAnnotations.Schema;
using PrinoVex.Forensic.DataProvider.Model.Common;

namespace PrinoVex.Forensic.DataProvider.Model.Case
{
	[Table("Device")]
	public class Device: Devicebase
	{

	}
}
