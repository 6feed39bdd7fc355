/*
 * Revoke command. Only the two-argument constructor sets CommandName; the parameterless one leaves
 * it null.
 */
using ElreNix.Model.Messaging.Applications;

namespace ElreNix.Model.Messaging.Internal
{
	public class RevokeLicenseRequest : ApplicationRequest
	{
		public RevokeLicenseRequest()
		{
		}

		public RevokeLicenseRequest(string clientId, string secretKey)
		{
			ClientId = clientId; 
			SecretKey = secretKey;
			CommandName = "RevokeLicense";
		}
	}
}
