using System;

namespace ElreNix.Model.Exceptions
{
	/// <summary>
	/// The licence server refused the request; the message is the server's error text.
	/// </summary>
	public class BadRequestException : Exception
	{
		public BadRequestException(string message) : base(message)
		{
		}
	}
}
