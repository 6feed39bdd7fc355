/*
 * Contract that saves and reads back the single saved serial.
 */
namespace ElreNix.Interfaces
{
    public interface ISerialRepository
    {
        void SaveSerial(string serial);
        string GetSerial();
    }
}
