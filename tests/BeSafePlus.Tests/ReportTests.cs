/*
 * Checks the REDCap reporting of clinical use against a REDCap server started on a local port for
 * each test. Scanning a QR code of the form token::url saves a valid token and sends a test
 * record, while an invalid code offers a rescan. Firing the midnight receiver sends yesterday's
 * active and inactive hours and steps, keeps the last activity record and schedules the next run.
 * Too few records send nothing, and a refused report is retried until it fails.
 */
using System.Text.Json.Nodes;
using RedCap;
using static BeSafePlus.Sensors.SensorEventHandler;

namespace BeSafePlus.Tests;

public class ReportTests : PhoneTest
{
    /// <summary>
    /// This is midnight at the start of yesterday. Negative hour offsets fall on the day before,
    /// and 24 or more fall on today.
    /// </summary>
    private static readonly DateTime Yesterday = DateTime.Today.AddDays(-1);

    /// <summary>
    /// The REDCap stand-in, on a free loopback port.
    /// </summary>
    private sealed class RedCapStandIn : IDisposable
    {
        public const string Token = "0123456789ABCDEFGHIJKLMNOPQRSTUV";
        /// <summary>
        /// Port 0 lets the operating system pick a free port, and the actual address is only known
        /// after the start.
        /// </summary>
        private readonly RedCapServer _server = RedCapServer.Create(["--urls", "http://127.0.0.1:0", "--token", Token]);

        public RedCapStandIn()
        {
            _server.App.StartAsync().Wait();
            // One URL was given, so Single holds. The trailing slash makes the URL match the
            // endpoint compared after saving.
            Url = _server.App.Urls.Single() + "/";
        }

        public string Url { get; }

        public JsonObject[] Records => _server.Records.ToArray();

        public void Dispose() => _server.App.StopAsync().Wait();
    }

    private void ScanToken(string text)
    {
        ChooseClinicalUse();
        OpenSettings();
        Phone.Tap("Hent REDCap token");
        Assert.Contains("page: //SettingsPage/QrScannerPage \"Scan REDCap QR\"\n  camera: detecting", Screen);
        // A result of 1 means the camera view decoded exactly one code from the generated image.
        Assert.Equal(1, Phone.Scan(QrCode(text)));
    }

    [Fact]
    public void AScannedTokenIsSavedAndATestReportReachesTheServer()
    {
        using var redCap = new RedCapStandIn();
        // The token and the server URL are joined by "::", which is the form the scanner accepts.
        ScanToken($"{RedCapStandIn.Token}::{redCap.Url}");

        Assert.Contains("popup: SuccessQrCodePopup\n  label: QR-kode er godkendt", Screen);
        var saved = Database.GetRedCapToken().Result!;
        Assert.Equal((RedCapStandIn.Token, redCap.Url), (saved.Token, saved.Endpoint));
        var record = Assert.Single(redCap.Records);
        Assert.Equal(Database.GetUser().Result!.Id.ToString(), (string)record["participant_number"]!);
        Assert.Contains("Install day - test connection to REDCap", (string)record["additional_context_data"]!);

        Phone.Tap("OK");
        Assert.StartsWith("page: //SettingsPage \"Indstillinger\"", Screen);
    }

    [Fact]
    public void AnInvalidCodeCanBeScannedAgainOrLeft()
    {
        using var redCap = new RedCapStandIn();
        // Dropping the first character leaves 31 characters, so the code is rejected. The error
        // popup repeats the scanned text.
        ScanToken($"{RedCapStandIn.Token[1..]}::{redCap.Url}");
        Assert.Contains($"popup: ErrorQrCodePopup\n  label: Ugyldig QR-kode\n  label: {RedCapStandIn.Token[1..]}::{redCap.Url}", Screen);
        Phone.Tap("Prøv igen");
        Assert.Contains("camera: detecting", Screen);

        // 32 characters, but not all letters or digits.
        Assert.Equal(1, Phone.Scan(QrCode($"{RedCapStandIn.Token[1..]}-::{redCap.Url}")));
        Assert.Contains("popup: ErrorQrCodePopup", Screen);
        Phone.Tap("Annuller");

        Assert.StartsWith("page: //SettingsPage \"Indstillinger\"", Screen);
        // Neither rejected code saves a token or sends anything to the server.
        Assert.Null(Database.GetRedCapToken().Result);
        Assert.Empty(redCap.Records);
    }

    /// <summary>
    /// Clinical use is chosen first, which creates the user. The token string is then saved
    /// directly, without scanning, followed by each state at its time.
    /// </summary>
    private void StoreActivity(string token, params (DateTime Time, UserActivityState State)[] records)
    {
        ChooseClinicalUse();
        Database.SaveRedCapToken(token).Wait();
        foreach (var (time, state) in records)
            Database.SaveActivityLevel(state, time).Wait();
    }

    private static JsonNode Context(JsonObject record) => JsonNode.Parse((string)record["additional_context_data"]!)!;

    [Fact]
    public void TheMidnightReportSendsYesterdaysHoursAndStepsKeepsTheLastRecordAndSchedulesTheNext()
    {
        using var redCap = new RedCapStandIn();
        StoreActivity($"{RedCapStandIn.Token}::{redCap.Url}",
            (Yesterday.AddHours(-2), UserActivityState.Stationary),
            (Yesterday.AddHours(8), UserActivityState.Active),
            (Yesterday.AddHours(10), UserActivityState.PhoneInUse),
            (Yesterday.AddHours(18), UserActivityState.Stationary));
        StoreSteps(Yesterday, 4321);

        Phone.Fire("MidnightReportReceiver");

        var record = Assert.Single(redCap.Records);
        // Yesterday is split as stationary from 0 to 8 (carried over from the record at −2h),
        // active from 8 to 10, phone in use from 10 to 18 and stationary from 18 to 24. That gives
        // active hours of 2+8 = 10 and inactive hours of 8+6 = 14.
        Assert.Equal((Yesterday.ToString("yyyy-MM-dd"), 4321, 10.0, 14.0),
            ((string)record["timestamp"]!, (int)record["delta_steps"]!, (double)record["active_hours"]!, (double)record["inactive_hours"]!));
        var context = Context(record);
        Assert.Null(context["uncertainties"]);
        // Over 24 hours this is 2/24 = 8.3%, 8/24 = 33.3% and 14/24 = 58.3%, from four stored
        // entries.
        Assert.Equal((8.3, 33.3, 58.3, 4), ((double)context["activePercentage"]!, (double)context["phoneInUsePercentage"]!, (double)context["stationaryPercentage"]!, (int)context["totalActivityStateEntries"]!));
        // Only the record at 18:00 is kept, so today's report can start from its state.
        var kept = Assert.Single(Database.GetTodaysActivity().Result);
        Assert.Equal((nameof(UserActivityState.Stationary), Yesterday.AddHours(18).ToString("yyyy-MM-dd HH:mm:ss")), (kept.UserActivityLevel, kept.Time));
        // The receiver is scheduled again for five past midnight tomorrow.
        Assert.Contains($"MidnightReportReceiver #587 at {DateTime.Today.AddDays(1).AddMinutes(5):yyyy-MM-dd HH:mm}", Phone.Status());
    }

    [Fact]
    public void TheTimeAfterTheLastOfTwoRecordsCounts()
    {
        using var redCap = new RedCapStandIn();
        StoreActivity($"{RedCapStandIn.Token}::{redCap.Url}",
            (Yesterday.AddHours(-1), UserActivityState.Stationary),
            (Yesterday.AddHours(12), UserActivityState.Active),
            (DateTime.Today, UserActivityState.PhoneInUse));

        Phone.Fire("MidnightReportReceiver");

        var record = Assert.Single(redCap.Records);
        Assert.Equal((12.0, 12.0), ((double)record["active_hours"]!, (double)record["inactive_hours"]!));
        Assert.Null(Context(record)["uncertainties"]);
    }

    [Fact]
    public void ADayWithFewerThan24RegisteredHoursIsNotedAndItsSharesUseTheRegisteredHours()
    {
        using var redCap = new RedCapStandIn();
        // Nothing is registered before 06:00, so only 18 hours are registered, split into three
        // spans of 6 hours, which gives 33.3% each.
        StoreActivity($"{RedCapStandIn.Token}::{redCap.Url}",
            (Yesterday.AddHours(6), UserActivityState.Stationary),
            (Yesterday.AddHours(12), UserActivityState.Active),
            (Yesterday.AddHours(18), UserActivityState.PhoneInUse));

        Phone.Fire("MidnightReportReceiver");

        var context = Context(Assert.Single(redCap.Records));
        Assert.Equal(
            ["Totale antal registrerede timer for denne dag var under 24, appen kan have været inaktiv i løbet af dagen", "Aktivitetsprocenter er beregnet ud fra de registrerede timer"],
            context["uncertainties"]!.AsArray().Select(e => (string)e!));
        Assert.Equal((33.3, 33.3, 33.3), ((double)context["activePercentage"]!, (double)context["phoneInUsePercentage"]!, (double)context["stationaryPercentage"]!));
    }

    [Theory]
    [InlineData(6.0, 12.0)]
    // Three records, but only one of them from before today.
    [InlineData(-2.0, 24.0, 24.1)]
    public void FewerThanThreeRecordsOrTwoBeforeTodaySendNoReport(params double[] hours)
    {
        using var redCap = new RedCapStandIn();
        // Each record takes the next of the enum's first three values in turn. The first row has
        // only two records. In the second row, 24 and 24.1 hours fall on today, so only the record
        // at −2 is before today.
        StoreActivity($"{RedCapStandIn.Token}::{redCap.Url}", hours.Select((h, i) => (Yesterday.AddHours(h), (UserActivityState)(i % 3))).ToArray());

        Phone.Fire("MidnightReportReceiver");

        Assert.Contains("Nothing to report", Output);
        Assert.Empty(redCap.Records);
        // All records are left in place when nothing is reported.
        Assert.Equal(hours.Length, Database.GetTodaysActivity().Result.Count);
        // Even without a report, the receiver is still scheduled again.
        Assert.Contains("MidnightReportReceiver #587", Phone.Status());
    }

    [Fact]
    public void AReportTheServerRefusesIsRetriedAndFailsAfterFiveAttempts()
    {
        using var redCap = new RedCapStandIn();
        StoreActivity($"{RedCapStandIn.Token.ToLowerInvariant()}::{redCap.Url}",
            (Yesterday.AddHours(6), UserActivityState.Stationary),
            (Yesterday.AddHours(12), UserActivityState.Active),
            (Yesterday.AddHours(18), UserActivityState.PhoneInUse));

        Phone.Fire("MidnightReportReceiver");

        for (var attempt = 0; attempt < 5; attempt++)
            Assert.Contains($"I/WM-WorkerWrapper: Worker result RETRY for BeSafeReportWorker (attempt {attempt})", Output);
        // Attempts 0 to 4 each end in a retry, and the fifth, numbered 5, ends in failure.
        Assert.Contains("E/BeSafeReportWorker: Report generation failed after 5 attemps!!!\nI/WM-WorkerWrapper: Worker result FAILURE for BeSafeReportWorker (attempt 5)", Output);
        Assert.Contains("status code: Forbidden", Output);
        Assert.Empty(redCap.Records);
        // All three records stay in place after the failure.
        Assert.Equal(3, Database.GetTodaysActivity().Result.Count);
        // After the failure no next midnight run is scheduled.
        Assert.DoesNotContain("MidnightReportReceiver", Phone.Status());
    }
}
