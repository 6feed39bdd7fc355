using ElreNix.Interfaces;
using ElreNix.Interfaces.Services;
using log4net.Config;

namespace ElreNix.Services
{
    /// <summary>
    /// Starts the licence service: the scheduler, then the listener on localhost.
    /// </summary>
    class Program
    {
        static void Main()
        {
            XmlConfigurator.Configure();
            IShedulerService sheduler = new TimerShedulerManager.TimerShedulerManager();
            sheduler.StartShedule();
            ILicenseManagerListener listener = new TcpListener.TcpLicenseManagerListener();
            listener.StartListen();
        }
    }
}
