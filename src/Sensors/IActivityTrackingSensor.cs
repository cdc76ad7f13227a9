/*
 * Contract for a sensor source that raises step-counter, accelerometer and daily-reset events
 * while running.
 */
namespace BeSafePlus.Sensors
{
    public interface IActivityTrackingSensor
    {
        event Action<int, DateTime> StepCounterChangeEvent;
        event Action<float, float, float, DateTime> AccelerometerChangeEvent;
        event Func<Task> ResetStepCountEvent;

        void Start();
        void Stop();
        Task ResetDailySteps();
    }
}
