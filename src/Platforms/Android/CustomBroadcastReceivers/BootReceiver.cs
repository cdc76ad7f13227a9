/*
 * Starts the tracking service as a foreground service when the device finishes booting.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using BeSafePlus.Platforms.Android.AndroidSensor;
using BeSafePlus.Platforms.Android.Scheduling;
using BeSafePlus.Services;
using Microsoft.Extensions.DependencyInjection;

namespace BeSafePlus.Platforms.Android.CustomBroadcastReceivers;

[BroadcastReceiver(Enabled = true, Exported = true, Permission= "android.permission.RECEIVE_BOOT_COMPLETED")]
[IntentFilter(["android.intent.action.BOOT_COMPLETED"])]
public class BootReceiver : BroadcastReceiver
{
    public override void OnReceive(Context? context, Intent? intent)
    {
        // The action is checked because an exported receiver can receive other intents. A context
        // is needed to build the service intent.
        if(intent?.Action == "android.intent.action.BOOT_COMPLETED" && context != null)
        {
            var serviceIntent = new Intent(context, typeof(ActivityTrackingService));
            // The service is started only on API 26 and later; on older versions nothing is
            // started here.
            if (OperatingSystem.IsAndroidVersionAtLeast(26))
            {
                try
                {
                    // StartForegroundService can throw when the system refuses the start; the
                    // error is logged and this boot start is dropped.
                    context.StartForegroundService(serviceIntent);
                }
                catch(Exception ex)
                {
                    global::Android.Util.Log.Error("BeSafePlus", ex.Message);
                }
            }
        }
    }
}
