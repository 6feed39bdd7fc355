/*
 * Contract that tells whether a newer version is available.
 */
namespace ElreNix.Interfaces.Services
{
    public interface IVersionChecker
    {
        bool HasNewVersion();
    }
}
