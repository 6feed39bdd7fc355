/*
 * Base for command messages; CommandName names the operation requested.
 */
namespace ElreNix.Model.Messaging.Base
{
	public class BaseRequest
	{
		public string CommandName { get; set; }
	}
}
