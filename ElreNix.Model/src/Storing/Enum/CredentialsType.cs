/*
 * How a license was obtained. Credentials is an alias for UsernameAndPassword.
 */
namespace ElreNix.Model.Storing.Enum
{
    public enum CredentialsType
	{
		None,
		Serial,
		UsernameAndPassword,
		Credentials = UsernameAndPassword,
		GracePeriod
	}
}
