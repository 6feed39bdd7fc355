/*
 * Asks WMI for every disk drive and returns the trimmed serial number of the first one whose PNP
 * device id contains Branding.DeviceId, ignoring case. Any failure during the query is logged as a
 * warning and, like finding no match, gives an empty string.
 */
using System;
using System.Management;
using ElreNix.Interfaces.Services;
using ElreNix.Model;
using log4net;

namespace ElreNix.Services.HardwareDetectionManager
{
    public class HardwareDetectionManager : IHardwareDetectionService
    {
        private readonly ILog logger = LogManager.GetLogger(typeof(HardwareDetectionManager));

        /// <summary>
        /// The serial number of the i3 drive whose device id holds Branding.DeviceId, read through
        /// WMI; empty when no such drive answers.
        /// </summary>
        public string GetSerialNumber()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT PNPDeviceID, SerialNumber FROM Win32_DiskDrive"))
                {
                    foreach (var drive in searcher.Get())
                    {
                        // A missing device id or serial counts as an empty string instead of
                        // throwing.
                        if ((drive["PNPDeviceID"] as string ?? "").IndexOf(Branding.DeviceId, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            return (drive["SerialNumber"] as string ?? "").Trim();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Warn("Hardware detection failed: " + e.Message);
            }

            return string.Empty;
        }
    }
}
