/*
 * Checks the background step and activity tracking once personal use is chosen, using the phone
 * status text, the screen rendering, the database and the log output. One test reads the
 * foreground service, its two sensor listeners, its notification and the times of the three
 * alarms. Others feed step-counter and accelerometer readings and check what Hjem shows and what
 * is stored. The alarm receivers are fired by name to check the midnight reset and the service
 * health check. A boot broadcast and a posted notification are checked on their own, without
 * choosing a usage type.
 */
using Android.Content;
using BeSafePlus.Platforms.Android;
using BeSafePlus.Platforms.Android.AndroidSensor;
using static BeSafePlus.Sensors.SensorEventHandler;

namespace BeSafePlus.Tests;

public class TrackingTests : PhoneTest
{
    /// <summary>
    /// Alarm times are compared only to the minute, so the seconds that pass between setting an
    /// alarm and reading the status don't matter.
    /// </summary>
    private static string Minute(DateTime time) => time.ToString("yyyy-MM-dd HH:mm");

    [Fact]
    public void TrackingRunsInTheForegroundWithBothSensorsAndItsThreeAlarms()
    {
        ChoosePersonalUse();
        var status = Phone.Status();

        Assert.Contains("services: ActivityTrackingService (foreground)\n", status);
        Assert.Contains("sensor listeners: ActivityTrackingSensor on Step Counter, ActivityTrackingSensor on Accelerometer\n", status);
        Assert.Contains("notifications: #431831 BESafe kører i baggrunden: Appen måler skridt og aktivitet", status);
        // The reset is expected at 00:00 tomorrow, and the report ten minutes after it.
        var midnight = DateTime.Today.AddDays(1);
        Assert.Contains($"MidnightResetReceiver #921 at {Minute(midnight)}", status);
        Assert.Contains($"MidnightReportReceiver #587 at {Minute(midnight.AddMinutes(10))}", status);
        var check = DateTime.Now.AddHours(2);
        // The check is expected two hours ahead; the following minute is also accepted in case the
        // clock turned over a minute between scheduling and this read of DateTime.Now.
        Assert.True(status.Contains($"HealthCheckReceiver #731 at {Minute(check)}") || status.Contains($"HealthCheckReceiver #731 at {Minute(check.AddMinutes(1))}"), status);
    }

    [Fact]
    public void StepsShowOnHjemWithDistanceCaloriesAndProgressAndAreStoredForTheDay()
    {
        var started = DateTime.Now;
        ChoosePersonalUse();
        OpenSettings();
        foreach (var setting in new[] { "Distance", "Forbrændte Kalorier", "Daglig Målsætning", "Procent af Daglig Målsætning" })
            Phone.Toggle(setting);
        Phone.Menu("Hjem");

        Phone.Steps(10_000);
        Thread.Sleep(started.AddSeconds(10.5) - DateTime.Now);
        Phone.Steps(12_500);

        // The 2500 steps are 12,500 − 10,000, which is 50 % of the 5000-step goal; the distance
        // and calorie figures work out to 0.7 m and 0.02793 kcal per step.
        Assert.Contains($"label: Nuværende Skridt:\n  label: 2500\n  label: Procent af Daglig Målsætning:\n  label: {0.5f:P2}\n  label: Distance:\n  label: {1.75:F2} km", Screen);
        Assert.Contains($"label: Daglig Målsætning:\n  label: 5000 skridt\n  image: dailygoalicon.png\n  label: Forbrændte Kalorier:\n  label: {69.825:F0} kcal", Screen);
        Assert.Equal(2500, Database.GetStepCountByDate(DateTime.Today).Result!.Steps);
    }

    [Fact]
    public void TenAccelerometerReadingsInARowChangeTheStoredActivityState()
    {
        ChoosePersonalUse();

        // Nine readings are one short of ten in a row, so nothing is stored until the tenth
        // reading below.
        Phone.Move(0, 0, 0, 9);
        Thread.Sleep(200);
        Assert.Empty(Database.GetTodaysActivity().Result);

        Phone.Move(0, 0, 0);
        WaitUntil(() => Database.GetTodaysActivity().Result.Count == 1);
        Assert.Equal(nameof(UserActivityState.Stationary), Database.GetTodaysActivity().Result[0].UserActivityLevel);

        // Moved to and fro: magnitudes of about 0.9, between 0.0592 and 1.592, are phone in use,
        // and of about 4.5, between 1.592 and 15.3, active.
        foreach (var (swing, records) in new[] { (1f, 2), (5f, 3) })
        {
            for (var i = 0; i < 5; i++)
            {
                Phone.Move(swing, 0, 0);
                Phone.Move(-swing, 0, 0);
            }
            // Each ten readings of one swing size add one record, which brings the count to two
            // and then three.
            WaitUntil(() => Database.GetTodaysActivity().Result.Count == records);
        }

        // Magnitudes of 15.3 and more count for no state.
        Phone.Move(0, 0, 1000, 10);
        Thread.Sleep(200);
        // The thousand-sized readings added nothing, so only the three states remain, in the order
        // they were reached.
        Assert.Equal(
            [nameof(UserActivityState.Stationary), nameof(UserActivityState.PhoneInUse), nameof(UserActivityState.Active)],
            Database.GetTodaysActivity().Result.Select(a => a.UserActivityLevel));
    }

    [Fact]
    public void MidnightResetSetsTodaysStepsToZeroAndSetsTheNextReset()
    {
        ChoosePersonalUse();
        Phone.Steps(100);
        Phone.Steps(400);
        // The steps shown are the difference between the two counter readings, 400 − 100.
        Assert.Contains("label: Nuværende Skridt:\n  label: 300", Screen);

        Phone.Fire("MidnightResetReceiver");

        Assert.Contains("label: Nuværende Skridt:\n  label: 0", Screen);
        Assert.Equal(0, Database.GetStepCountByDate(DateTime.Today).Result!.Steps);
        // The next reset is set again for the coming midnight.
        Assert.Contains($"MidnightResetReceiver #921 at {Minute(DateTime.Today.AddDays(1))}", Phone.Status());
    }

    [Fact]
    public void HealthCheckStartsAStoppedServiceAndSetsTheNextCheck()
    {
        ChoosePersonalUse();
        var context = global::Android.App.Application.Context;
        context.StopService(new Intent(context, typeof(ActivityTrackingService)));
        // An empty services entry confirms the service is down before the check is fired.
        WaitUntil(() => Phone.Status().Contains("services: \n"));

        Phone.Fire("HealthCheckReceiver");

        Assert.Contains("W/ServiceHealthCheck: ActivityTrackingService was not running. Restarting...", Output);
        Assert.Contains("services: ActivityTrackingService (foreground)", Phone.Status());
        Assert.Contains("HealthCheckReceiver #731", Phone.Status());
    }

    [Fact]
    public void HealthCheckFindsARunningServiceRunning()
    {
        ChoosePersonalUse();

        Phone.Fire("HealthCheckReceiver");

        Assert.Contains("D/ServiceHealthCheck: Activity service is still running", Output);
        Assert.DoesNotContain("was not running", Output);
        Assert.Contains("services: ActivityTrackingService (foreground)\n", Phone.Status());
    }

    [Fact]
    public void BootCompletedReachesBootReceiverWhichStartsNothingOnThisPhone()
    {
        // BootReceiver is the only receiver reached, and the services line stays empty after it.
        Assert.Equal(["BootReceiver"], Phone.Boot());
        Assert.Contains("services: \n", Phone.Status());
    }

    [Fact]
    public void PostNotificationShowsItsTitleAndTextOnTheChannelItRegistered()
    {
        NotificationBuilder.PostNotification("BeSafePlus", "Husk at gå en tur", "Påmindelser");

        // The notification is expected as #1000, with the channel listed as besafe.
        Assert.Contains("notification channels: besafe\nnotifications: #1000 BeSafePlus: Husk at gå en tur", Phone.Status());
    }
}
