/*
 * Decides, for each request a client application sends over a socket, whether that application may
 * go on, by looking up its stored license by client id and secret and checking the license dates.
 * When no license is stored, or a stored one is expired or bad, it registers the application with
 * the internal license manager using a saved serial or one read from the hardware. When it gets no
 * serial, or registration returns SystemError, it opens the UI for the user and starts periodic
 * checking in the background on the same socket and request. The returned bool is false exactly on
 * the paths that launch the UI, and the license paths always write at least one response to the
 * socket before returning.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ElreNix.Interfaces;
using ElreNix.Interfaces.Services;
using ElreNix.Interfaces.Services.Proxy;
using ElreNix.Model.Messaging.Applications;
using ElreNix.Model.Messaging.Applications.Enum;
using ElreNix.Model.Messaging.Base;
using ElreNix.Model.Messaging.Internal;
using ElreNix.Model.Messaging.Internal.Enum;
using ElreNix.Model.Storing;
using ElreNix.Services.Common;
using ElreNix.Services.HardwareDetectionManager;
using ElreNix.Services.InternalLicenseManager;
using ElreNix.Services.LicensesRepository;
using ElreNix.Services.PeriodicalLicenseChecker;
using ElreNix.Services.ProcessAsUser;
using ElreNix.Services.ProxyService;
using ElreNix.Services.SerialRepository;

namespace ElreNix.Services.ApplicationLicenseManager
{
    public class ApplicationLicenseManager : IApplicationLicenseManagerService
    {
        private readonly ILicenseChecker licenseRequestChecker;
        private readonly ILocalLicensesRepository licensesRepository;
        private readonly IPeriodicalLicenseChecker licenseChecker;
        private readonly ISerialRepository serialRepository;
        private readonly IInternalLicenseManagerService internalLicenseManagerService;
        private readonly IHardwareDetectionService hardwareDetectionService;
        private readonly IProxyRepository proxyRepository;

        /// <summary>
        /// Each collaborator is created here with new, so every instance of this class has its own
        /// repositories and checkers.
        /// </summary>
        public ApplicationLicenseManager()
        {
            licensesRepository = new LocalLicensesRepository();
            licenseChecker = new PeriodicalLicenseChecker.PeriodicalLicenseChecker();
            serialRepository = new SerialRepository.SerialRepository();
            internalLicenseManagerService = new InternalLicenseManager.InternalLicenseManager();
            licenseRequestChecker = new LicenseChecker();
            hardwareDetectionService = new HardwareDetectionManager.HardwareDetectionManager();
            proxyRepository = new ProxyRepository();
        }

        public bool CheckLicense(Socket handler, ApplicationRequest request)
        {
            // Stays true unless a path below launches the UI.
            var shouldLetApplicationMakeForward = true;
            var license = licensesRepository.GetByClientIdAndSecret(request.ClientId, request.SecretKey);
            // Only the two dates are copied, as they are all that LicenseChecker reads.
            var baseLicenseInfo = license != null
                ? new BaseLicenseInfo
                {
                    ValidUntil = license.ValidUntil,
                    ValidForUpdatesUntil = license.ValidForUpdatesUntil
                }
                : null;
            // Read up front but only used when no license is stored; the license branch below
            // reads the hardware serial instead.
            var serialNumber = serialRepository.GetSerial();
            if (baseLicenseInfo == null)
            {
                if (String.IsNullOrEmpty(serialNumber))
                {
                    serialNumber = hardwareDetectionService.GetSerialNumber();
                    if (!String.IsNullOrEmpty(serialNumber))
                    {
                        // Saved before registering, so a later call finds it in the repository
                        // even when this registration fails.
                        serialRepository.SaveSerial(serialNumber);
                        // Only SystemError counts as failure: any other result lets the
                        // application go on, and RegisterLogic has already sent that result to the
                        // client.
                        var registerResponse = RegisterLogic(handler, request, serialNumber);
                        if (registerResponse == ResponseType.SystemError)
                        {
                            // The client then receives two messages: the registration response
                            // from RegisterLogic, followed by the "License doesn't exist" error.
                            OpenGuiLogic(handler, request);
                            shouldLetApplicationMakeForward = false;
                        }
                    }
                    else
                    {
                        OpenGuiLogic(handler, request);
                        shouldLetApplicationMakeForward = false;
                    }
                }
                else
                {
                    var registerResponse = RegisterLogic(handler, request, serialNumber);
                    if (registerResponse == ResponseType.SystemError)
                    {
                        OpenGuiLogic(handler, request);
                        shouldLetApplicationMakeForward = false;
                    }
                }
            }
            else
            {
                // For Warning, Success or SystemError the result is only forwarded at the end of
                // this branch, and the application goes on.
                var response = licenseRequestChecker.CheckLicense(baseLicenseInfo);
                if (response.ResponseType == ResponseType.Expired ||
                    response.ResponseType == ResponseType.BadLicense)
                {
                    // A fresh hardware serial replaces any saved one here, because the stored
                    // serial did not lead to a valid license.
                    serialNumber = hardwareDetectionService.GetSerialNumber();
                    if (!String.IsNullOrEmpty(serialNumber))
                    {
                        serialRepository.SaveSerial(serialNumber);
                        var registerResponse = RegisterLogic(handler, request, serialNumber);
                        if (registerResponse == ResponseType.SystemError)
                        {
                            // Unlike the no-license path, OpenGui is called directly here, so the
                            // client gets no "License doesn't exist" message, only the
                            // registration response and then the check result.
                            OpenGui(request);
                            shouldLetApplicationMakeForward = false;
                            // Runs on a thread-pool task so this call returns to its caller at
                            // once, while the checker keeps using the captured socket and request.
                            Task.Factory.StartNew(() =>
                            {
                                this.licenseChecker.StartPeriodicalChecking(handler, request);
                            });
                        }
                    }
                    else
                    {
                        OpenGui(request);
                        shouldLetApplicationMakeForward = false;
                        Task.Factory.StartNew(() =>
                        {
                            this.licenseChecker.StartPeriodicalChecking(handler, request);
                        });
                    }
                }

                // Sent on every license branch, after any registration response, so for an expired
                // license that then registers successfully the client still receives the Expired
                // result last.
                HandlerHelper.SendMessageToClient(handler, response);
            }

            return shouldLetApplicationMakeForward;
        }

        public bool CheckUpdateLicense(Socket handler, ApplicationRequest request)
        {
            var shouldLetApplicationMakeForward = true;
            var license = licensesRepository.GetByClientIdAndSecret(request.ClientId, request.SecretKey);
            var baseLicenseInfo = license != null
                ? new BaseLicenseInfo
                {
                    ValidUntil = license.ValidUntil,
                    ValidForUpdatesUntil = license.ValidForUpdatesUntil
                }
                : null;
            if (baseLicenseInfo == null)
            {
                // Without a stored license the whole first-time path runs, including registration,
                // so the update check gives the same answer as a normal check.
                shouldLetApplicationMakeForward = CheckLicense(handler, request);
            }
            else
            {
                // Only Expired blocks the application; Warning and SystemError are forwarded to
                // the client and the application goes on.
                var response = licenseRequestChecker.CheckUpdateLicense(baseLicenseInfo);
                if (response.ResponseType == ResponseType.Expired)
                {
                    OpenGui(request);
                    shouldLetApplicationMakeForward = false;
                    Task.Factory.StartNew(() =>
                    {
                        this.licenseChecker.StartPeriodicalChecking(handler, request);
                    });

                }

                HandlerHelper.SendMessageToClient(handler, response);
            }

            return shouldLetApplicationMakeForward;
        }

        public bool GetProxy(Socket handler)
        {
            var shouldLetApplicationMakeForward = true;
            // The proxy is sent in its stored, encrypted form as the message text; nothing is
            // written to the socket when none is stored.
            var encryptedProxy = proxyRepository.GetEncryptedProxy();
            if (!String.IsNullOrEmpty(encryptedProxy))
            {
                HandlerHelper.SendMessageToClient(handler,
                    new ApplicationResponse {ResponseType = ResponseType.Success, Message = encryptedProxy});
            }
            else
            {
                shouldLetApplicationMakeForward = false;
                // Starts the UI in proxy mode, and proxy checking then continues in the background
                // on the same socket.
                OpenGuiProxy();
                Task.Factory.StartNew(() =>
                {
                    this.licenseChecker.StartPeriodicalCheckingProxy(handler);
                });
            }

            return shouldLetApplicationMakeForward;
        }

        public void OpenGui(ApplicationRequest request)
        {
            // When exactly one UI instance runs, it is killed and this method calls itself to
            // count again; with zero or several instances the UI is launched straight away.
            if (Process.GetProcessesByName("ElreNix.UI").Length == 1)
            {
                Process.Start("taskkill", "/F /IM ElreNix.UI.exe");
                // Gives taskkill time to end the process before the recount, otherwise the same
                // instance could be counted again.
                Thread.Sleep(2000);
                OpenGui(request);
            }
            else
            {
                // Client id and secret go through QuoteArgument, so the UI reads each of them back
                // as a single argument even if it contains spaces, quotes or backslashes.
                ProcessAsUser.ProcessAsUser.Launch(@"C:\Program Files\elreNix\ElreNix.UI.exe clientid " + QuoteArgument(request.ClientId) + " secret " + QuoteArgument(request.SecretKey));
            }
        }

        /// <summary>
        /// Builds one quoted command-line argument that the standard Windows argument parser turns
        /// back into the input. Backslashes are counted and held back until the next character:
        /// before a quote they are doubled and one more is added to escape the quote, and anywhere
        /// else they are written unchanged. Example: a\"b gives "a\\\"b", and c:\d\ gives "c:\d\\"
        /// so the closing quote is not escaped. Null is handled like an empty string and gives "".
        /// </summary>
        private static string QuoteArgument(string argument)
        {
            var builder = new StringBuilder("\"");
            var backslashes = 0;
            foreach (var c in argument ?? String.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (c == '"')
                {
                    builder.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    builder.Append('\\', backslashes);
                }

                builder.Append(c);
                backslashes = 0;
            }

            // Trailing backslashes are doubled because the closing quote comes right after them.
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        private static void OpenGuiProxy()
        {
            ProcessAsUser.ProcessAsUser.Launch(@"C:\Program Files\elreNix\ElreNix.UI.exe proxy");
        }

        /// <summary>
        /// A serial that contains '/' is treated as a user name and password pair and sent as a
        /// company registration: "abc/def" gives UserName abc and Password def, and in "a/b/c" the
        /// c is ignored. Anything else is sent as a plain serial number. The response is written to
        /// the client before its type is returned.
        /// </summary>
        private ResponseType RegisterLogic(Socket handler, ApplicationRequest request, string serial)
        {
            RegisterApplicationRequest registerApplicationRequest;
            if (!serial.Contains("/"))
            {
                registerApplicationRequest = new RegisterApplicationRequest
                {
                    ClientId = request.ClientId,
                    SecretKey = request.SecretKey,
                    SerialNumber = serial,
                    InternalRequestType = InternalRequestType.FirstRegistration
                };
            }
            else
            {
                registerApplicationRequest = new RegisterApplicationRequest
                {
                    ClientId = request.ClientId,
                    SecretKey = request.SecretKey,
                    UserName = serial.Split('/')[0],
                    Password = serial.Split('/')[1],
                    InternalRequestType = InternalRequestType.FirstRegistrationFromFirma
                };
            }

            var response = internalLicenseManagerService.RegisterApplication(registerApplicationRequest);
            HandlerHelper.SendMessageToClient(handler, response);
            return response.ResponseType;
        }

        /// <summary>
        /// Used where no license could be obtained: opens the UI, reports SystemError to the
        /// client, then starts periodic checking in the background.
        /// </summary>
        private void OpenGuiLogic(Socket handler, ApplicationRequest request)
        {
            OpenGui(request);
            HandlerHelper.SendMessageToClient(handler, new ApplicationResponse
            {
                ResponseType = ResponseType.SystemError,
                Message = "License doesn't exist"
            });
            Task.Factory.StartNew(() => { this.licenseChecker.StartPeriodicalChecking(handler, request); });
        }
    }
}
