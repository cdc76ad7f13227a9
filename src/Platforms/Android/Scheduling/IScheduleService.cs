using Android.Content;

namespace BeSafePlus.Platforms.Android.Scheduling
{
    public interface IScheduleService
    {
        /// <summary>
        /// Schedules TReceiver to run after the given delay, keyed by the request code.
        /// </summary>
        void ScheduleAlarm<TReceiver>(int requsetCode, TimeSpan timeSpan) where TReceiver : BroadcastReceiver;

        /// <summary>
        /// Cancels the alarm set for TReceiver under the request code.
        /// </summary>
        void CancelAlarm<TReceiver>(int requestCode) where TReceiver : BroadcastReceiver;
    }
}
