/*
 * Settings for the licensing client. Most URLs are read from the application config's appSettings
 * on every access, so a missing key gives null. The listening port (6000) and check interval are
 * fixed in code. HoursInterval of 0.083 hours is about 5 minutes (0.083 × 60 = 4.98).
 */
using System.Configuration;

namespace ElreNix.Model
{
	public class Configuration
	{
		public static int ListeningPort => 6000;
		public static string AccessTokenUrl => ConfigurationManager.AppSettings["AccessTokenUrl"];
		public static string CredentialsUrl => ConfigurationManager.AppSettings["CredentialsUrl"];
		public static string LicenseInfrormationUrl => ConfigurationManager.AppSettings["LicenseInfrormationUrl"];
		public static string RevokeUrl => ConfigurationManager.AppSettings["RevokeUrl"];
		public static string BaseServerAdress => ConfigurationManager.AppSettings["BaseServerAdress"];
		public static string BaseCredentialsAdress => ConfigurationManager.AppSettings["BaseCredentialsAdress"];
        public static double HoursInterval => 0.083;
        public static string UiApplicationName => ConfigurationManager.AppSettings["UIApplicationName"];
    }
}
