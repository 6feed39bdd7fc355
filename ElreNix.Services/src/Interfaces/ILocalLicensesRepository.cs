/*
 * Contract for the stored licences, found by client id and secret. As LocalLicensesRepository
 * implements it, AddNew, Update and Delete reach storage only through SaveChanges.
 */
using System.Collections.Generic;
using ElreNix.Model.Messaging.Base;
using ElreNix.Model.Storing;

namespace ElreNix.Interfaces
{
    public interface ILocalLicensesRepository
    {
        LicenseInformation GetByClientIdAndSecret(string clientId, string clientSecret);
        List<LicenseInformation> GetAllLicenseInformations();
        ICollection<BaseLicenseInfoGUI> GetGuiLicenseInformations();
        void AddNew(LicenseInformation license);
        void Update(LicenseInformation license);
        void Delete(string clientId, string clientSecret);
        void SaveChanges();
    }
}
