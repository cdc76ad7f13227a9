/*
 * Configures the MAUI application. It first hooks three global exception handlers that write to
 * the console. It then enables the barcode reader, SkiaSharp and the community toolkit, and
 * registers the fonts. Finally it fills the dependency container from which the app, its pages,
 * view models, sensors, services, database and client are resolved. Singletons are shared for the
 * app's lifetime, while transients are created anew on each resolution.
 */
using BeSafePlus.Clients;
using BeSafePlus.Database;
using BeSafePlus.Platforms.Android.AndroidSensor;
using BeSafePlus.Platforms.Android.Scheduling;
using BeSafePlus.Platforms.Android.UI;
using BeSafePlus.Sensors;
using BeSafePlus.Services;
using BeSafePlus.Services.Interfaces;
using BeSafePlus.ViewModels;
using BeSafePlus.Views;
using CommunityToolkit.Maui;
using Microsoft.Extensions.Logging;
using SkiaSharp.Views.Maui.Controls.Hosting;
using ZXing.Net.Maui.Controls;

namespace BeSafePlus
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            // The handlers are attached before the builder runs, so failures during startup are
            // also logged.
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                Console.WriteLine($"Unhandled Exception: {e.ExceptionObject}");
            };
            TaskScheduler.UnobservedTaskException += (sender, e) =>
            {
                Console.WriteLine($"Unobserved Task Exception: {e.Exception}");
                // Marking the exception observed stops the runtime from escalating an unobserved
                // task exception.
                e.SetObserved();
            };
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += (sender, e) =>
            {
                Console.WriteLine($"Android Unhandled Exception: {e.Exception}");
                // Setting Handled stops the exception from propagating further on the Android
                // side, so it is only logged here.
                e.Handled = true;
            };
            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<App>()
                .UseBarcodeReader()
                .UseSkiaSharp()
                .UseMauiCommunityToolkit()
            .ConfigureFonts(fonts =>
            {
                // The second argument is the alias that styles and XAML use to refer to the font.
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            });

            builder.Services.AddLogging();

            builder.Services.AddSingleton<IActivityTrackingSensor, ActivityTrackingSensor>();
            builder.Services.AddSingleton<IScheduleService, BeSafeScheduleService>();
            builder.Services.AddSingleton<IUIService, UIService>();
            builder.Services.AddSingleton<IBackgroundWork, Platforms.Android.AndroidSensor.BackgroundWorkHandler>();

            builder.Services.AddSingleton<SensorEventHandler>();

            builder.Services.AddSingleton<FirestoreService>();

            // The main view model and page are singletons, so every request gets the same instance
            // and its state.
            builder.Services.AddSingleton<MainViewModel>();
            builder.Services.AddSingleton<MainPage>();

            builder.Services.AddTransient<ActivityHistoryViewModel>();
            // Transient, so the SettingsViewModel injected into App is its own instance, and any
            // later resolution gets a different one.
            builder.Services.AddTransient<SettingsViewModel>();
            builder.Services.AddTransient<ProfileViewModel>();
            builder.Services.AddTransient<EditIdViewModel>();

            builder.Services.AddTransient<ActivityHistoryPage>();
            builder.Services.AddTransient<PageGate>();
            builder.Services.AddTransient<ProfilePage>();
            builder.Services.AddTransient<SettingsPage>();
            builder.Services.AddTransient<QrScannerPage>();

            // The local database is a singleton, and MainActivity resolves this same instance
            // through the platform service provider.
            builder.Services.AddSingleton<ILocalDatabase, LocalDatabase>();
            builder.Services.AddSingleton<IReportService, DailyReportService>();
            builder.Services.AddSingleton<IRedCapClient, RedCapClient>();
            return builder.Build();
        }

    }
}
