/*
 * Contract for the licence server calls: activation by serial or by credentials, and a refresh,
 * each giving tokens and licence information, plus a revoke that answers like a local command.
 */
using ElreNix.Model.Messaging.Applications;
using ElreNix.Model.Messaging.Internal;
using ElreNix.Model.Messaging.Remote;
using ElreNix.Model.Messaging.Remote.Api;

namespace ElreNix.Interfaces.Services
{
    public interface IRemoteConnectionService
    {
        ActivationResponse SerialActivation(SerialActivationRequest request);
        ActivationResponse CredentialsActivation(CredetialsActivationRequest request);
        ActivationResponse RefreshLicense(AccessTokenRequest request);
        ApplicationResponse RevokeLicense(AccessTokenRequest request);
    }
}
