/*
 * Two nullable license dates shared by license models and their display subclass.
 */
using System;

namespace ElreNix.Model.Messaging.Base
{
	public class BaseLicenseInfo
	{
		public DateTime? ValidUntil { get; set; }
		public DateTime? ValidForUpdatesUntil { get; set; }
	}
}
