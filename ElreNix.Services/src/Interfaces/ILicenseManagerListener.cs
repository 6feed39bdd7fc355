/*
 * Contract for the listener that starts taking client commands.
 */
namespace ElreNix.Interfaces
{
    public interface ILicenseManagerListener
    {
        void StartListen();
    }
}
