/*
 * Activation request carrying the serial to exchange for a token.
 */
using ElreNix.Model.Messaging.Applications;
using ElreNix.Model.Messaging.Internal.Enum;

namespace ElreNix.Model.Messaging.Remote
{
	public class SerialActivationRequest : ApplicationRequest
	{
		public string SerialNumber { get; set; }
	}
}
