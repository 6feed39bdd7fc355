namespace ElreNix.Model.Proxy
{
	/// <summary>
	/// Simple model describing type of a current proxy.
	/// </summary>
	public class ProxyType
	{
		/// <summary>
		/// Id is compared by the proxy validation, so keep it in step with Constants.ProxyTypes.
		/// </summary>
		public int Id { get; set; }
		public string Name { get; set; }
	}
}
