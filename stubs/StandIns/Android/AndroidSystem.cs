// Stand-in of the Android system of an Android 7.1 phone (API 25): it starts the app's application
// and launcher activity, starts and stops services, keeps alarms, sensor listeners, notifications
// and channels, runs enqueued work and delivers broadcasts, as Android does for the calls the app
// makes. All its state lives on the main thread.
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Hardware;
using Android.Runtime;
using Android.Util;
using AndroidX.Work;
using CommunityToolkit.Maui.Views;

namespace StandIns;

public static class AndroidSystem
{
    private static readonly List<(ISensorEventListener Listener, Sensor Sensor)> Listeners = new();
    private static readonly Dictionary<Type, Service> Running = new();
    private static readonly Dictionary<Type, int> Foreground = new();
    private static readonly Dictionary<(Type Receiver, int RequestCode), (long Trigger, PendingIntent Operation)> Alarms = new();
    private static readonly SortedDictionary<int, Notification> Shown = new();
    internal static readonly Dictionary<string, NotificationChannel> Channels = new();
    internal static readonly Sensor[] Sensors = [new(SensorType.StepCounter, "Step Counter"), new(SensorType.Accelerometer, "Accelerometer")];
    private static int _startId;

    public static MainLooper Looper { get; private set; } = null!;

    public static string DataDirectory { get; private set; } = "";

    public static Assembly App { get; private set; } = null!;

    internal static Context? ApplicationContext { get; private set; }

    /// <summary>
    /// Powers the phone on with the app installed and its storage in dataDirectory. The app's home
    /// folder, with its Documents folder, is its data folder, as on Android.
    /// </summary>
    public static void Boot(Assembly app, string dataDirectory)
    {
        App = app;
        DataDirectory = Path.GetFullPath(dataDirectory);
        Directory.CreateDirectory(Path.Combine(DataDirectory, "Documents"));
        Environment.SetEnvironmentVariable("HOME", DataDirectory);
        Listeners.Clear();
        Running.Clear();
        Foreground.Clear();
        Alarms.Clear();
        Shown.Clear();
        Channels.Clear();
        PopupExtensions.Shown.Clear();
        ApplicationContext = null;
        Looper = new MainLooper();
    }

    /// <summary>
    /// Starts the app as Android does: its application, then its launcher activity, whose first
    /// page appears once OnCreate has returned.
    /// </summary>
    public static void Launch()
    {
        var types = App.GetTypes();
        var applicationType = types.Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
        var activityType = types.Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        Looper.Post(() =>
        {
            var application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer)!;
            ApplicationContext = application;
            application.OnCreate();
            var activity = (Activity)Activator.CreateInstance(activityType)!;
            activity.PerformCreate(null);
            Looper.Post(activity.PerformResume);
        });
    }

    /// <summary>
    /// Waits until the work set off has finished, but for what waits on the open popup; false when
    /// the timeout passes first.
    /// </summary>
    public static bool WaitIdle(TimeSpan timeout) => Looper.WaitIdle(() => PopupExtensions.Newest?.OperationsWaiting ?? 0, timeout);

    /// <summary>
    /// The phone shuts down: its services are stopped and the main thread ends.
    /// </summary>
    public static void Shutdown()
    {
        Looper.Run(() =>
        {
            foreach (var type in Running.Keys.ToList())
                Destroy(type);
        });
        Looper.Quit();
    }

    internal static object? GetSystemService(string name) => name switch
    {
        Context.SensorService => new SensorManager(),
        Context.NotificationService => new NotificationManager(),
        Context.AlarmService => new AlarmManager(),
        Context.ActivityService => new ActivityManager(),
        _ => null,
    };

    internal static ComponentName StartService(Intent intent)
    {
        var type = intent.Target ?? throw new ArgumentException("The intent names no service");
        Looper.Post(() =>
        {
            if (!Running.TryGetValue(type, out var service))
            {
                service = (Service)Activator.CreateInstance(type)!;
                Running[type] = service;
                service.OnCreate();
            }
            service.OnStartCommand(intent, 0, ++_startId);
        });
        return new ComponentName(type);
    }

    internal static bool StopService(Type type)
    {
        var wasRunning = Running.ContainsKey(type);
        Looper.Post(() => Destroy(type));
        return wasRunning;
    }

    private static void Destroy(Type type)
    {
        if (!Running.Remove(type, out var service))
            return;
        if (Foreground.Remove(type, out var id))
            Shown.Remove(id);
        service.OnDestroy();
    }

    internal static IList<ActivityManager.RunningServiceInfo> RunningServices(int max) =>
        Running.Keys.Take(max).Select(t => new ActivityManager.RunningServiceInfo { Service = new ComponentName(t) }).ToList();

    internal static void StartForeground(Service service, int id, Notification notification)
    {
        Foreground[service.GetType()] = id;
        Notify(id, notification);
    }

    internal static void Notify(int id, Notification notification)
    {
        Shown[id] = notification;
        Console.WriteLine($"notification: {notification}");
    }

    internal static bool Register(ISensorEventListener listener, Sensor sensor)
    {
        if (!Listeners.Contains((listener, sensor)))
            Listeners.Add((listener, sensor));
        return true;
    }

    internal static void Unregister(ISensorEventListener listener) => Listeners.RemoveAll(l => l.Listener == listener);

    /// <summary>
    /// The sensor of that type reports values to each listener registered on it; returns how many
    /// listen.
    /// </summary>
    public static int SensorChanged(SensorType type, params float[] values)
    {
        var count = 0;
        Looper.Run(() =>
        {
            var listeners = Listeners.Where(l => l.Sensor.Type == type).ToList();
            count = listeners.Count;
            foreach (var (listener, sensor) in listeners)
                listener.OnSensorChanged(new SensorEvent(sensor, values));
        });
        return count;
    }

    internal static void SetAlarm(long triggerAtMillis, PendingIntent operation) =>
        Alarms[(operation.Intent.Target!, operation.RequestCode)] = (triggerAtMillis, operation);

    internal static void CancelAlarm(PendingIntent operation) => Alarms.Remove((operation.Intent.Target!, operation.RequestCode));

    /// <summary>
    /// The scheduled alarm of the receiver with that name goes off now; false when none is set.
    /// </summary>
    public static bool FireAlarm(string receiver)
    {
        var fired = false;
        Looper.Run(() =>
        {
            var alarm = Alarms.Where(a => a.Key.Receiver.Name == receiver).OrderBy(a => a.Value.Trigger).FirstOrDefault();
            if (alarm.Value.Operation is null)
                return;
            Alarms.Remove(alarm.Key);
            Deliver(alarm.Key.Receiver, alarm.Value.Operation.Intent);
            fired = true;
        });
        return fired;
    }

    /// <summary>
    /// Sends the broadcast to each receiver of the app whose IntentFilter asks for the action;
    /// returns their names.
    /// </summary>
    public static IReadOnlyList<string> SendBroadcast(string action)
    {
        var receivers = App.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(BroadcastReceiver))
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)))
            .ToList();
        foreach (var receiver in receivers)
            Deliver(receiver, new Intent(action));
        return receivers.Select(r => r.Name).ToList();
    }

    private static void Deliver(Type receiverType, Intent intent) => Looper.Post(() =>
    {
        var receiver = (BroadcastReceiver)Activator.CreateInstance(receiverType)!;
        receiver.OnReceive(ApplicationContext, intent);
    });

    /// <summary>
    /// Runs the work on a worker thread as WorkManager does, again while it asks for a retry, each
    /// run with its attempt count.
    /// </summary>
    internal static void Enqueue(WorkRequest request)
    {
        Looper.OperationStarted();
        ThreadPool.QueueUserWorkItem(_ =>
        {
            try
            {
                for (var attempt = 0; ; attempt++)
                {
                    ListenableWorker.Result result;
                    try
                    {
                        var worker = (Worker)Activator.CreateInstance(request.WorkerType, ApplicationContext, new WorkerParameters(attempt))!;
                        result = worker.DoWork();
                    }
                    catch (Exception ex)
                    {
                        Log.Error("WM-WorkerWrapper", $"Work {request.WorkerType.Name} threw: {ex.Message}");
                        result = ListenableWorker.Result.InvokeFailure();
                    }
                    Log.Info("WM-WorkerWrapper", $"Worker result {result} for {request.WorkerType.Name} (attempt {attempt})");
                    if (result != ListenableWorker.Result.InvokeRetry())
                        break;
                }
            }
            finally
            {
                Looper.OperationCompleted();
            }
        });
    }

    /// <summary>
    /// Running services, sensor listeners, scheduled alarms and notifications shown.
    /// </summary>
    public static string Status()
    {
        var text = new StringBuilder();
        // Alarm times show rounded to the minute.
        Looper.Run(() =>
        {
            text.AppendLine("services: " + string.Join(", ", Running.Keys.Select(t => t.Name + (Foreground.ContainsKey(t) ? " (foreground)" : ""))));
            text.AppendLine("sensor listeners: " + string.Join(", ", Listeners.Select(l => $"{l.Listener.GetType().Name} on {l.Sensor.Name}")));
            text.AppendLine("alarms: " + string.Join(", ", Alarms.OrderBy(a => a.Value.Trigger).Select(a =>
                $"{a.Key.Receiver.Name} #{a.Key.RequestCode} at {DateTimeOffset.FromUnixTimeMilliseconds(a.Value.Trigger + 30_000).LocalDateTime:yyyy-MM-dd HH:mm}")));
            text.AppendLine("notification channels: " + string.Join(", ", Channels.Keys));
            text.Append("notifications: " + string.Join(", ", Shown.Select(n => $"#{n.Key} {n.Value}")));
        });
        return text.ToString();
    }
}
