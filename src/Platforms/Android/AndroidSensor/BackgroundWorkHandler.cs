using Android.App;
using Android.Content;
using BeSafePlus.Platforms.Android.CustomBroadcastReceivers;
using BeSafePlus.Platforms.Android.Scheduling;
using BeSafePlus.Sensors;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using BeSafePlus.Services.Interfaces;

namespace BeSafePlus.Platforms.Android.AndroidSensor
{
    /// <summary>
    /// Ends background tracking when the user stops it.
    /// </summary>
    public class BackgroundWorkHandler : IBackgroundWork
    {
        public void StopWork()
        {
            // Resets steps before the service stops.
            IPlatformApplication.Current?.Services.GetService<SensorEventHandler>()?.ResetSteps();


			// Stop Foreground service and remove notification
			var context = global::Android.App.Application.Context;
            var activityServiceIntent = new Intent(context, typeof(ActivityTrackingService));
            context.StopService(activityServiceIntent);

            // The health check alarm (id 731) is cancelled too, or its next check would start the
            // service again; the service schedules it anew when it starts.
            IPlatformApplication.Current?.Services.GetService<IScheduleService>()?.CancelAlarm<HealthCheckReceiver>(AndroidRequestCodes.HealthCheck);
        }
    }
}
