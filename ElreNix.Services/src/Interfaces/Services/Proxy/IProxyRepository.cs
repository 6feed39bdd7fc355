/*
 * Contract for the stored proxy settings and the encrypted form that clients receive.
 */
using ElreNix.Model.Proxy;

namespace ElreNix.Interfaces.Services.Proxy
{
    public interface IProxyRepository
    {
        ProxySettings GetProxySettings();
        void SaveProxySettings(ProxySettings proxySettings);
        string GetEncryptedProxy();
    }
}
