/*
 * Application request that also carries stored access and refresh tokens and a serial number.
 */
using ElreNix.Model.Messaging.Applications;

namespace ElreNix.Model.Messaging.Internal
{
    public class AccessTokenRequest : ApplicationRequest
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }

        public string SerialNumber { get; set; }
    }
}
