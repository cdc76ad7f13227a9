/*
 * Runs step and activity tracking as an Android foreground service of the health type.
 * OnStartCommand first promotes the service with an ongoing notification. It then resolves the
 * sensor and scheduler from the MAUI service container, starts the sensor, and schedules three
 * alarms: the midnight step reset, the midnight report ten minutes later, and a health check two
 * hours away. IsRunning is set once this startup succeeds and cleared in OnDestroy, which also
 * stops the sensor. The Sticky result asks Android to recreate the service after the system kills
 * it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using AndroidX.Core.App;
using BeSafePlus.Extensions;
using BeSafePlus.Platforms.Android.CustomBroadcastReceivers;
using BeSafePlus.Platforms.Android.Scheduling;
using BeSafePlus.Sensors;
using BeSafePlus.TestingTools;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using NotificationCompat = AndroidX.Core.App.NotificationCompat;

namespace BeSafePlus.Platforms.Android.AndroidSensor;

[Service(Enabled = true,
        Exported = false,
        ForegroundServiceType = global::Android.Content.PM.ForegroundService.Health,
        Label = "BeSafeActivityService",
        Permission = "android.permission.FOREGROUND_SERVICE_HEALTH")]
public class ActivityTrackingService : Service
{
    private IActivityTrackingSensor? _activityTrackingSensor;
    private IScheduleService? _scheduleService;
    private IServiceProvider? _serviceProvider;
    public const int NOTIFIY_ID = 431831;
    public const string CHANNEL_ID = "ActivityTrackingSensorChannel";
    /// <summary>
    /// Static, so other code can read it without a service instance; it reflects this process only.
    /// </summary>
    public static bool IsRunning { get; private set; } = false;

    public ActivityTrackingService()
    {  }

    public override void OnCreate()
    {
        base.OnCreate();
        Log.Info("bongotrummer", "bblsonder");
    }

    public override void OnDestroy()
    {
        _activityTrackingSensor?.Stop();
        IsRunning = false;
        TestingTools.TestingTools.LogData($"service stoppet {DateTime.Now}", "servicefejl", "txt");
        base.OnDestroy();
    }

    /// <summary>
    /// Returns null because the service is started, never bound.
    /// </summary>
    public override IBinder? OnBind(Intent? intent)
    {
        return null;
    }

    /// <summary>
    /// Called when the system times the service out; the service stops itself before the base call
    /// runs.
    /// </summary>
    public override void OnTimeout(int startId)
    {
        StopSelf();
        base.OnTimeout(startId);
    }

    [return: GeneratedEnum]
    public override StartCommandResult OnStartCommand(Intent? intent, [GeneratedEnum] StartCommandFlags flags, int startId)
    {
        // Comes first, before any lookup can fail, because a service started with
        // StartForegroundService must call StartForeground soon after it starts.
        StartForeground(NOTIFIY_ID, CreateNotification(), ForegroundService.Health);

        var serviceProvider = IPlatformApplication.Current?.Services;
        // GetService may return null, which is handled below. The scheduler uses
        // GetRequiredService, which throws if it is not registered, and this line sits outside the
        // try block.
        _activityTrackingSensor = serviceProvider?.GetService<IActivityTrackingSensor>();
        _scheduleService = serviceProvider?.GetRequiredService<IScheduleService>();

        if (_activityTrackingSensor is null)
        {
            Log.Error(nameof(ActivityTrackingService), "IActivityTrackingSensor not resolved");
            // Execution continues after StopSelf. The try block below still runs, with the sensor
            // start skipped by the null-conditional call.
            StopSelf();
        }
        else
        {
            Log.Info(nameof(ActivityTrackingService), "IActivityTrackingSensor resolved successfully");
        }

        try
        {
            // If Start throws for a missing sensor, the catch logs it, no alarms are scheduled and
            // IsRunning stays false.
            _activityTrackingSensor?.Start();
             
            // Midnight reset event id: 921
            _scheduleService?.ScheduleAlarm<MidnightResetReceiver>(AndroidRequestCodes.MidnightReset, TimeExtensions.GetTimeUntilMidnight());

            // Midnight energy report event id: 587
            _scheduleService?.ScheduleAlarm<MidnightReportReceiver>(AndroidRequestCodes.MidnightReport, TimeExtensions.GetTimeUntilMidnight()+TimeSpan.FromMinutes(10));

            // Health check event id: 731, in two hours; each check schedules the next
            _scheduleService?.ScheduleAlarm<HealthCheckReceiver>(AndroidRequestCodes.HealthCheck, TimeSpan.FromHours(2));

            IsRunning = true;
        }
        catch(Exception ex)
        {
            Log.Error(nameof(ActivityTrackingService), "error starting sensor"+ ex.Message);
        }
        return StartCommandResult.Sticky;
    }

    private Notification CreateNotification()
    {
        var notiManager = GetSystemService(NotificationService) as NotificationManager;

        // Create notification channel
        if (OperatingSystem.IsAndroidVersionAtLeast(26))
        {
            var chan =  new NotificationChannel(CHANNEL_ID, "BeSAFEAcitivityService", NotificationImportance.Max);  
            // Creating a channel with an existing id does not add a second channel, so this can
            // run on every start.
            notiManager?.CreateNotificationChannel(chan);           
        }
        // Tap on notification goes to main page
        var intent = new Intent(this, typeof(MainActivity));
        // ClearTop with SingleTop reuses a MainActivity that is already at the top of the stack
        // instead of stacking a new one.
        intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
        // Android requires a mutability flag on pending intents from API 31; Immutable satisfies
        // that.
        var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.Immutable);

        var notification = new NotificationCompat.Builder(this, CHANNEL_ID)
                                        .SetContentTitle("BESafe kører i baggrunden")
                                        .SetContentText("Appen måler skridt og aktivitet")
                                        .SetSmallIcon(Resource.Drawable.abc_ab_share_pack_mtrl_alpha)
                                        .SetOngoing(true)
                                        .SetContentIntent(pendingIntent)
                                        .Build();
        // The notification is marked ongoing because it stands for the running foreground service.
        return notification;
    }

}
