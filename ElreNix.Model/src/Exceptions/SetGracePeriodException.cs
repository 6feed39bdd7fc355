using System;

namespace ElreNix.Model.Exceptions
{
	/// <summary>
	/// The licence server failed on its side, so the licence is kept in a grace period.
	/// </summary>
	public class SetGracePeriodException : Exception
	{
		public SetGracePeriodException(string message) : base(message)
		{
		}
	}
}
