/*
 * Walks the stored licences and brings each one up to date. A grace-period licence is registered
 * again with the saved serial. Any other licence is refreshed with its tokens and takes the new
 * tokens, validity dates and check time. The loop runs over a list read once at the start. Each
 * refreshed licence is matched by client id and secret in a freshly loaded list and saved on its
 * own, so a failure later in the loop keeps the earlier results.
 */
using System;
using ElreNix.Interfaces;
using ElreNix.Interfaces.Services;
using ElreNix.Model.Messaging.Internal;
using ElreNix.Model.Messaging.Internal.Enum;
using ElreNix.Model.Storing;
using ElreNix.Model.Storing.Enum;
using ElreNix.Services.LicensesRepository;
using log4net;

namespace ElreNix.Services.LicensesUpdaterManager
{
    public class LicensesUpdaterManager : ILicensesUpdaterService
    {
        private readonly ILocalLicensesRepository licensesRepository = new LocalLicensesRepository();
        private readonly IRemoteConnectionService remoteConnectionService = new RemoteConnectionManager.RemoteConnectionManager();
        private readonly IInternalLicenseManagerService internalLicenseManagerService = new InternalLicenseManager.InternalLicenseManager();
        private readonly ISerialRepository serialRepository = new SerialRepository.SerialRepository();
        private readonly ILog logger = LogManager.GetLogger(typeof(LicensesUpdaterManager));

        /// <summary>
        /// Refreshes every stored licence from the server; a grace-period licence is registered
        /// again with the saved serial. A failure is logged and the other licences go on.
        /// </summary>
        public void UpdateLocalLicenses()
        {
            // The objects changed below belong to this list. The changes reach the file only
            // through Update, which replaces the matching entry in a list loaded anew from the
            // file.
            foreach (var license in licensesRepository.GetAllLicenseInformations())
            {
                try
                {
                    if (license.CredentialsType == CredentialsType.GracePeriod)
                    {
                        RegisterAgain(license);
                        continue;
                    }

                    // A refused or failing request throws, as RemoteConnectionManager does. The
                    // catch below then leaves this licence as it was stored and the loop moves on.
                    var response = remoteConnectionService.RefreshLicense(new AccessTokenRequest
                    {
                        ClientId = license.ClientId,
                        SecretKey = license.ClientSecret,
                        AccessToken = license.AccessToken,
                        RefreshToken = license.RefreshToken,
                        SerialNumber = license.SerialNumber
                    });
                    license.AccessToken = response.AccessTokenRemoteResponse.AccessToken;
                    license.RefreshToken = response.AccessTokenRemoteResponse.RefreshToken;
                    license.ValidUntil = response.LicenseInfoRemoteResponse.ValidUntil;
                    license.ValidForUpdatesUntil = response.LicenseInfoRemoteResponse.ValidForUpdatesUntil;
                    license.LastCheckDate = DateTime.UtcNow;
                    licensesRepository.Update(license);
                    // Saving inside the loop writes each licence to the file before the next
                    // request is made.
                    licensesRepository.SaveChanges();
                }
                catch (Exception e)
                {
                    logger.Error($"Licence of {license.ClientId} was not updated: {e.Message}", e);
                }
            }
        }

        /// <summary>
        /// A saved serial holding "/" is a user name and password, as in ApplicationLicenseManager.
        /// </summary>
        private void RegisterAgain(LicenseInformation license)
        {
            var serial = serialRepository.GetSerial();
            var request = new RegisterApplicationRequest {ClientId = license.ClientId, SecretKey = license.ClientSecret};
            if (!serial.Contains("/"))
            {
                request.SerialNumber = serial;
                request.InternalRequestType = InternalRequestType.FirstRegistration;
            }
            else
            {
                request.UserName = serial.Split('/')[0];
                request.Password = serial.Split('/')[1];
                request.InternalRequestType = InternalRequestType.FirstRegistrationFromFirma;
            }

            // The answer is only logged; this method does not change the stored licence itself.
            var response = internalLicenseManagerService.RegisterApplication(request);
            logger.Info($"Grace-period licence of {license.ClientId} registered again: {response.ResponseType} {response.Message}");
        }
    }
}
