/*
 * Username and password activation. The AccessTokenRemoteRequest constructor copies only these two
 * fields, not the client id or secret.
 */
using ElreNix.Model.Messaging.Applications;
using ElreNix.Model.Messaging.Internal.Enum;

namespace ElreNix.Model.Messaging.Remote
{
	public class CredetialsActivationRequest : ApplicationRequest
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
