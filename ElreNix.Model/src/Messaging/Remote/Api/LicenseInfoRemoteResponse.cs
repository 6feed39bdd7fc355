/*
 * License details from the server: owner, type and source, session limits and usage, the list of
 * active device sessions, and expiry dates. Every field is bound by its JsonProperty name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ElreNix.Model.Messaging.Remote.Api
{
    /// <summary>
    /// Information about license which client can acquire from server.
    /// </summary>
    public class LicenseInfoRemoteResponse
    {
        [JsonProperty(PropertyName = "license_type")]
        public string LicenseType { get; set; }

        [JsonProperty(PropertyName = "source")]
        public string Source { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "first_name")]
        public string FirstName { get; set; }

        [JsonProperty(PropertyName = "last_name")]
        public string LastName { get; set; }

        /// <summary>
        /// MaxSessions and CurrentSession are non-nullable ints, so if either is absent in the JSON
        /// it stays 0.
        /// </summary>
        [JsonProperty(PropertyName = "max_sessions")]
        public int MaxSessions { get; set; }

        [JsonProperty(PropertyName = "current_session")]
        public int CurrentSession { get; set; }

        /// <summary>
        /// Both expiry dates use MicrosecondEpochConverter and are declared nullable, unlike
        /// UpdatedAt on LicenseActiveSession.
        /// </summary>
        [JsonConverter(typeof(MicrosecondEpochConverter))]
        [JsonProperty(PropertyName = "valid_until")]
        public DateTime? ValidUntil { get; set; }

        /// <summary>
        /// Stays null when "active_sessions" is absent from the reply.
        /// </summary>
        [JsonProperty(PropertyName = "active_sessions")]
        public ICollection<LicenseActiveSession> LicenseActiveSessions { get; set; }

        [JsonConverter(typeof(MicrosecondEpochConverter))]
        [JsonProperty(PropertyName = "valid_for_updates_until")]
        public DateTime? ValidForUpdatesUntil { get; set; }
    }
}
