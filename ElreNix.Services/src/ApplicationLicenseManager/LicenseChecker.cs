/*
 * Compares a license's expiry dates with the current time and turns the outcome into a response. A
 * date that has passed gives Expired, seven or fewer whole days left gives Warning with a message,
 * and more time or no date at all gives Success. The current time comes from
 * WebTimeCheckerManager, and when that returns DateTime.MinValue the local UTC clock is used
 * instead. Any exception is caught and returned as SystemError carrying the exception message.
 */
using System;
using ElreNix.Interfaces.Services;
using ElreNix.Model.Messaging.Applications;
using ElreNix.Model.Messaging.Applications.Enum;
using ElreNix.Model.Messaging.Base;
using ElreNix.Services.WebTimeCheckerManager;

namespace ElreNix.Services.ApplicationLicenseManager
{
    public class LicenseChecker : ILicenseChecker
    {
        private readonly ITimeCheckerService timeCheckerService;

        public LicenseChecker()
        {
            timeCheckerService = new WebTimeCheckerManager.WebTimeCheckerManager();
        }

        public ApplicationResponse CheckLicense(BaseLicenseInfo license)
        {
            try
            {
                if (license.ValidUntil != null)
                {
                    var dateTimeNow = this.timeCheckerService.GetRealDateTime();
                    // DateTime.MinValue from the time service is taken to mean no time was
                    // obtained.
                    if (dateTimeNow == DateTime.MinValue)
                    {
                        dateTimeNow = DateTime.UtcNow;
                    }

                    // A license whose end equals the current time already counts as expired.
                    if (license.ValidUntil <= dateTimeNow)
                    {
                        return new ApplicationResponse {ResponseType = ResponseType.Expired};
                    }

                    var dataDiference = license.ValidUntil - dateTimeNow;
                    // Days counts whole days and drops the rest: 7 days 23 hours left gives 7 and
                    // a Warning, 8 days 1 hour gives 8 and Success, and 6 hours left gives 0 and a
                    // Warning.
                    if (dataDiference.Value.Days <= 7)
                    {
                        return new ApplicationResponse
                        {
                            ResponseType = ResponseType.Warning,
                            Message = "License will expire soon."
                        };
                    }

                    return new ApplicationResponse {ResponseType = ResponseType.Success};
                }
                else if (license.ValidUntil == null)
                {
                    // A license with no end date never expires.
                    return new ApplicationResponse {ResponseType = ResponseType.Success};
                }
            }
            catch (Exception e)
            {
                return new ApplicationResponse {ResponseType = ResponseType.SystemError, Message = e.Message};
            }

            return new ApplicationResponse { ResponseType = ResponseType.Success };
        }

        public ApplicationResponse CheckUpdateLicense(BaseLicenseInfo license)
        {
            try
            {
                // With no update end date the check falls through to Success below.
                if (license.ValidForUpdatesUntil != null)
                {
                    var dateTimeNow = this.timeCheckerService.GetRealDateTime();
                    if (dateTimeNow == DateTime.MinValue)
                    {
                        dateTimeNow = DateTime.UtcNow;
                    }
                    if (license.ValidForUpdatesUntil <= dateTimeNow)
                    {
                        return new ApplicationResponse { ResponseType = ResponseType.Expired };
                    }

                    var dataDiference = license.ValidForUpdatesUntil - dateTimeNow;
                    // The same whole-day rule as in CheckLicense: 7 or fewer days left gives a
                    // Warning.
                    if (dataDiference.Value.Days <= 7)
                    {
                        return new ApplicationResponse
                        {
                            ResponseType = ResponseType.Warning,
                            Message = "Update license will expire soon."
                        };
                    }
                }

                return new ApplicationResponse { ResponseType = ResponseType.Success };
            }
            catch (Exception e)
            {
                // The exception message is passed on to the caller unchanged.
                return new ApplicationResponse { ResponseType = ResponseType.SystemError, Message = e.Message };
            }
        }
    }
}
