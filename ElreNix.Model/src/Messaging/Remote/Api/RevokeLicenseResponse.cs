/*
 * Revocation reply: a success flag and a message.
 */
using Newtonsoft.Json;

namespace ElreNix.Model.Messaging.Remote.Api
{
    public class RevokeLicenseResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
