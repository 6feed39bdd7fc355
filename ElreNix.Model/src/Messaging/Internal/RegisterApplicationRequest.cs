/*
 * Registration request. InternalRequestType selects whether SerialNumber or UserName and Password
 * apply.
 */
using ElreNix.Model.Messaging.Applications;
using ElreNix.Model.Messaging.Internal.Enum;

namespace ElreNix.Model.Messaging.Internal
{
	public class RegisterApplicationRequest : ApplicationRequest
	{
		public InternalRequestType InternalRequestType { get; set; }

		public string SerialNumber { get; set; }

		public string UserName { get; set; }
		public string Password { get; set; }
	}
}
