// Stand-in of MAUI's Android host classes (MauiApplication, MauiAppCompatActivity and
// Platform.CurrentActivity) and of the platform parts they hand to MAUI on a phone: the main-thread
// dispatcher and the app's storage (settings in a file, app data in a folder, app package files
// read from the app's output).
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Android.App;
using Android.OS;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;
using StandIns;

namespace Microsoft.Maui
{
    public abstract class MauiApplication(IntPtr handle, JniHandleOwnership ownership) : Android.App.Application(handle, ownership), IPlatformApplication
    {
        public IServiceProvider Services { get; private set; } = null!;

        public IApplication Application { get; private set; } = null!;

        protected abstract MauiApp CreateMauiApp();

        public override void OnCreate()
        {
            DispatcherProvider.SetCurrent(new LooperDispatcher());
            var data = AndroidSystem.DataDirectory;
            SetHook(typeof(Preferences), "SetDefault", new FilePreferences(Path.Combine(data, "shared_prefs", "preferences.json")));
            SetHook(typeof(FileSystem), "SetCurrent", new AppFileSystem(data));
            var mauiApp = CreateMauiApp();
            Services = mauiApp.Services;
            IPlatformApplication.Current = this;
            Application = Services.GetRequiredService<IApplication>();
            base.OnCreate();
        }

        private static void SetHook(Type type, string method, object implementation) =>
            type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [implementation]);
    }

    public class MauiAppCompatActivity : Activity
    {
        private Controls.Window? _window;

        /// <summary>
        /// Makes the app's window, with a handler that carries the MAUI context.
        /// </summary>
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var platformApplication = IPlatformApplication.Current!;
            var context = new MauiContext(platformApplication.Services);
            _window = (Controls.Window)platformApplication.Application.CreateWindow(new ActivationState(context));
            var handler = new WindowHandler();
            handler.SetMauiContext(context);
            handler.SetVirtualView(_window);
            _window.Handler = handler;
            ApplicationModel.Platform.CurrentActivity = this;
            if (_window.Page is Shell shell)
                shell.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(Shell.CurrentItem))
                        MakeCurrentPage();
                };
        }

        protected override void OnResume()
        {
            base.OnResume();
            MakeCurrentPage();
        }

        /// <summary>
        /// As the platform does, the page of the shell's current content is made when the shell
        /// shows it; the shell then makes it appear.
        /// </summary>
        private void MakeCurrentPage()
        {
            if (_window?.Page is Shell { CurrentItem.CurrentItem.CurrentItem: IShellContentController content })
                content.GetOrCreateContent();
        }

        private sealed class WindowHandler() : ElementHandler<IElement, object>(ElementMapper)
        {
            protected override object CreatePlatformElement() => new();
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class PlatformCurrentActivity
    {
        private static Activity? s_currentActivity;

        extension(Platform)
        {
            public static Activity? CurrentActivity
            {
                get => s_currentActivity;
                internal set => s_currentActivity = value;
            }
        }
    }
}

namespace StandIns
{
    /// <summary>
    /// Runs MAUI's dispatched work on the phone's main thread.
    /// </summary>
    internal sealed class LooperDispatcher : IDispatcher, IDispatcherProvider
    {
        public bool IsDispatchRequired => !AndroidSystem.Looper.IsCurrent;

        /// <summary>
        /// This returns the dispatcher for every thread. MAUI on Android returns null on a thread
        /// that has no looper.
        /// </summary>
        public IDispatcher? GetForCurrentThread() => this;

        public bool Dispatch(Action action)
        {
            AndroidSystem.Looper.Post(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => AndroidSystem.Looper.Post(action));
            return true;
        }

        /// <summary>
        /// Any call throws here, whereas MAUI's dispatcher returns a working timer.
        /// </summary>
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException("The app starts no timers");
    }

    /// <summary>
    /// The app's settings, kept in a JSON file of the phone's storage.
    /// </summary>
    internal sealed class FilePreferences : IPreferences
    {
        private readonly string _file;
        private readonly Dictionary<string, string> _values;

        public FilePreferences(string file)
        {
            _file = file;
            _values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))! : new();
        }

        private static string Key(string key, string? sharedName) => sharedName is null ? key : $"{sharedName}/{key}";

        public bool ContainsKey(string key, string? sharedName = null)
        {
            lock (_values)
                return _values.ContainsKey(Key(key, sharedName));
        }

        public void Remove(string key, string? sharedName = null) => Change(values => values.Remove(Key(key, sharedName)));

        public void Clear(string? sharedName = null) =>
            Change(values => values.Keys.Where(k => sharedName is null ? !k.Contains('/') : k.StartsWith(sharedName + "/")).ToList().ForEach(k => values.Remove(k)));

        /// <summary>
        /// Any value is stored as its invariant string, with no check on its type, and Get converts
        /// it back with Convert.ChangeType. MAUI's Preferences throws NotSupportedException for
        /// types it does not support.
        /// </summary>
        public void Set<T>(string key, T value, string? sharedName = null) =>
            Change(values => values[Key(key, sharedName)] = Convert.ToString(value, CultureInfo.InvariantCulture)!);

        public T Get<T>(string key, T defaultValue, string? sharedName = null)
        {
            lock (_values)
            {
                return _values.TryGetValue(Key(key, sharedName), out var text)
                    ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                    : defaultValue;
            }
        }

        private void Change(Action<Dictionary<string, string>> change)
        {
            lock (_values)
            {
                change(_values);
                Directory.CreateDirectory(Path.GetDirectoryName(_file)!);
                File.WriteAllText(_file, JsonSerializer.Serialize(_values));
            }
        }
    }

    /// <summary>
    /// The app's folders in the phone's storage, and its package files, which the build copies to
    /// the app's output.
    /// </summary>
    internal sealed class AppFileSystem(string dataDirectory) : IFileSystem
    {
        public string CacheDirectory => Directory.CreateDirectory(Path.Combine(dataDirectory, "cache")).FullName;

        public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(dataDirectory, "files")).FullName;

        private static string PackageFile(string filename) => Path.Combine(Path.GetDirectoryName(AndroidSystem.App.Location)!, filename);

        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(PackageFile(filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(PackageFile(filename)));
    }
}
