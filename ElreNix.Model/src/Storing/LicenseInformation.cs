/*
 * Stored license state: how it was obtained, the current tokens, the secrets used to get them, and
 * nullable dates for expiry, update eligibility and the last check. The credentials type shows
 * which of the secrets apply.
 */
using System;
using ElreNix.Model.Storing.Enum;

namespace ElreNix.Model.Storing
{
	public class LicenseInformation
	{
		public CredentialsType CredentialsType { get; set; }
		public string AccessToken { get; set; }
		public string RefreshToken { get; set; }

		public string ClientId { get; set; }
		public string ClientSecret { get; set; }
		public string SerialNumber { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }

		public DateTime? ValidUntil { get; set; }
        public DateTime? LastCheckDate { get; set; }
        public DateTime? ValidForUpdatesUntil { get; set; }
	}
}
