/*
 * Pairs a token reply with the license information obtained in the same activation.
 */
using Newtonsoft.Json;

namespace ElreNix.Model.Messaging.Remote.Api
{
    public class ActivationResponse
    {
        public AccessTokenRemoteResponse AccessTokenRemoteResponse { get; set; }

        public LicenseInfoRemoteResponse LicenseInfoRemoteResponse { get; set; }
    }
}
