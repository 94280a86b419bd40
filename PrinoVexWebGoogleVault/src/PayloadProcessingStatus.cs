namespace PrinoVex.Web.GoogleVault
{
	#region Imports
	/* ********************************************************** */
	using System;
	#endregion

	/// <summary>
	/// Enum that is used check the processing state for payload
	/// </summary>
	public enum PayloadProcessingStatus
	{
		/// <summary>
		/// Payload processing state has not started
		/// </summary>
		NOT_STARTED = 0,

		/// <summary>
		/// Payload processing is in progress
		/// </summary>
		IN_PROGRESS = 1,

		/// <summary>
		/// Payload processing is complete
		/// </summary>
		COMPLETE = 2
	}
}
