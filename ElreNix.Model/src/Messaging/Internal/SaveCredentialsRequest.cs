/*
 * User name and password pair. It does not derive from BaseRequest, so it has no CommandName.
 */
using ElreNix.Model.Messaging.Applications;
using ElreNix.Model.Messaging.Internal.Enum;

namespace ElreNix.Model.Messaging.Internal
{
	public class SaveCredentialsRequest 
	{
		public string UserName { get; set; }
		public string Password { get; set; }
	}
}
