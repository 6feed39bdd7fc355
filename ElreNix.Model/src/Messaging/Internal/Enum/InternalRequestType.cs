/*
 * Registration kinds with aliases. Each alias shares a value, so FirstRegistration equals Serial
 * and cannot be a second switch case.
 */
namespace ElreNix.Model.Messaging.Internal.Enum
{
    public enum InternalRequestType
    {
        Serial,
        EmailAndPassword,
        GracePeriod,
        FirstRegistration = Serial,
        FirstRegistrationFromFirma = EmailAndPassword,
        Credentials = EmailAndPassword,
        Abode = EmailAndPassword,
        CreateGracePeriod = GracePeriod
    }
}
