using Android.App;
using Android.Content;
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
        }
    }
}
