/*
 * Runs as a WorkManager job that builds and sends the daily report, then re-arms the midnight
 * report alarm. The report and schedule services come from the running app's container. If either
 * service is missing or the report throws, the job asks WorkManager for a retry, and it gives up
 * once five earlier runs have failed.
 */
using Android.Content;
using Android.Util;
using AndroidX.Work;
using BeSafePlus.Database;
using BeSafePlus.Platforms.Android.Scheduling;
using BeSafePlus.Services.Interfaces;
using System;
using System.Diagnostics;
using Google.Cloud.Firestore;
using Microsoft.Extensions.DependencyInjection;
using BeSafePlus.Services;
using BeSafePlus.Platforms.Android.CustomBroadcastReceivers;
using BeSafePlus.Extensions;

namespace BeSafePlus.Platforms.Android.Workers
{
    public class BeSafeReportWorker : Worker
    {
        public BeSafeReportWorker(Context context, WorkerParameters workerParams) : base(context, workerParams)
        {

        }

        public override Result DoWork()
        {
            // RunAttemptCount counts earlier runs of this work starting at 0, so runs 0 to 4
            // proceed and the sixth run fails at once without trying.
            if (RunAttemptCount >= 5)
            {
                Log.Error("BeSafeReportWorker", "Report generation failed after 5 attemps!!!");
                return Result.InvokeFailure();
            }

            var stopwatch = new Stopwatch();
            stopwatch.Start();

            var services = IPlatformApplication.Current?.Services;
            IReportService? reportService = services?.GetService<IReportService>();
            IScheduleService? scheduleService = services?.GetService<IScheduleService>();

            try
            {
                if (reportService != null && scheduleService != null)
                {
                    // DoWork is synchronous, so it blocks on the async report here; an exception
                    // thrown by the report lands in the catch below.
                    reportService.WriteAndSendReport().GetAwaiter().GetResult();
                    stopwatch.Stop();

                    Log.Info("BeSafeReportWorker", $"Report was written and send to database. Elapsed: {stopwatch.ElapsedMilliseconds}. Attempt: {RunAttemptCount}");

                    //Re-schedule the midnight report alarm
                    scheduleService.ScheduleAlarm<MidnightReportReceiver>(AndroidRequestCodes.MidnightReport, TimeExtensions.GetTimeUntilMidnight() + TimeSpan.FromMinutes(5));
                    // Success is returned only when both services resolved, the report call did
                    // not throw, and the alarm for five minutes past the coming midnight was set.
                    return Result.InvokeSuccess();
                }
            }
            catch (Exception ex)
            {
                Log.Error("BeSafeReportWorker", "Error when trying to generate report: " + ex.Message);
            }

            stopwatch.Stop();

            Log.Info("BeSafeReportWorker", $"Report generation failed. Elapsed: {stopwatch.ElapsedMilliseconds}. Attempting to try again... (Attempt:{RunAttemptCount})");
            // Missing services and thrown errors both end here, so WorkManager runs the job again
            // later.
            return Result.InvokeRetry();
        }
    }

}
