/*
 * Startup runs in a fixed order on one thread: log4net is configured first so every later step can
 * log, a failing version check is logged and skipped, and listening starts last.
 */
using System;
using System.IO;
using ElreNix.Interfaces;
using ElreNix.Interfaces.Services;
using ElreNix.Model;
using log4net;
using log4net.Config;

namespace ElreNix.Services
{
    /// <summary>
    /// Starts the licence service: the scheduler, the updater where a newer version is published,
    /// then the listener on localhost.
    /// </summary>
    class Program
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(Program));

        static void Main()
        {
            XmlConfigurator.Configure();
            IShedulerService sheduler = new TimerShedulerManager.TimerShedulerManager();
            sheduler.StartShedule();
            try
            {
                IVersionChecker versionChecker = new VersionCheckerManager.VersionCheckerManager();
                var hasNewVersion = versionChecker.HasNewVersion();
                logger.Info(hasNewVersion ? "A newer version is published: starting the updater" : "No newer version is published");
                if (hasNewVersion)
                {
                    // The updater's path is wrapped in quotes so that a program folder containing
                    // spaces stays one command-line token.
                    ProcessAsUser.ProcessAsUser.Launch("\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Branding.UpdaterExecutableName) + "\"");
                }
            }
            catch (Exception)
            {
                // Any exception from the check or from launching the updater ends up here, so
                // neither one keeps the listener from starting.
                logger.Warn("The version check failed; the service goes on");
            }

            ILicenseManagerListener listener = new TcpListener.TcpLicenseManagerListener();
            listener.StartListen();
        }
    }
}
