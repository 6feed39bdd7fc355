/*
 * Checks the licence rules directly on the service classes, without going through the listener.
 * Dates are taken relative to now, so each case falls just on one side of the checker's limits.
 * Every test that touches storage first calls Service.Reset. It then reads back through new
 * repository instances, so what it sees comes from the file.
 */
using System;
using ElreNix.Model.Messaging.Applications.Enum;
using ElreNix.Model.Messaging.Base;
using ElreNix.Model.Messaging.Internal;
using ElreNix.Model.Messaging.Internal.Enum;
using ElreNix.Model.Storing;
using ElreNix.Model.Storing.Enum;
using ElreNix.Services.ApplicationLicenseManager;
using ElreNix.Services.InternalLicenseManager;
using ElreNix.Services.LicensesRepository;
using ElreNix.Services.LicensesUpdaterManager;
using ElreNix.Services.SerialRepository;
using Xunit;

namespace ElreNix.Tests
{
    /// <summary>
    /// The rules under the listener's commands: the licence check, registration with the licence
    /// server out of reach, the saved serial and the periodic update.
    /// </summary>
    public class LicenseRulesTests
    {
        [Fact]
        public void LicenseCheckerExpiresWarnsUnderEightWholeDaysAndPassesOtherwise()
        {
            var checker = new LicenseChecker();
            // Only ValidUntil is set, so each case tests the licence period alone.
            ResponseType Check(DateTime? validUntil) => checker.CheckLicense(new BaseLicenseInfo {ValidUntil = validUntil}).ResponseType;

            Assert.Equal(ResponseType.Expired, Check(DateTime.UtcNow.AddMinutes(-1)));
            // Seven days and 23 hours is less than eight whole days, so the check warns; eight
            // days and one hour passes.
            Assert.Equal(ResponseType.Warning, Check(DateTime.UtcNow.AddDays(7).AddHours(23)));
            Assert.Equal(ResponseType.Success, Check(DateTime.UtcNow.AddDays(8).AddHours(1)));
            // A licence with no end date passes.
            Assert.Equal(ResponseType.Success, Check(null));
            // The update check reads ValidForUpdatesUntil instead and applies the same expiry
            // rule.
            Assert.Equal(ResponseType.Expired, checker.CheckUpdateLicense(new BaseLicenseInfo {ValidForUpdatesUntil = DateTime.UtcNow.AddMinutes(-1)}).ResponseType);
        }

        [Fact]
        public void RegistrationWithTheServerUnreachableKeepsAStoredLicenceInAGracePeriod()
        {
            Service.Reset(licenceServerUp: false);
            var manager = new InternalLicenseManager();
            var request = new RegisterApplicationRequest
            {
                ClientId = "app", SecretKey = "secret", SerialNumber = "SERIAL", InternalRequestType = InternalRequestType.FirstRegistration
            };

            // With no licence stored, a failed registration is a plain Error and nothing is
            // stored.
            var withoutLicence = manager.RegisterApplication(request);
            Assert.Equal(ResponseType.Error, withoutLicence.ResponseType);
            Assert.Equal("License cannot be validated offline. Please connect to the internet.", withoutLicence.Message);
            Assert.Empty(new LocalLicensesRepository().GetAllLicenseInformations());

            Service.Store(new LicenseInformation {ClientId = "app", ClientSecret = "secret", CredentialsType = CredentialsType.Serial});
            // With a licence stored, the same failure answers Fatal and turns that licence into a
            // grace-period one, still the only entry.
            var withLicence = manager.RegisterApplication(request);
            Assert.Equal(ResponseType.Fatal, withLicence.ResponseType);
            Assert.Equal(withoutLicence.Message, withLicence.Message);
            var stored = Assert.Single(new LocalLicensesRepository().GetAllLicenseInformations());
            Assert.Equal(CredentialsType.GracePeriod, stored.CredentialsType);
        }

        [Fact]
        public void SerialRepositoryKeepsASerialOrUserAndPassword()
        {
            Service.Reset();
            var repository = new SerialRepository();

            // The three saves cover a user name and password pair, a plain serial and an empty
            // value. Each is read back by a new instance, so the value comes from storage.
            repository.SaveSerial("user@example.com/pass");
            Assert.Equal("user@example.com/pass", new SerialRepository().GetSerial());

            repository.SaveSerial("SERIAL");
            Assert.Equal("SERIAL", new SerialRepository().GetSerial());

            repository.SaveSerial(string.Empty);
            Assert.Equal(string.Empty, new SerialRepository().GetSerial());
        }

        [Fact]
        public void PeriodicUpdateGoesOnPastARefusedLicence()
        {
            Service.Reset();
            new SerialRepository().SaveSerial("SERIAL");
            // The first licence's refresh is refused; its token staying the same shows the catch
            // left it untouched while the loop went on to the second licence.
            Service.Store(new LicenseInformation {ClientId = "first", ClientSecret = "s", CredentialsType = CredentialsType.Serial, AccessToken = "token"});
            Service.Store(new LicenseInformation {ClientId = "second", ClientSecret = "s", CredentialsType = CredentialsType.GracePeriod});

            new LicensesUpdaterManager().UpdateLocalLicenses();

            var licenses = new LocalLicensesRepository().GetAllLicenseInformations();
            // Both licences remain, so neither the refusal nor the re-registration removed
            // anything.
            Assert.Equal(2, licenses.Count);
            Assert.Equal("token", licenses[0].AccessToken);
            // The grace-period licence is still in its grace period after RegisterAgain.
            Assert.Equal(CredentialsType.GracePeriod, licenses[1].CredentialsType);
        }
    }
}
