/*
 * Contract that judges a licence by its dates, with one check for use and one for updates.
 */
using ElreNix.Model.Messaging.Applications;
using ElreNix.Model.Messaging.Base;

namespace ElreNix.Interfaces.Services
{
    public interface ILicenseChecker
    {
        ApplicationResponse CheckLicense(BaseLicenseInfo license);
        ApplicationResponse CheckUpdateLicense(BaseLicenseInfo license);
    }
}
