/*
 * Runs when the health check alarm fires. It checks whether the tracking service is in the
 * running-services list and starts it again if it is not. If the check throws, it tries to record
 * the service status through FirestoreService. Whatever the outcome, it then schedules the next
 * check two hours later, so the checks form a repeating chain.
 */
using Android.App;
using Android.Content;
using Android.Util;
using BeSafePlus.Platforms.Android.AndroidSensor;
using BeSafePlus.Platforms.Android.Scheduling;
using BeSafePlus.Services;
using Microsoft.Extensions.DependencyInjection;

namespace BeSafePlus.Platforms.Android.CustomBroadcastReceivers;

[BroadcastReceiver(Enabled = true, Exported = false)]
public class HealthCheckReceiver : BroadcastReceiver
{
    /// <summary>
    /// Carries the check result into the catch block; it stays false if the failure comes before it
    /// is set.
    /// </summary>
    private bool serviceRunning;
    public async override void OnReceive(Context? context, Intent? intent)
    {
        try
        {
            // Checks service is running
            var activityManager = context?.GetSystemService(Context.ActivityService) as ActivityManager;
            // Any() is true when at least one listed service's full class name ends in the type name.
            var services = activityManager?.GetRunningServices(int.MaxValue);
            var isRunning = services?.Any(s => s.Service?.ClassName?.EndsWith("." + typeof(ActivityTrackingService).Name) == true);

            // isRunning is null only when the activity manager or the returned list was null.
            if (isRunning.HasValue)
            {
                serviceRunning = isRunning.Value;

                // restarts service if not running
                if (!serviceRunning)
                {
                    Log.Warn("ServiceHealthCheck", "ActivityTrackingService was not running. Restarting...");
                    if (context is not null)
                    {
                        // Uses StartForegroundService where available, so the service's own
                        // StartForeground call must follow, which OnStartCommand does first.
                        var serviceIntent = new Intent(context, typeof(ActivityTrackingService));
                        // The foreground start call only exists from API 26; older versions use
                        // StartService.
                        if (OperatingSystem.IsAndroidVersionAtLeast(26))
                            context.StartForegroundService(serviceIntent);
                        else
                            context.StartService(serviceIntent);
                        // Logged once the start call returns without throwing; a start that throws
                        // goes to the catch block.
                        Log.Warn("ServiceHealthCheck", "ActivityTrackingService started sucessfully");
                    }
                }
                else
                {
                    Log.Debug("ServiceHealthCheck", "Activity service is still running");
                }
            }
            else
            {
                Log.Debug("ServiceHealthCheck", "GetRunningServices returned null");
            }
        }
        catch (Exception ex)
        {
            Log.Error("ServiceHealthCheck", "Error occurred during healthcheck: " + ex.Message);
            Log.Error("ServiceHealthCheck", "Attempting to wake app with push notifications...");
            try
            {
                // GetService returns null when FirestoreService is not registered, and then
                // nothing is sent.
                var firestoreService = IPlatformApplication.Current?.Services.GetService<FirestoreService>();
                if (firestoreService is not null)
                {
                    var alertMessage = "010101";
                    await firestoreService.InsertServiceStatus(alertMessage, serviceRunning);
                }
            }
            catch (Exception)
            {
                // Logs the outer exception's message, not the one from the status insert.
                Log.Error("ServiceHealthCheck", "Error occurred during healthcheck, when trying to wake app with push notifications: " + ex.Message);
                Log.Error("ServiceHealthCheck", "Sending post notification to use as last resort");
            }
        }

        // Schedules healthcheck in 2 hours
        // Health check receiver id: 731
        IPlatformApplication.Current?.Services.GetService<IScheduleService>()?.ScheduleAlarm<HealthCheckReceiver>(AndroidRequestCodes.HealthCheck, TimeSpan.FromHours(2));
    }
}
