/*
 * Error carrier built empty, from a message, or from an exception, which also records the
 * exception's runtime type name.
 */
using System;

namespace ElreNix.Model.Messaging.Base
{
	public class LicenseManagerError
	{
		public LicenseManagerError()
		{
		}

		public LicenseManagerError(string message)
		{
			Message = message;
		}

		public LicenseManagerError(Exception ex)
		{
			Message = ex.Message;
			ExceptionType = ex.GetType().ToString();
		}


		public string Message { get; set; }
		public string ExceptionType { get; set; }
	}
}
