// Stand-in of the Android.Hardware binding: the phone's step counter and accelerometer, reported
// through the SensorManager to the listeners registered on them.
using StandIns;

namespace Android.Hardware;

public sealed class SensorManager
{
    public Sensor? GetDefaultSensor(SensorType type) => AndroidSystem.Sensors.FirstOrDefault(s => s.Type == type);

    /// <summary>
    /// The sampling period is not passed on here, so it has no effect.
    /// </summary>
    public bool RegisterListener(ISensorEventListener? listener, Sensor? sensor, SensorDelay samplingPeriodUs) =>
        listener != null && sensor != null && AndroidSystem.Register(listener, sensor);

    public void UnregisterListener(ISensorEventListener? listener)
    {
        if (listener != null)
            AndroidSystem.Unregister(listener);
    }
}

public sealed class Sensor(SensorType type, string name)
{
    public SensorType Type { get; } = type;

    public string Name { get; } = name;
}

public sealed class SensorEvent(Sensor sensor, IList<float> values)
{
    public Sensor? Sensor { get; } = sensor;

    public IList<float>? Values { get; } = values;
}

public interface ISensorEventListener
{
    void OnAccuracyChanged(Sensor? sensor, SensorStatus accuracy);

    void OnSensorChanged(SensorEvent? e);
}

public enum SensorType
{
    Accelerometer = 1,
    StepCounter = 19,
}

public enum SensorDelay
{
    Normal = 3,
}

public enum SensorStatus
{
    AccuracyHigh = 3,
}
