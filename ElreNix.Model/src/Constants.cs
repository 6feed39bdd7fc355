/*
 * A startup delay value and the proxy choices. ProxyTypes builds a new list on each access, so
 * callers may change it without affecting others.
 */
using System.Collections.Generic;
using ElreNix.Model.Proxy;

namespace ElreNix.Model
{
	/// <summary>
	/// Application constant values.
	/// </summary>
	public class Constants
	{
		public const int DelayFirstStart = 300000; 

		/// <summary>
		/// Ids 1 and 2 match the "1" and "2" values given to the field attributes in
		/// ProxySettingsBindableModel.
		/// </summary>
		public static List<ProxyType> ProxyTypes => new List<ProxyType>
		{
			new ProxyType {Id = 1, Name = "Auto Detect"},
			new ProxyType {Id = 2, Name = "No Proxy"},
			new ProxyType {Id = 3, Name = "HTTP"}
		};
	}
}
