using System.IO;
using System.Security.Cryptography;
using System.Text;
using ElreNix.Interfaces;

namespace ElreNix.Services.DataProtectionsManager
{
    /// <summary>
    /// Encrypts with DPAPI in machine scope, so the service and the UI (running as the user) read
    /// what the other writes.
    /// </summary>
    public class DataProtectionManager : IDataProtectionService
    {
        public void EncyptData(string data, Stream stream)
        {
            var encrypted = ProtectedData.Protect(Encoding.UTF8.GetBytes(data), null, DataProtectionScope.LocalMachine);
            stream.Write(encrypted, 0, encrypted.Length);
        }

        public string DecryptData(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(memory.ToArray(), null, DataProtectionScope.LocalMachine));
            }
        }
    }
}
