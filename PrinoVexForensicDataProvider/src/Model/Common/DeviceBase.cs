/*
 * Device base fields, all marked required: the MAC address, the IP address as a string, and a
 * registration flag.
 */
using System.ComponentModel.DataAnnotations;

namespace PrinoVex.Forensic.DataProvider.Model.Common
{
	public class Devicebase : BaseEntity
	{
		[Required]
		public string MACAddress { get; set; }
		[Required]
		public string IP { get; set; }
		[Required]
		public bool Registered { get; set; }
	}
}
