/*
 * Contract for starting the scheduled work.
 */
namespace ElreNix.Interfaces.Services
{
    public interface IShedulerService
    {
        void StartShedule();
    }
}
