// Stand-in of the small Android bindings the app calls: Android.OS (Bundle, IBinder, Build,
// Process), Android.Runtime (the unhandled-exception hook), Android.Util.Log (logcat lines on
// standard output), Android.Views.Window, Android.Graphics.Color and Android.Manifest.
using System.Globalization;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ActivityRecognition = "android.permission.ACTIVITY_RECOGNITION";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }
}

namespace Android.OS
{
    public sealed class Bundle
    {
    }

    public interface IBinder
    {
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.NMr1;
        }
    }

    public enum BuildVersionCodes
    {
        NMr1 = 25,
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        public static void KillProcess(int pid) => System.Diagnostics.Process.GetProcessById(pid).Kill();
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
    }

    public sealed class RaiseThrowableEventArgs(Exception exception) : EventArgs
    {
        public Exception Exception { get; } = exception;

        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs>? UnhandledExceptionRaiser;

        /// <summary>
        /// An exception that left the app's code on the main thread: unless a handler marks it
        /// handled, the app crashes.
        /// </summary>
        internal static void Raise(Exception exception)
        {
            var args = new RaiseThrowableEventArgs(exception);
            UnhandledExceptionRaiser?.Invoke(null, args);
            if (!args.Handled)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(exception);
        }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg) => Write('D', tag, msg);

        public static int Info(string tag, string msg) => Write('I', tag, msg);

        public static int Warn(string tag, string msg) => Write('W', tag, msg);

        public static int Error(string tag, string msg) => Write('E', tag, msg);

        private static int Write(char priority, string tag, string msg)
        {
            Console.WriteLine($"{priority}/{tag}: {msg}");
            // This returns the message's length. Android's Log returns the number of bytes
            // written, which also counts the tag and priority.
            return msg.Length;
        }
    }
}

namespace Android.Views
{
    public sealed class Window
    {
        public Android.Graphics.Color? NavigationBarColor { get; private set; }

        /// <summary>
        /// Added in Android 11, so absent on this phone.
        /// </summary>
        public IWindowInsetsController? InsetsController => null;

        public void SetNavigationBarColor(Android.Graphics.Color color) => NavigationBarColor = color;
    }

    public interface IWindowInsetsController
    {
        void SetSystemBarsAppearance(int appearance, int mask);
    }

    public enum WindowInsetsControllerAppearance
    {
        LightNavigationBars = 16,
    }
}

namespace Android.Graphics
{
    public readonly struct Color(int argb)
    {
        public static Color Black => new(unchecked((int)0xFF000000));

        /// <summary>
        /// Parses "#RRGGBB" or "#AARRGGBB".
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            var hex = colorString.TrimStart('#');
            var value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            // A hex string of any length other than six is taken as the whole ARGB value, and a
            // bad string throws FormatException. Android's parseColor also accepts colour names
            // and throws IllegalArgumentException for unknown ones.
            return new Color(unchecked((int)(hex.Length == 6 ? 0xFF000000 | value : value)));
        }

        public override string ToString() => $"#{unchecked((uint)argb):X8}";
    }
}
