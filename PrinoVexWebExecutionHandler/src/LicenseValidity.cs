/*
 * Holds the result of a license activation: its ID and status, a quota with remaining and consumed
 * counts, a message and an issuer signature.
 */
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace PrinoVex.Web.ExecutionHandler
{
	public class LicenseValidity
	{
		public long ActivationID { get; set; }
		public bool ActivationStatus { get; set; }
		public int Quota { get; set; }
		public int Remaining { get; set; }
		public int Consumed { get; set; }
		public string Message { get; set; }
		public string IssuerSignature { get; set; }
	}
}
