/*
 * Adds the client id and secret key to a command request.
 */
using ElreNix.Model.Messaging.Base;

namespace ElreNix.Model.Messaging.Applications
{
    public class ApplicationRequest : BaseRequest
	{
		public string ClientId { get; set; }
		public string SecretKey { get; set; }
	}
}
