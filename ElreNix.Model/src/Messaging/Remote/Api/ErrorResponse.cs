using Newtonsoft.Json;

namespace ElreNix.Model.Messaging.Remote.Api
{
	/// <summary>
	/// Error body with an error code and a readable description.
	/// </summary>
	public class ErrorResponse
	{
		[JsonProperty(PropertyName = "error")]
		public string Error { get; set; }

		[JsonProperty(PropertyName = "error_description")]
		public string ErrorDescription { get; set; }
	}
}
