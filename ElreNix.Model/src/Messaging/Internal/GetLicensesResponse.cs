/*
 * Response that adds the list of licenses, in display form, to the message and status.
 */
using System.Collections.Generic;
using ElreNix.Model.Messaging.Applications;
using ElreNix.Model.Messaging.Base;

namespace ElreNix.Model.Messaging.Internal
{
	public class GetLicensesResponse : ApplicationResponse
	{
		public ICollection<BaseLicenseInfoGUI> Licenses { get; set; }
	}
}
