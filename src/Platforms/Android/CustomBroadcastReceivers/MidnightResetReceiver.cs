/*
 * Resets the daily step count when the midnight alarm fires, then schedules the alarm for the next
 * midnight, so the reset repeats each day. OnReceive keeps the broadcast alive with GoAsync and
 * does the work in a thread-pool task.
 */
using Android.Content;
using BeSafePlus.Platforms.Android.AndroidSensor;
using BeSafePlus.Platforms.Android.Scheduling;
using BeSafePlus.Sensors;
using BeSafePlus.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace BeSafePlus.Platforms.Android.CustomBroadcastReceivers;

[BroadcastReceiver(Enabled = true, Exported = false)]
public class MidnightResetReceiver : BroadcastReceiver
{
    public override void OnReceive(Context? context, Intent? intent)
    {
        // GoAsync lets the work finish after OnReceive returns. Finish in the finally block
        // releases the broadcast even when the reset throws.
        var pendingResult = GoAsync();
        Task.Run(async () =>
        {
            try
            {
                await ResetDailySteps();
            }
            catch (Exception ex)
            {
                global::Android.Util.Log.Error("MidnightResetReceiver", "Exception during ResetDailySteps: " + ex.Message);
            }
            finally
            {
                pendingResult?.Finish();
            }
        });
    }

    private static async Task ResetDailySteps()
    {
        var services = IPlatformApplication.Current?.Services;
        var activitySensor = services?.GetService<IActivityTrackingSensor>();
        var scheduleService = services?.GetService<IScheduleService>();

        // Both services are needed. If either is missing, the reset is skipped and no next alarm
        // is set, until the tracking service schedules one again when it starts.
        if (activitySensor is not null && scheduleService is not null)
        {
            await activitySensor.ResetDailySteps();
            // Rescheduled after the reset. A few seconds past midnight, GetTimeUntilMidnight gives
            // nearly 24 hours, so the alarm does not fire again at once.
            scheduleService.ScheduleAlarm<MidnightResetReceiver>(AndroidRequestCodes.MidnightReset, TimeExtensions.GetTimeUntilMidnight());
        }
        else
        {
            // Log warning that midnight reset failed
            global::Android.Util.Log.Error("MidnightResetReceiver", "Step counter could not be reset at midnight");
        }
    }
}
