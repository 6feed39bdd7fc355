using System;
using Newtonsoft.Json;

namespace ElreNix.Model.Messaging.Remote.Api
{
    /// <summary>
    /// One device session on a license. UpdatedAt is read through MicrosecondEpochConverter rather
    /// than the default date parsing.
    /// </summary>
    public class LicenseActiveSession
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "device_identifier")]
        public string DeviceId { get; set; }

        [JsonProperty(PropertyName = "device_description")]
        public string DeviceDescription { get; set; }

        [JsonConverter(typeof(MicrosecondEpochConverter))]
        [JsonProperty(PropertyName = "updated_at")]
        public DateTime UpdatedAt { get; set; }
    }
}
