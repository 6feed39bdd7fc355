using ElreNix.Model.Messaging.Applications.Enum;

namespace ElreNix.Model.Messaging.Applications
{
	/// <summary>
	/// Contains information to be displayed in an application.
	/// </summary>
	public class ApplicationResponse
	{
		/// <summary>
		/// Defaults to Ok (0) when it is not set.
		/// </summary>
		public ResponseType ResponseType { get; set; }

		public string Message { get; set; }
	}
}
