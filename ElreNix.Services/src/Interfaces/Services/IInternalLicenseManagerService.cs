/*
 * Contract for the commands that list or change the stored licences and the saved serial. The
 * periodic updater calls RegisterApplication to register a grace-period licence again.
 */
using ElreNix.Model.Messaging.Applications;
using ElreNix.Model.Messaging.Internal;

namespace ElreNix.Interfaces.Services
{
    public interface IInternalLicenseManagerService
    {
        GetLicensesResponse GetLicenses();
        ApplicationResponse RevokeLicense(ApplicationRequest request);
        ApplicationResponse SaveSerial(SaveSerialRequest request);
        ApplicationResponse RegisterApplication(RegisterApplicationRequest request);
    }
}
