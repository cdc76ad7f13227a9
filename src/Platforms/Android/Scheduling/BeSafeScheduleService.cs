using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using BeSafePlus.Platforms.Android.CustomBroadcastReceivers;

namespace BeSafePlus.Platforms.Android.Scheduling;

/// <summary>
/// Schedules one-shot broadcasts to a receiver through AlarmManager, keyed by request code.
/// </summary>
public class BeSafeScheduleService : IScheduleService
{
    /// <summary>
    /// Calling again with the same receiver and request code replaces the earlier alarm, because
    /// the pending intent uses UpdateCurrent.
    /// </summary>
    public void ScheduleAlarm<TReceiver>(int requestCode, TimeSpan timeSpan) where TReceiver : BroadcastReceiver
    {
        try
        {
            Context context = global::Android.App.Application.Context;
            var alarmManager = context.GetSystemService(Context.AlarmService) as AlarmManager;
            if (alarmManager is null)
                return;

            var pendingIntent = CreatePendingIntent<TReceiver>(context, requestCode);
            // Wall-clock trigger time; for example, now plus 2 hours gives a value 7,200,000 ms
            // ahead.
            long triggerTime = DateTimeOffset.Now.ToUnixTimeMilliseconds() + (long)timeSpan.TotalMilliseconds;

            // Schedule alarm to execute receiver
            if (pendingIntent is not null)
            {
                // Without exact-alarm permission the inexact call is used, so the system may
                // deliver later than requested. Below API 31 exact alarms need no permission, and
                // the check does not exist there.
                if (!OperatingSystem.IsAndroidVersionAtLeast(31) || alarmManager.CanScheduleExactAlarms())
                {
                    alarmManager.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, triggerTime, pendingIntent);
                }
                else
                {
                    alarmManager.SetAndAllowWhileIdle(AlarmType.RtcWakeup, triggerTime, pendingIntent);
                }
                Log.Info("BeSafeScheduleService", $"Alarm was scheduled with receiver: {typeof(TReceiver).Name}");
            }
        }
        catch (Exception ex)
        {
            Log.Error("BeSafeScheduleService", $"Failed to schedule alarm for {typeof(TReceiver)}, with error: {ex.Message}");
            // The exception is rethrown after logging, so callers see the failure.
            throw;
        }
    }

    /// <summary>
    /// Cancels the alarm set for TReceiver under the request code. The pending intent is built as
    /// ScheduleAlarm builds it, since Android matches it by its flags too.
    /// </summary>
    public void CancelAlarm<TReceiver>(int requestCode) where TReceiver : BroadcastReceiver
    {
        Context context = global::Android.App.Application.Context;
        var pendingIntent = CreatePendingIntent<TReceiver>(context, requestCode);
        if (pendingIntent is not null)
            (context.GetSystemService(Context.AlarmService) as AlarmManager)?.Cancel(pendingIntent);
    }

    private static PendingIntent? CreatePendingIntent<TReceiver>(Context context, int requestCode) where TReceiver : BroadcastReceiver
    {
        var intent = new Intent(context, typeof(TReceiver));
        var pendingIntentFlags = PendingIntentFlags.UpdateCurrent;

        // From API 31 a pending intent must declare mutability, so Immutable is added there.
        if (OperatingSystem.IsAndroidVersionAtLeast(31))
            pendingIntentFlags |= PendingIntentFlags.Immutable;

        return PendingIntent.GetBroadcast(context, requestCode, intent, pendingIntentFlags);
    }
}
