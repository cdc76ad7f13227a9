/*
 * Contract for background work that can be told to stop.
 */
namespace BeSafePlus.Services.Interfaces
{
    public interface IBackgroundWork
    {
        void StopWork();
    }
}
