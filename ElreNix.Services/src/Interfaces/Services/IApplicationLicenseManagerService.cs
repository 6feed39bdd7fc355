/*
 * Contract for the commands that answer a client over its socket: the licence and update checks,
 * the proxy, and opening the UI.
 */
using System.Net.Sockets;
using ElreNix.Model.Messaging.Applications;

namespace ElreNix.Interfaces.Services
{
    public interface IApplicationLicenseManagerService
    {
        bool CheckLicense(Socket handler, ApplicationRequest request);
        bool CheckUpdateLicense(Socket handler, ApplicationRequest request);
        bool GetProxy(Socket handler);
        void OpenGui(ApplicationRequest request);
    }
}
