/*
 * Contract that encrypts a string into a stream and decrypts it back.
 */
using System.IO;

namespace ElreNix.Interfaces
{
    public interface IDataProtectionService
    {
        void EncyptData(string data, Stream stream);
        string DecryptData(Stream stream);
    }
}
