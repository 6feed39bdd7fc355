/*
 * Command request carrying only a serial number to store.
 */
using ElreNix.Model.Messaging.Applications;
using ElreNix.Model.Messaging.Base;

namespace ElreNix.Model.Messaging.Internal
{
	public class SaveSerialRequest : BaseRequest
	{
		public string SerialNumber { get; set; }
	}
}
