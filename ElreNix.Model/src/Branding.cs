/*
 * Compile-time string constants for the application's names, data folder, executable file names,
 * credential source text and a fixed device identifier.
 */
namespace ElreNix.Model
{
	public class Branding
	{
		public const string BusinessName = "i3";
		public const string DataFolderName = "i3LM";
		public const string UiFriendlyName = "ElreNix.UI";

		public const string UiExecutableName = "ElreNix.UI.exe";
		public const string UpdaterExecutableName = "ElreNix.UpdaterNew.exe";

		public const string CredentialsProvider = "i3Learnhub or i3Campfire";
		public const string DeviceId = "E65IA-GLM351A-G_i3_e_0";
	}
}
