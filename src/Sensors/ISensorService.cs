/*
 * Minimal contract for a sensor-driven service that can be started and stopped.
 */
namespace BeSafePlus.Sensors;

public interface ISensorService
{
    void Start();
    void Stop();
}
