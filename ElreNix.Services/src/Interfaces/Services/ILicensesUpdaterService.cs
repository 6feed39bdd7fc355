/*
 * Contract for refreshing every stored licence from the licence server.
 */
namespace ElreNix.Interfaces.Services
{
    public interface ILicensesUpdaterService
    {
        void UpdateLocalLicenses();
    }
}
