/*
 * JSON body for renewing an access token with a refresh token.
 */
using ElreNix.Model.Messaging.Internal;
using Newtonsoft.Json;

namespace ElreNix.Model.Messaging.Remote.Api
{
    public class RefreshTokenRemoteRequest
    {
        public RefreshTokenRemoteRequest()
        {
            GrantType = "refresh_token";
            Scope = "licensing";
        }

        /// <summary>
        /// Copies client id, SecretKey into client_secret, and the refresh token. The request's
        /// AccessToken and SerialNumber are not sent. The grant type and scope come from the
        /// parameterless constructor, which runs first.
        /// </summary>
        public RefreshTokenRemoteRequest(AccessTokenRequest request) : this()
        {
            ClientId = request.ClientId;
            ClientSecret = request.SecretKey;
            RefreshToken = request.RefreshToken;
        }

        [JsonProperty(PropertyName = "grant_type")]
        public string GrantType { get; set; }

        [JsonProperty(PropertyName = "client_secret")]
        public string ClientSecret { get; set; }

        [JsonProperty(PropertyName = "scope")]
        public string Scope { get; set; }

        [JsonProperty(PropertyName = "client_id")]
        public string ClientId { get; set; }

        [JsonProperty(PropertyName = "refresh_token")]
        public string RefreshToken { get; set; }
    }
}
