using System;
using Newtonsoft.Json;

namespace ElreNix.Model.Messaging.Remote.Api
{
    /// <summary>
    /// Token reply extended with scope and creation time. CreatedAt is non-nullable, so if absent
    /// it stays DateTime.MinValue.
    /// </summary>
    public class CredentialsRemoteResponse : AccessTokenRemoteResponse
    {
        [JsonProperty(PropertyName = "scope")]
        public string Scope { get; set; }

        [JsonProperty(PropertyName = "created_at")]
        public DateTime CreatedAt { get; set; }
    }
}
