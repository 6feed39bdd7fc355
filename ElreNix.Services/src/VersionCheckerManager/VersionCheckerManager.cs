/*
 * Tells whether a newer version is available by comparing the deploy manifest's remote version
 * with the current version using Version ordering.
 */
using System;
using ElreNix.Interfaces;
using ElreNix.Interfaces.Services;
using ElreNix.Services.DeployManifestAccessor;
using log4net;

namespace ElreNix.Services.VersionCheckerManager
{
    public class VersionCheckerManager : IVersionChecker
    {
        private readonly IDeployManifestAccessor deployManifestAccessor;
        private readonly ILog logger = LogManager.GetLogger(typeof(VersionCheckerManager));

        public VersionCheckerManager()
        {
            deployManifestAccessor = new DeployManifestAccessor.DeployManifestAccessor();
        }

        public bool HasNewVersion()
        {
            return CheckForUpdate();
        }

        private bool CheckForUpdate()
        {
            logger.Info("Start checking for the updates...");

            try
            {
                Version currentVersion = deployManifestAccessor.GetCurrentVersion();
                // Only a strictly greater remote version counts; an equal one gives false.
                return deployManifestAccessor.GetRemoteVersion() > currentVersion;
            }
            catch (Exception e)
            {
                logger.Error($"Error of checking updates:  {e}", e);
                // The error is logged and then rethrown, so callers must handle a failure of
                // either version lookup.
                throw;
            }
        }
    }
}
