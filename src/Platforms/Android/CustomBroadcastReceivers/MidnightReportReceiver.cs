/*
 * Hands the daily report to WorkManager: each alarm enqueues one BeSafeReportWorker run.
 */
using Android.Content;
using AndroidX.Work;
using BeSafePlus.Platforms.Android.Workers;
using Java.Time;

namespace BeSafePlus.Platforms.Android.CustomBroadcastReceivers;

[BroadcastReceiver(Enabled = true, Exported = false)]
public class MidnightReportReceiver : BroadcastReceiver
{
    public override void OnReceive(Context? context, Intent? intent)
    {
        EnqueueWorker(context);
    }

    private static void EnqueueWorker(Context? context)
    {
        // Without a context WorkManager cannot be reached, so this alarm enqueues nothing.
        if (context is null)
            return;

        // Asks for expedited execution but falls back to a normal request when the expedited quota
        // is used up. Failed runs retry with a linear backoff that starts at five minutes.
        var workRequest = new OneTimeWorkRequest.Builder(typeof(BeSafeReportWorker))
            .SetExpedited(OutOfQuotaPolicy.RunAsNonExpeditedWorkRequest)
            .SetBackoffCriteria(BackoffPolicy.Linear,Duration.OfMinutes(5))
            .Build();

        WorkManager.GetInstance(context).Enqueue(workRequest);
    }
}
