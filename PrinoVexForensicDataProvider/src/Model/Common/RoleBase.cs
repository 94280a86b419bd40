/*
 * Role base fields: an active flag, a description, a category, and a list of scope strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PrinoVex.Forensic.DataProvider.Model.Common
{
	public class RoleBase : BaseEntity
	{
		[Required]
		public bool IsActive { get; set; }
		public string Description { get; set; }

		/// <summary>
		/// With StringEnumConverter, Newtonsoft.Json writes Category as its enum name instead of
		/// its number.
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public Category Category { get; set; }
		public List<string> Scopes { get; set; }
		/// <summary>
		/// Scopes starts as an empty list, so a newly built role has no null list.
		/// </summary>
		public RoleBase()
		{
			Scopes = new List<string>();
		}
	}
}
