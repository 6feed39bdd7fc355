/*
 * Contract for holding a client's socket until its licence or proxy can be answered.
 */
using System.Net.Sockets;
using ElreNix.Model.Messaging.Applications;

namespace ElreNix.Interfaces.Services
{
    public interface IPeriodicalLicenseChecker
    {
        void StartPeriodicalChecking(Socket handler, ApplicationRequest request);
        void StartPeriodicalCheckingProxy(Socket handler);
    }
}
