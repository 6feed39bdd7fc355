/*
 * Display form of license data: a null date is shown as "Does not expire", otherwise it is
 * formatted as month-day-year.
 */
namespace ElreNix.Model.Messaging.Base
{
	public class BaseLicenseInfoGUI : BaseLicenseInfo
	{
		public string ValidUntilText => ValidUntil?.ToString("MM-dd-yyyy") ?? "Does not expire";
		public string ValidForUpdatesUntilText => ValidForUpdatesUntil?.ToString("MM-dd-yyyy") ?? "Does not expire";

		public string ClientId { get; set; }
		public string ClientSecret { get; set; }
		public string SerialNumber { get; set; }
	}
}
