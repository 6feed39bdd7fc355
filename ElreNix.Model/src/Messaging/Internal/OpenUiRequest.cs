/*
 * Request whose constructor sets the command name to "OpenUI".
 */
using ElreNix.Model.Messaging.Applications;

namespace ElreNix.Model.Messaging.Internal
{
	public class OpenUiRequest : ApplicationRequest
	{
		public OpenUiRequest()
		{
			CommandName = "OpenUI";
		}
	}
}
