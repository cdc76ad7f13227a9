/*
 * Listens to Android's step counter and accelerometer and republishes their readings as .NET
 * events stamped with local time. Start gets the SensorManager, resolves both sensors and
 * registers this object for them; Stop unregisters it. OnSensorChanged routes each event by sensor
 * type. The step counter reports a running total, so HandleStepCounterEvent turns it into deltas
 * against the last total it saw. ResetDailySteps forwards to whatever handler subscribed to
 * ResetStepCountEvent.
 */
using Android.App;
using Android.Content;
using Android.Hardware;
using Android.OS;
using Android.Runtime;
using Android.Util;
using BeSafePlus.Platforms.Android.AndroidSensor;
using BeSafePlus.Sensors;
using Java.Time;
using Microsoft.Maui.ApplicationModel;
using System.Threading.Tasks;

namespace BeSafePlus.Platforms.Android.AndroidSensor;

public class ActivityTrackingSensor : Java.Lang.Object, ISensorEventListener, IActivityTrackingSensor
{
    // Sensor and SensorManager
    private SensorManager? _sensorManager;
    private Sensor? _stepSensor, _accelerometerSensor;

    // Step count event
    private int _currentBaseStepCount;

    // Event when midnight passed and step counter should reset
    public event Func<Task>? ResetStepCountEvent;

    // Event when step counter changes
    public event Action<int, DateTime>? StepCounterChangeEvent;

    // Event when accelerometer changed
    public event Action<float, float, float, DateTime>? AccelerometerChangeEvent;

    /// <summary>
    /// Makes the first reading after construction a baseline that reports zero steps, since the
    /// counter's value is a running total and not a count for this session.
    /// </summary>
    private bool _isFirstReading = true;

    public ActivityTrackingSensor() { }

    public void Start()
    {
        // Uses the application context, so the lookup needs no activity.
        _sensorManager = global::Android.App.Application.Context.GetSystemService(Context.SensorService) as SensorManager;
        if(_sensorManager == null)
        {
            Log.Error(nameof(ActivityTrackingSensor), "Sensormanager null");
            throw new InvalidOperationException($"sensor manager is null");
        }

        // Each missing sensor throws NotSupportedException before any registration, so Start
        // registers both sensors or neither.
        _stepSensor = _sensorManager?.GetDefaultSensor(SensorType.StepCounter)
            ?? throw new NotSupportedException("Could not initialize step counter sensor");

        _accelerometerSensor = _sensorManager?.GetDefaultSensor(SensorType.Accelerometer) 
            ?? throw new NotSupportedException("Could not initialize accelerometer sensor");

        if (_stepSensor != null || _accelerometerSensor != null)
        {
            // The same listener is registered for both sensors at normal delay; OnSensorChanged
            // tells their events apart by sensor type.
            _sensorManager?.RegisterListener(this, _stepSensor, SensorDelay.Normal);
            _sensorManager?.RegisterListener(this, _accelerometerSensor, SensorDelay.Normal);
            Log.Info(nameof(ActivityTrackingSensor), "Sensors registered sucessfully");
        }
        else
        {
            var sensType = _stepSensor?.Type.ToString() ?? _accelerometerSensor?.Type.ToString() ?? "NONE";
            var message = $"Sensor {sensType} was not available";
            Log.Error(nameof(ActivityTrackingSensor), message);
        }
    }

    // Stop listening to sensor
    public void Stop()
    {
        // Unregistering without naming a sensor removes this listener from every sensor at once.
        _sensorManager?.UnregisterListener(this);
    }

    public void OnAccuracyChanged(Sensor? sensor, [GeneratedEnum] SensorStatus accuracy)
    {
    }

    public void OnSensorChanged(SensorEvent? e)
    {
        var sensor = e?.Sensor;
        var values = e?.Values;

        // Events with no sensor or an empty value array are logged and dropped.
        if (sensor is null || values is null || values.Count == 0)
        {
            Log.Info(nameof(ActivityTrackingSensor), "Event from unknown sensor source");
            return;
        }
        // Sensor types other than these two fall through the switch and are ignored.
        switch (sensor.Type)
        {
            case SensorType.Accelerometer:
                HandleAccelerometerEvent(values);
                break;

            case SensorType.StepCounter:
                HandleStepCounterEvent(values);
                break;
        }
    }

    private void HandleStepCounterEvent(IList<float> values)
    {
        // values[0] holds the cumulative total as a float; the cast truncates it.
        var totalSteps = (int)values[0];

        if (_isFirstReading)
        {
            _isFirstReading = false;
            _currentBaseStepCount = totalSteps;
        }

        // Example: with a base of 1200 and a new total of 1215, the delta is 15 and 1215 becomes
        // the base. On the first reading the base equals the total, so the delta is 0.
        var stepsSinceLastEvent = totalSteps - _currentBaseStepCount;
        _currentBaseStepCount = totalSteps;

        StepCounterChangeEvent?.Invoke(stepsSinceLastEvent, DateTime.Now);
    }

    private void HandleAccelerometerEvent(IList<float> values)
    {
        // Needs x, y and z; shorter arrays are skipped.
        if (values.Count >= 3)
        {
            AccelerometerChangeEvent?.Invoke(values[0], values[1], values[2], DateTime.Now);
        }
    }

    public async Task ResetDailySteps()
    {
        // With no subscriber the reset does nothing; the subscriber is awaited, so its exceptions
        // reach the caller.
        if(ResetStepCountEvent is not null)
            await ResetStepCountEvent();
    }
}
