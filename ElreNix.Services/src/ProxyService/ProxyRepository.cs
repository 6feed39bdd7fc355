using System;
using System.IO;
using ElreNix.Interfaces;
using ElreNix.Interfaces.Services.Proxy;
using ElreNix.Model;
using ElreNix.Model.Proxy;
using ElreNix.Services.DataProtectionsManager;
using Newtonsoft.Json;

namespace ElreNix.Services.ProxyService
{
    /// <summary>
    /// The proxy settings, encrypted in the data folder.
    /// </summary>
    public class ProxyRepository : IProxyRepository
    {
        private readonly IDataProtectionService dataProtectionService = new DataProtectionManager();
        private readonly string filePath;

        public ProxyRepository()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Branding.DataFolderName);
            Directory.CreateDirectory(folder);
            filePath = Path.Combine(folder, "proxy.dat");
        }

        /// <summary>
        /// Null when no settings are stored.
        /// </summary>
        public ProxySettings GetProxySettings()
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            using (var stream = File.OpenRead(filePath))
            {
                return JsonConvert.DeserializeObject<ProxySettings>(dataProtectionService.DecryptData(stream));
            }
        }

        public void SaveProxySettings(ProxySettings proxySettings)
        {
            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                dataProtectionService.EncyptData(JsonConvert.SerializeObject(proxySettings), stream);
            }
        }

        /// <summary>
        /// The stored settings as they lie encrypted, in hexadecimal (Base64 may hold the "/f" that ends
        /// a reply); empty when none are stored.
        /// </summary>
        public string GetEncryptedProxy()
        {
            return File.Exists(filePath) ? BitConverter.ToString(File.ReadAllBytes(filePath)).Replace("-", "") : string.Empty;
        }
    }
}
