namespace ElreNix.Model.Proxy
{
	/// <summary>
	/// Model of wrapper for proxy settings.
	/// </summary>
	public class ProxySettings
	{
		/// <summary>
		/// Port is nullable so that "no port" differs from port 0.
		/// </summary>
		public ProxyType ProxyType { get; set; }
		public string ProxyAddress { get; set; }
		public int? Port { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }
	}
}
