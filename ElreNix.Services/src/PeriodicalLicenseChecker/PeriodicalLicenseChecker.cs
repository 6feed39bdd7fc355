/*
 * Polls every three seconds until a client's request can be answered, then sends the answer and
 * closes the socket. For a licence check it keeps waiting while no licence is stored for the
 * client id and secret, or while the check says Expired or BadLicense, and it answers with the
 * first other result. For the proxy it waits until an encrypted proxy is stored. The calling
 * thread is blocked for the whole wait.
 */
using System.Net.Sockets;
using System.Threading;
using ElreNix.Interfaces;
using ElreNix.Interfaces.Services;
using ElreNix.Interfaces.Services.Proxy;
using ElreNix.Model.Messaging.Applications;
using ElreNix.Model.Messaging.Applications.Enum;
using ElreNix.Model.Messaging.Base;
using ElreNix.Services.ApplicationLicenseManager;
using ElreNix.Services.Common;
using ElreNix.Services.LicensesRepository;
using ElreNix.Services.ProxyService;

namespace ElreNix.Services.PeriodicalLicenseChecker
{
    /// <summary>
    /// Keeps a client's socket while the user registers a licence or sets the proxy in the UI,
    /// then answers the client and closes the socket.
    /// </summary>
    public class PeriodicalLicenseChecker : IPeriodicalLicenseChecker
    {
        private const int CheckIntervalMilliseconds = 3000;

        private readonly ILocalLicensesRepository licensesRepository = new LocalLicensesRepository();
        private readonly ILicenseChecker licenseChecker = new LicenseChecker();
        private readonly IProxyRepository proxyRepository = new ProxyRepository();

        public void StartPeriodicalChecking(Socket handler, ApplicationRequest request)
        {
            ApplicationResponse response;
            // Any other response type, such as Success or Warning, ends the loop. Each Check loads
            // the file again, so a licence stored meanwhile by another part of the program is seen
            // on the next round.
            while ((response = Check(request)) == null ||
                   response.ResponseType == ResponseType.Expired ||
                   response.ResponseType == ResponseType.BadLicense)
            {
                Thread.Sleep(CheckIntervalMilliseconds);
            }

            Answer(handler, response);
        }

        /// <summary>
        /// The check the client asked for on its stored licence, or null while none is stored.
        /// </summary>
        private ApplicationResponse Check(ApplicationRequest request)
        {
            var license = licensesRepository.GetByClientIdAndSecret(request.ClientId, request.SecretKey);
            if (license == null)
            {
                return null;
            }

            var info = new BaseLicenseInfo {ValidUntil = license.ValidUntil, ValidForUpdatesUntil = license.ValidForUpdatesUntil};
            // Only the exact command name CheckUpdateLicense checks the update period; any other
            // name checks the licence period.
            return request.CommandName == "CheckUpdateLicense"
                ? licenseChecker.CheckUpdateLicense(info)
                : licenseChecker.CheckLicense(info);
        }

        public void StartPeriodicalCheckingProxy(Socket handler)
        {
            string encryptedProxy;
            // Null and empty both mean that no proxy settings have been saved yet. The condition
            // is tested before the first sleep, so settings that already exist are answered at
            // once.
            while (string.IsNullOrEmpty(encryptedProxy = proxyRepository.GetEncryptedProxy()))
            {
                Thread.Sleep(CheckIntervalMilliseconds);
            }

            Answer(handler, new ApplicationResponse {ResponseType = ResponseType.Success, Message = encryptedProxy});
        }

        private static void Answer(Socket handler, ApplicationResponse response)
        {
            HandlerHelper.SendMessageToClient(handler, response);
            // Shutting down both directions ends the exchange; the listener tests read null after
            // this point.
            handler.Shutdown(SocketShutdown.Both);
            handler.Close();
        }
    }
}
