/*
 * Drives the running listener as a client would, one command per test. LMClient handles single
 * answers, and Service.Client keeps a socket open to read several answers in turn. The constructor
 * calls Service.Reset before every test, and the tests then expect nothing to be stored. Together
 * they show which commands answer at once, which ones hold the socket until
 * PeriodicalLicenseChecker can answer, and that the socket closes after the final answer.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using ElreNix.Model;
using ElreNix.Model.ClientModel;
using ElreNix.Model.Messaging.Applications;
using ElreNix.Model.Messaging.Applications.Enum;
using ElreNix.Model.Messaging.Internal;
using ElreNix.Model.Messaging.Internal.Enum;
using ElreNix.Model.Proxy;
using ElreNix.Model.Storing;
using ElreNix.Model.Storing.Enum;
using ElreNix.Services.ProxyService;
using ElreNix.Services.TcpListener;
using Xunit;

namespace ElreNix.Tests
{
    /// <summary>
    /// Each command of the listener, asked by a client on localhost:6000.
    /// </summary>
    public class ListenerTests
    {
        /// <summary>
        /// The client id and secret used by every licence and command in these tests.
        /// </summary>
        private static readonly ApplicationRequest App = new ApplicationRequest {ClientId = "app", SecretKey = "secret"};

        public ListenerTests()
        {
            Service.Reset();
        }

        private static ApplicationRequest Command(string name)
        {
            return new ApplicationRequest {CommandName = name, ClientId = App.ClientId, SecretKey = App.SecretKey};
        }

        /// <summary>
        /// Builds a serial licence for App with the given end dates, where null means no end date.
        /// </summary>
        private static LicenseInformation License(DateTime? validUntil, DateTime? validForUpdatesUntil = null)
        {
            return new LicenseInformation
            {
                ClientId = App.ClientId, ClientSecret = App.SecretKey, CredentialsType = CredentialsType.Serial,
                SerialNumber = "SERIAL", ValidUntil = validUntil, ValidForUpdatesUntil = validForUpdatesUntil
            };
        }

        [Fact]
        public void CheckLicenseAnswersForTheStoredLicence()
        {
            Service.Store(License(DateTime.UtcNow.AddDays(2)));

            var response = LMClient.SendMessageFromSocket<ApplicationResponse>(Command("CheckLicense"));

            // Two days left is under the eight-day limit, so the check warns.
            Assert.Equal(ResponseType.Warning, response.ResponseType);
            Assert.Equal("License will expire soon.", response.Message);
        }

        [Fact]
        public void CheckLicenseWithoutLicenceWaitsUntilOneIsStored()
        {
            using (var client = new Service.Client(Command("CheckLicense")))
            {
                // While no licence exists, the first answer comes at once and the socket stays
                // open.
                var first = client.Next();
                Assert.Equal(ResponseType.SystemError, first.ResponseType);
                Assert.Equal("License doesn't exist", first.Message);

                Service.Store(License(null));

                // The stored licence has no end date, so the next poll, within three seconds,
                // answers Success.
                Assert.Equal(ResponseType.Success, client.Next().ResponseType);
                // Null shows that the socket was closed after the final answer.
                Assert.Null(client.Next());
            }
        }

        [Fact]
        public void ExpiredLicenceIsAnsweredAgainOnlyOnceRenewedWithTheCheckAsked()
        {
            Service.Store(License(DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(-1)));

            using (var licenceClient = new Service.Client(Command("CheckLicense")))
            using (var updateClient = new Service.Client(Command("CheckUpdateLicense")))
            {
                // Both checks answer Expired at once and then keep polling, because Expired does
                // not end the wait.
                Assert.Equal(ResponseType.Expired, licenceClient.Next().ResponseType);
                Assert.Equal(ResponseType.Expired, updateClient.Next().ResponseType);

                // Longer than a check interval: the expired licence is not answered again.
                Thread.Sleep(4000);
                Service.Store(License(null, DateTime.UtcNow.AddDays(3)));

                // With no end date the licence check succeeds. The update check ends with a
                // warning, because three days is under the limit.
                Assert.Equal(ResponseType.Success, licenceClient.Next().ResponseType);
                Assert.Equal("Update license will expire soon.", updateClient.Next().Message);
                Assert.Null(licenceClient.Next());
                Assert.Null(updateClient.Next());
            }
        }

        [Fact]
        public void CheckLicenseWithSavedSerialRegistersFirst()
        {
            // A saved serial makes the next check try to register with it first.
            LMClient.SendMessageFromSocket<ApplicationResponse>(new SaveSerialRequest {CommandName = "SaveSerial", SerialNumber = "SERIAL"});

            using (var client = new Service.Client(Command("CheckLicense")))
            {
                // The registration is refused first, and then the check still finds no licence.
                Assert.Equal("Unable to validate the license", client.Next().Message);
                Assert.Equal("License doesn't exist", client.Next().Message);
            }
        }

        [Fact]
        public void CheckUpdateLicenseAnswersForTheUpdatePeriod()
        {
            // Three days left in the update period triggers the update warning, while the licence
            // period has no end.
            Service.Store(License(null, DateTime.UtcNow.AddDays(3)));

            var response = LMClient.SendMessageFromSocket<ApplicationResponse>(Command("CheckUpdateLicense"));

            Assert.Equal(ResponseType.Warning, response.ResponseType);
            Assert.Equal("Update license will expire soon.", response.Message);
        }

        [Fact]
        public void RegisterApplicationBySerialCredentialsAndGracePeriod()
        {
            ApplicationResponse Register(InternalRequestType type) =>
                LMClient.SendMessageFromSocket<ApplicationResponse>(new RegisterApplicationRequest
                {
                    CommandName = "RegisterApplication", ClientId = App.ClientId, SecretKey = App.SecretKey,
                    InternalRequestType = type, SerialNumber = "SERIAL", UserName = "user@example.com", Password = "pass"
                });

            // The stand-in licence server refuses both kinds of activation.
            Assert.Equal("Unable to validate the license", Register(InternalRequestType.Serial).Message);
            // The Abode type is refused as well and answers Error.
            Assert.Equal(ResponseType.Error, Register(InternalRequestType.Abode).ResponseType);

            // A grace-period registration does not wait for the server: it stores the licence and
            // answers Fatal, asking for a later sync.
            var grace = Register(InternalRequestType.GracePeriod);
            Assert.Equal(ResponseType.Fatal, grace.ResponseType);
            Assert.StartsWith("License is created but needs to sync with server", grace.Message);
            // A second grace-period registration with the same client id and secret is turned
            // down.
            Assert.Equal("License already exist", Register(InternalRequestType.GracePeriod).Message);
        }

        [Fact]
        public void GetLicensesListsTheStoredLicences()
        {
            Service.Store(License(new DateTime(2031, 5, 4)));

            // GetLicensesRequest carries no client id and lists every stored licence.
            var response = LMClient.SendMessageFromSocket<GetLicensesResponse>(new GetLicensesRequest());

            var license = Assert.Single(response.Licenses);
            Assert.Equal(App.ClientId, license.ClientId);
            // ValidUntilText gives the end date as month, day and year, separated by dashes.
            Assert.Equal("05-04-2031", license.ValidUntilText);
        }

        [Fact]
        public void RevokeLicenseRemovesARefusedLicenceAndKeepsAGracePeriodOne()
        {
            var revoke = new RevokeLicenseRequest(App.ClientId, App.SecretKey);
            // Revoking with nothing stored answers at once.
            Assert.Equal("License doesn't exist", LMClient.SendMessageFromSocket<ApplicationResponse>(revoke).Message);

            Service.Store(License(null));
            var refused = LMClient.SendMessageFromSocket<ApplicationResponse>(revoke);
            // The server refuses the revoke, so the answer is Fatal and the licence is removed
            // locally, as the empty list below shows.
            Assert.Equal(ResponseType.Fatal, refused.ResponseType);
            Assert.Empty(LMClient.SendMessageFromSocket<GetLicensesResponse>(new GetLicensesRequest()).Licenses);

            Service.Store(new LicenseInformation {ClientId = App.ClientId, ClientSecret = App.SecretKey, CredentialsType = CredentialsType.GracePeriod});
            // A grace-period licence cannot be revoked while the server is out of reach.
            Assert.Equal("License cannot be revoked offline. Please connect to the internet.",
                LMClient.SendMessageFromSocket<ApplicationResponse>(revoke).Message);
            // A single entry after the offline refusal shows the grace-period licence was kept.
            Assert.Single(LMClient.SendMessageFromSocket<GetLicensesResponse>(new GetLicensesRequest()).Licenses);
        }

        [Fact]
        public void SaveSerialThenGetSerialGivesTheSerialOrTheUserName()
        {
            var save = LMClient.SendMessageFromSocket<ApplicationResponse>(new SaveSerialRequest {CommandName = "SaveSerial", SerialNumber = "user@example.com/pass"});
            Assert.Equal(ResponseType.Success, save.ResponseType);

            // GetSerial answers with only the part before the slash, so the password is not sent
            // back.
            Assert.Equal("user@example.com", LMClient.SendMessageFromSocket<ApplicationResponse>(Command("GetSerial")).Message);

            // A request longer than one read of the listener.
            var longSerial = new string('S', 3000);
            LMClient.SendMessageFromSocket<ApplicationResponse>(new SaveSerialRequest {CommandName = "SaveSerial", SerialNumber = longSerial});
            // Getting all 3000 characters back shows the listener joins several reads into one
            // request.
            Assert.Equal(longSerial, LMClient.SendMessageFromSocket<ApplicationResponse>(Command("GetSerial")).Message);
        }

        [Fact]
        public void GetProxyWaitsForStoredSettingsThenAnswersAtOnce()
        {
            var repository = new ProxyRepository();
            using (var client = new Service.Client(Command("GetProxy")))
            {
                // Saving any settings, here the No Proxy type, produces an encrypted proxy and
                // ends the client's wait.
                repository.SaveProxySettings(new ProxySettings {ProxyType = new ProxyType {Id = 2, Name = "No Proxy"}});

                var response = client.Next();
                Assert.Equal(ResponseType.Success, response.ResponseType);
                // The client receives exactly the stored encrypted string.
                Assert.Equal(repository.GetEncryptedProxy(), response.Message);
            }

            // Once settings exist, a new GetProxy is answered on the first check without waiting.
            Assert.Equal(repository.GetEncryptedProxy(), LMClient.SendMessageFromSocket<ApplicationResponse>(Command("GetProxy")).Message);
        }

        [Fact]
        public void ListenerGivesUpOnABusyPortAndStopsWhenStopped()
        {
            // A second listener on the same port must return from StartListen within five seconds
            // instead of blocking.
            var second = new Thread(new TcpLicenseManagerListener().StartListen);
            second.Start();
            Assert.True(second.Join(5000));

            try
            {
                // Stopping the shared listener must end its thread and free the port, so the
                // connection below is refused.
                Service.Listener.StopListen();
                Assert.True(Service.ListenerThread.Join(5000));
                Assert.Throws<SocketException>(() => new TcpClient("localhost", Configuration.ListeningPort));
            }
            finally
            {
                // The listener is restarted in finally, so the other tests still find one even
                // when an assertion fails.
                Service.StartListener();
            }

            // An answer here shows that the restarted listener serves commands.
            Assert.Equal("Command doesn't exist", LMClient.SendMessageFromSocket<ApplicationResponse>(Command("Unknown")).Message);
        }

        [Fact]
        public void UnknownCommandIsAnError()
        {
            // A command name the listener does not know is answered with an error message rather
            // than a silent close.
            Assert.Equal("Command doesn't exist", LMClient.SendMessageFromSocket<ApplicationResponse>(Command("Unknown")).Message);
        }

        [Fact]
        public void OpenUiClosesWithoutAnError()
        {
            // OpenUi closes the socket without an answer, which reads as null.
            Assert.Null(LMClient.SendMessageFromSocket<ApplicationResponse>(new OpenUiRequest {ClientId = App.ClientId, SecretKey = App.SecretKey}));
        }
    }
}
