/*
 * Token endpoint reply. ExpiresIn is a non-nullable int, so if the field is absent it stays 0.
 */
using Newtonsoft.Json;

namespace ElreNix.Model.Messaging.Remote.Api
{
    public class AccessTokenRemoteResponse
    {
        [JsonProperty(PropertyName = "access_token")]
        public string AccessToken { get; set; }

        [JsonProperty(PropertyName = "token_type")]
        public string TokenType { get; set; }

        [JsonProperty(PropertyName = "expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty(PropertyName = "refresh_token")]
        public string RefreshToken { get; set; }
    }
}
