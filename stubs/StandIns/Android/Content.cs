// Stand-in of the Android.Content and Android.Content.PM bindings: context, intents, broadcast
// receivers and the enums the manifest attributes and permission checks use.
using Android.Content.PM;
using StandIns;

namespace Android.Content
{
    public abstract class Context
    {
        public const string ActivityService = "activity";
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";
        public const string SensorService = "sensor";

        public object? GetSystemService(string name) => AndroidSystem.GetSystemService(name);

        public ComponentName? StartService(Intent service) => AndroidSystem.StartService(service);

        /// <summary>
        /// Added in Android 8 (API 26), so this Android 7.1 phone lacks it, as the binding finds.
        /// </summary>
        public ComponentName? StartForegroundService(Intent service) => throw new Java.Lang.NoSuchMethodError("startForegroundService");

        public bool StopService(Intent name) => AndroidSystem.StopService(name.Target!);

        /// <summary>
        /// This phone grants the app's permissions at install.
        /// </summary>
        public Permission CheckSelfPermission(string permission) => Permission.Granted;
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            Target = type;
        }

        public string? Action { get; set; }

        internal Type? Target { get; }

        /// <summary>
        /// The phone keeps no activity stack, so the flags change nothing.
        /// </summary>
        public Intent SetFlags(ActivityFlags flags) => this;
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000,
        SingleTop = 0x20000000,
    }

    public sealed class ComponentName(Type type)
    {
        public string ClassName { get; } = type.FullName!;
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context? context, Intent? intent);

        /// <summary>
        /// Keeps the broadcast going after OnReceive returns, until Finish is called.
        /// </summary>
        public PendingResult? GoAsync()
        {
            AndroidSystem.Looper.OperationStarted();
            return new PendingResult();
        }

        public sealed class PendingResult
        {
            private int _finished;

            public void Finish()
            {
                if (Interlocked.Exchange(ref _finished, 1) == 0)
                    AndroidSystem.Looper.OperationCompleted();
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }

        public bool Exported { get; set; }

        public string? Permission { get; set; }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        Density = 0x1000,
    }

    [Flags]
    public enum ForegroundService
    {
        Health = 0x100,
    }
}
