namespace ElreNix.Model.Messaging.Applications.Enum
{
	/// <summary>
	/// Describes how the UI and other applications will interpret message content.
	/// </summary>
	public enum ResponseType
	{
		/// <summary>
		/// Numeric values may be sent between processes, so don't renumber them.
		/// </summary>
		Ok = 0,
		Warn = 1,
		Expired = 2,
		Error = 3,
		GracePeriodExpired = 4,
		Success = Ok,
		Warning = Warn,
		SystemError = Error,
		Exception = 5,
		Fatal = Exception,
		Information = 6,
		BadLicense = 7,
	}
}
