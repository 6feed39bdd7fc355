/*
 * Contract for reading a hardware serial number.
 */
namespace ElreNix.Interfaces.Services
{
    public interface IHardwareDetectionService
    {
        string GetSerialNumber();
    }
}
