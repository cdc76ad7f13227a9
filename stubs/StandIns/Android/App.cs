// Stand-in of the Android.App binding: application, activity, service, notifications, pending
// intents, alarms, the activity manager and the manifest attributes, backed by the phone's
// AndroidSystem.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using StandIns;

namespace Android.App;

public class Application : Context
{
    public Application(IntPtr javaReference, JniHandleOwnership transfer)
    {
    }

    public static Context Context => AndroidSystem.ApplicationContext ?? throw new InvalidOperationException("The application has not been created");

    public virtual void OnCreate()
    {
    }
}

public class Activity : Context
{
    public Android.Views.Window? Window { get; } = new();

    internal void PerformCreate(Bundle? savedInstanceState) => OnCreate(savedInstanceState);

    internal void PerformResume() => OnResume();

    protected virtual void OnCreate(Bundle? savedInstanceState)
    {
    }

    protected virtual void OnResume()
    {
    }

    /// <summary>
    /// The permissions are granted at install on this phone, so the answer is Granted for each.
    /// </summary>
    public void RequestPermissions(string[] permissions, int requestCode) =>
        AndroidSystem.Looper.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(_ => Permission.Granted).ToArray()));

    public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
    {
    }
}

public abstract class Service : Context
{
    public virtual void OnCreate()
    {
    }

    public virtual void OnDestroy()
    {
    }

    public abstract IBinder? OnBind(Intent? intent);

    public virtual void OnTimeout(int startId)
    {
    }

    public virtual StartCommandResult OnStartCommand(Intent? intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

    /// <summary>
    /// The foregroundServiceType argument is dropped here. Only the id and notification reach the
    /// phone.
    /// </summary>
    public void StartForeground(int id, Notification notification, ForegroundService foregroundServiceType) =>
        AndroidSystem.StartForeground(this, id, notification);

    public void StopSelf() => AndroidSystem.StopService(GetType());
}

public enum StartCommandResult
{
    NotSticky = 2,
    Sticky = 1,
}

[Flags]
public enum StartCommandFlags
{
    Redelivery = 1,
    Retry = 2,
}

/// <summary>
/// Built by NotificationCompat.Builder.
/// </summary>
public sealed class Notification
{
    internal string? Title;
    internal string? Text;

    public override string ToString() => $"{Title}: {Text}";
}

public sealed class NotificationChannel(string id, string name, NotificationImportance importance)
{
    public string Id { get; } = id;

    public string Name { get; } = name;

    public NotificationImportance Importance { get; } = importance;

    public string? Description { get; set; }
}

public enum NotificationImportance
{
    Default = 3,
    Max = 5,
}

public sealed class NotificationManager
{
    public void CreateNotificationChannel(NotificationChannel channel) => AndroidSystem.Channels[channel.Id] = channel;

    public void Notify(int id, Notification notification) => AndroidSystem.Notify(id, notification);
}

public sealed class PendingIntent
{
    private PendingIntent(int requestCode, Intent intent)
    {
        RequestCode = requestCode;
        Intent = intent;
    }

    internal int RequestCode { get; }

    internal Intent Intent { get; }

    /// <summary>
    /// Context and flags are ignored here, and each call makes a new object. Android instead hands
    /// back the same PendingIntent when the request code and intent match an existing one.
    /// </summary>
    public static PendingIntent? GetActivity(Context? context, int requestCode, Intent intent, PendingIntentFlags flags) => new(requestCode, intent);

    public static PendingIntent? GetBroadcast(Context? context, int requestCode, Intent intent, PendingIntentFlags flags) => new(requestCode, intent);
}

[Flags]
public enum PendingIntentFlags
{
    Immutable = 0x4000000,
    UpdateCurrent = 0x8000000,
}

public sealed class AlarmManager
{
    /// <summary>
    /// Added in Android 12 (API 31), so this Android 7.1 phone lacks it, as the binding finds.
    /// </summary>
    public bool CanScheduleExactAlarms() => throw new Java.Lang.NoSuchMethodError("canScheduleExactAlarms");

    /// <summary>
    /// The alarm type is ignored, so triggerAtMillis is passed on as it is. On Android the type
    /// decides which clock the time is measured on and whether the alarm wakes the device.
    /// </summary>
    public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) =>
        AndroidSystem.SetAlarm(triggerAtMillis, operation);

    public void SetAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) =>
        AndroidSystem.SetAlarm(triggerAtMillis, operation);

    public void Cancel(PendingIntent operation) => AndroidSystem.CancelAlarm(operation);
}

public enum AlarmType
{
    RtcWakeup = 0,
}

public sealed class ActivityManager
{
    public IList<RunningServiceInfo>? GetRunningServices(int maxNum) => AndroidSystem.RunningServices(maxNum);

    public sealed class RunningServiceInfo
    {
        public ComponentName? Service { get; set; }
    }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ApplicationAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ActivityAttribute : Attribute
{
    public string? Theme { get; set; }

    public bool MainLauncher { get; set; }

    public LaunchMode LaunchMode { get; set; }

    public ConfigChanges ConfigurationChanges { get; set; }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ServiceAttribute : Attribute
{
    public bool Enabled { get; set; }

    public bool Exported { get; set; }

    public ForegroundService ForegroundServiceType { get; set; }

    public string? Label { get; set; }

    public string? Permission { get; set; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class IntentFilterAttribute(string[] actions) : Attribute
{
    public string[] Actions { get; } = actions;

    public string[]? Categories { get; set; }

    public string? DataScheme { get; set; }

    public string? DataHost { get; set; }

    public bool AutoVerify { get; set; }
}
