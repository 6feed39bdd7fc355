/*
 * Makes the HTTP calls to the licence server. Each public method builds a fresh HttpClient from
 * the stored proxy settings and disposes it at the end. Activation by serial, by credentials or by
 * refresh token all end in Activate, which posts a token request and then fetches the licence
 * information with the token it received, returning both. Send blocks on each request, turns the
 * status into a result or an exception, and parses the JSON body. Revoke posts with the caller's
 * access token and maps the server's answer into an ApplicationResponse.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using ElreNix.Interfaces.Services;
using ElreNix.Interfaces.Services.Proxy;
using ElreNix.Model;
using ElreNix.Model.Exceptions;
using ElreNix.Model.Messaging.Applications;
using ElreNix.Model.Messaging.Applications.Enum;
using ElreNix.Model.Messaging.Internal;
using ElreNix.Model.Messaging.Remote;
using ElreNix.Model.Messaging.Remote.Api;
using ElreNix.Services.ProxyService;
using Newtonsoft.Json;

namespace ElreNix.Services.RemoteConnectionManager
{
    /// <summary>
    /// Talks to the licence server through the stored proxy settings. A refusal status throws
    /// BadRequestException, a server error SetGracePeriodException; an unreachable server surfaces
    /// as an AggregateException around HttpRequestException.
    /// </summary>
    public class RemoteConnectionManager : IRemoteConnectionService
    {
        /// <summary>
        /// These are the proxy type ids that CreateClient checks. Every other id, such as id 2
        /// saved under the name No Proxy in the listener tests, connects directly.
        /// </summary>
        private const int AutoDetectProxyTypeId = 1;
        private const int HttpProxyTypeId = 3;

        private readonly IProxyRepository proxyRepository = new ProxyRepository();

        public ActivationResponse SerialActivation(SerialActivationRequest request)
        {
            using (var client = CreateClient())
            {
                // The serial request becomes the token request body, which Post serializes to
                // JSON.
                return Activate(client, new AccessTokenRemoteRequest(request));
            }
        }

        /// <summary>
        /// The password grant at the credentials address gives a token that is then exchanged for a
        /// licensing token.
        /// </summary>
        public ActivationResponse CredentialsActivation(CredetialsActivationRequest request)
        {
            using (var client = CreateClient())
            {
                // Both requests share one client and so one proxy setup, and the first answer
                // feeds the second request.
                var credentialsResponse = Post<CredentialsRemoteResponse>(client,
                    Configuration.BaseCredentialsAdress + Configuration.CredentialsUrl, new AccessTokenRemoteRequest(request));
                return Activate(client, new AccessTokenRemoteRequest(credentialsResponse, request));
            }
        }

        public ActivationResponse RefreshLicense(AccessTokenRequest request)
        {
            using (var client = CreateClient())
            {
                return Activate(client, new RefreshTokenRemoteRequest(request));
            }
        }

        public ApplicationResponse RevokeLicense(AccessTokenRequest request)
        {
            using (var client = CreateClient())
            {
                var message = new HttpRequestMessage(HttpMethod.Post, Configuration.BaseServerAdress + Configuration.RevokeUrl);
                // The bearer header carries the stored access token, and the request has no body.
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", request.AccessToken);
                var response = Send<RevokeLicenseResponse>(client, message);
                // A successful status whose body reports Success false becomes Error rather than
                // an exception.
                return new ApplicationResponse
                {
                    ResponseType = response.Success ? ResponseType.Success : ResponseType.Error,
                    Message = response.Message
                };
            }
        }

        /// <summary>
        /// Asks the token address for a licensing token, then the licence information with it.
        /// </summary>
        private static ActivationResponse Activate(HttpClient client, object tokenRequest)
        {
            // If the token request fails, the exception is thrown before the licence information
            // is requested, so a half-filled response is never returned.
            var token = Post<AccessTokenRemoteResponse>(client, Configuration.BaseServerAdress + Configuration.AccessTokenUrl, tokenRequest);
            var message = new HttpRequestMessage(HttpMethod.Get, Configuration.BaseServerAdress + Configuration.LicenseInfrormationUrl);
            message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            return new ActivationResponse
            {
                AccessTokenRemoteResponse = token,
                LicenseInfoRemoteResponse = Send<LicenseInfoRemoteResponse>(client, message)
            };
        }

        private static T Post<T>(HttpClient client, string address, object body)
        {
            return Send<T>(client, new HttpRequestMessage(HttpMethod.Post, address)
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            });
        }

        private static T Send<T>(HttpClient client, HttpRequestMessage message)
        {
            // Blocking on Result keeps every public method synchronous for its callers.
            var response = client.SendAsync(message).Result;
            // The body is read before the status is checked, so the JSON error of a refusal can
            // still be parsed.
            var body = response.Content.ReadAsStringAsync().Result;
            // For example, a 503 throws SetGracePeriodException, a 401 goes to the refusal branch,
            // and a 200 is parsed as T.
            if ((int) response.StatusCode >= 500)
            {
                throw new SetGracePeriodException($"The licence server failed: {(int) response.StatusCode} {response.ReasonPhrase}");
            }

            if (!response.IsSuccessStatusCode)
            {
                var error = JsonConvert.DeserializeObject<ErrorResponse>(body);
                // The message falls back from the error description to the error code and then to
                // the reason phrase. An empty or null JSON body therefore still produces a
                // message.
                throw new BadRequestException(error?.ErrorDescription ?? error?.Error ?? response.ReasonPhrase);
            }

            return JsonConvert.DeserializeObject<T>(body);
        }

        /// <summary>
        /// HTTP uses the stored address, port and credentials; Auto Detect the address and port
        /// that the proxy importer wrote; anything else goes without a proxy.
        /// </summary>
        private HttpClient CreateClient()
        {
            // Setting UseProxy to false keeps the system's default proxy out unless a branch below
            // sets one.
            var handler = new HttpClientHandler {UseProxy = false};
            var settings = proxyRepository.GetProxySettings();
            var autodetectFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                Branding.DataFolderName, "proxyAutodetect.dat");

            if (settings?.ProxyType?.Id == HttpProxyTypeId)
            {
                // A missing port defaults to 80, and the credentials are set whatever the user
                // name holds.
                handler.Proxy = new WebProxy(settings.ProxyAddress, settings.Port ?? 80)
                {
                    Credentials = new NetworkCredential(settings.UserName, settings.Password)
                };
                handler.UseProxy = true;
            }
            else if (settings?.ProxyType?.Id == AutoDetectProxyTypeId && File.Exists(autodetectFile))
            {
                // The first line is the host and the second the port. Without this file, Auto
                // Detect connects directly.
                var lines = File.ReadAllLines(autodetectFile);
                handler.Proxy = new WebProxy(lines[0], int.Parse(lines[1]));
                handler.UseProxy = true;
            }

            return new HttpClient(handler);
        }
    }
}
