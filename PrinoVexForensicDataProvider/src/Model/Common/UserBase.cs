/*
 * User base fields: last name, a required email address, an active flag, a phone number and a
 * category.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel.DataAnnotations;

namespace PrinoVex.Forensic.DataProvider.Model.Common
{
	public class UserBase : BaseEntity
	{
		public string LastName { get; set; }
		[EmailAddress]
		[Required]
		public string EmailAddress { get; set; }
		[Required]
		public bool Active { get; set; }
		[Phone]
		public string Phone { get; set; }
		/// <summary>
		/// Category is written to JSON as its enum name, not its number; the email and phone
		/// attributes check format only during validation.
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public Category Category { get; set; }
	}
}
