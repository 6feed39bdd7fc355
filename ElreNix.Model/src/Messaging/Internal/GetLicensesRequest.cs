/*
 * Command request whose constructor fixes the command name to "GetLicenses".
 */
using ElreNix.Model.Messaging.Base;

namespace ElreNix.Model.Messaging.Internal
{
	public class GetLicensesRequest : BaseRequest
	{
		public GetLicensesRequest()
		{
			CommandName = "GetLicenses";
		}
	}
}
