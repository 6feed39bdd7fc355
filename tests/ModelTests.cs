/*
 * Checks two models in isolation: the proxy settings model's per-field validation as its proxy
 * type and fields change, and how the licence response reads and writes dates stored as
 * microseconds since the Unix epoch.
 */
using System;
using ElreNix.Model.Messaging.Remote.Api;
using ElreNix.Model.Proxy;
using Newtonsoft.Json;
using Xunit;

namespace ElreNix.Tests
{
    public class ModelTests
    {
        [Fact]
        public void HttpProxyNeedsAddressPortUserAndPasswordOthersNone()
        {
            var model = new ProxySettingsBindableModel {ProxyTypeId = "3"};
            // With type "3" set and every field still empty, the model reports errors before any
            // property is assigned.
            Assert.True(model.HasErrors);
            foreach (var name in new[] {"ProxyAddress", "Port", "UserName", "Password"})
            {
                Assert.NotEmpty(model.GetErrors(name));
            }

            model.ProxyAddress = "proxy.local";
            model.Port = 8080;
            model.UserName = "user";
            // Three of the four required fields are not enough; errors clear only once Password is
            // filled too.
            Assert.True(model.HasErrors);
            model.Password = "secret";
            Assert.False(model.HasErrors);

            model.ProxyAddress = "";
            Assert.NotEmpty(model.GetErrors("ProxyAddress"));
            // Changing the type clears the errors left from HTTP.
            model.ProxyTypeId = "1";
            Assert.False(model.HasErrors);
            Assert.False(new ProxySettingsBindableModel {ProxyTypeId = "2"}.HasErrors);
        }

        [Fact]
        public void EpochMicrosecondsAreReadAndMissingDatesStayNull()
        {
            var json = "{\"valid_until\":1700000000123456,\"valid_for_updates_until\":null," +
                       "\"active_sessions\":[{\"id\":1,\"updated_at\":1000000}]}";
            var response = JsonConvert.DeserializeObject<LicenseInfoRemoteResponse>(json);

            // 1700000000 seconds plus 123456 microseconds; one microsecond is ten ticks, so the
            // fraction becomes AddTicks(1234560).
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc).AddTicks(1234560), response.ValidUntil);
            Assert.Null(response.ValidForUpdatesUntil);
            // 1000000 microseconds is one second after the epoch; DateTime equality compares ticks
            // only, so the missing Utc kind does not matter.
            Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 1), Assert.Single(response.LicenseActiveSessions).UpdatedAt);

            // Serialising writes the same microsecond count back and keeps the missing date as an
            // explicit null.
            var written = JsonConvert.SerializeObject(response);
            Assert.Contains("\"valid_until\":1700000000123456", written);
            Assert.Contains("\"valid_for_updates_until\":null", written);
        }
    }
}
