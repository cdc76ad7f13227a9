/*
 * Builds one REDCap record from a day's step total and activity report, then posts it as a
 * form-encoded record import through RestSharp. The token and endpoint are read from the local
 * database on every call, and if no token is stored the post is skipped without error. Activity
 * detail and any error strings are nested inside one field as a JSON string. PerformTestReport
 * sends a zero-valued report for the stored user once, then not again until ResetTestFlag clears
 * the in-memory flag.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using BeSafePlus.Database;
using BeSafePlus.Models.Domain;
using RestSharp;

namespace BeSafePlus.Clients;

public class RedCapClient : IRedCapClient
{
    private readonly ILocalDatabase _localDatabase;

    /// <summary>
    /// Held only in memory, so a new instance starts with it false and may post the test report
    /// again.
    /// </summary>
    private bool testDone = false;

    public RedCapClient(ILocalDatabase localDatabase)
    {
        _localDatabase = localDatabase;
    }

    public async Task PostReport(long userId, string userAltId, DateTime reportDay, ActivityReport activityReport,
        Steps steps, List<string>? errors = null)
    {
        // This check only logs and records an error and does not stop the post; the
        // null-conditional reads below then send null values for those fields.
        if (activityReport == null || steps == null)
        {
            Console.WriteLine("Missing activity report or steps");
            errors?.Add("Mangler aktivitetsrapport eller skridt");
        }

        var redCap = await _localDatabase.GetRedCapToken();

        // Returns normally rather than throwing, unlike a failed HTTP response further down.
        if (string.IsNullOrWhiteSpace(redCap?.Token))
        {
            Console.WriteLine("Missing REDCap token");
            return;
        }

        var endpoint = redCap?.Endpoint ?? "https://redcap.example/api/"; // Default endpoint

        var uri = new Uri(endpoint);

        // The uncertainties field is null when errors is null or empty, and otherwise holds one
        // JSON string per error.
        var additionalContext = new JsonObject
        {
            ["uncertainties"] = errors != null && errors?.Count > 0
                ? new JsonArray(errors.Select(e => (JsonValue.Create(e))).ToArray())
                : null,
            ["activeHours"] = activityReport?.ActiveHours,
            ["stationaryHours"] = activityReport?.StationaryHours,
            ["phoneInUseHours"] = activityReport?.PhoneInUseHours,
            ["activePercentage"] = activityReport?.ActivePercentage,
            ["stationaryPercentage"] = activityReport?.StationaryPercentage,
            ["phoneInUsePercentage"] = activityReport?.PhoneInUsePercentage,
            ["totalActivityStateEntries"] = activityReport?.TotalEntries,
            ["reportCreatedAt"] = DateTime.Now,
        };

        var options = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping // Use this to avoid escaping DateTime fields
        };

        // A new GUID is made for record_id on every call, so each post imports a new record.
        // active_hours is active plus phone-in-use hours, for example 3 + 1.5 = 4.5, and it is
        // null if either value is null.
        var report = new JsonObject
        {
            ["record_id"] = Guid.NewGuid().ToString("N"),
            ["participant_number"] = userId.ToString(),
            ["participant_number_pelsara"] = userAltId,
            ["timestamp"] = reportDay.ToString("yyyy-MM-dd"),
            ["delta_steps"] = steps?.TotalSteps,
            ["active_hours"] = activityReport?.ActiveHours + activityReport?.PhoneInUseHours,
            ["inactive_hours"] = activityReport?.StationaryHours,
            ["optional_gps_location"] = string.Empty,
            ["additional_context_data"] = JsonSerializer.Serialize(additionalContext, options),
        };

        var data = new JsonArray();
        data.Add(report);

        // A new client is created for each call and disposed when the method ends.
        using var client = new RestClient();
        var request = new RestRequest(uri, Method.Post);

        request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
        request.AddParameter("token", redCap.Token); // Project specific token
        request.AddParameter("content", "record"); // Use records
        request.AddParameter("action", "import"); // Import command
        request.AddParameter("overwriteBehavior", "normal"); // Merging instead of overwriting
        request.AddParameter("format", "json"); // Format is json
        request.AddParameter("type", "flat"); // One record per row
        request.AddParameter("data", data.ToJsonString()); // Serialize data, so formatting issues go to server
        request.AddParameter("forceAutoNumber", "false"); // No autonumbering
        request.AddParameter("returnFormat", "json"); // Return the result as json
        request.AddParameter("returnContent", "ids"); // Return key records of the request

        var response = await client.ExecuteAsync(request);

        if (response.IsSuccessful)
        {
            Console.WriteLine("Successfully posted to REDCap");
        }
        else
        {
            // Any non-success response becomes an exception with the status and body, so callers
            // must catch it.
            throw new HttpRequestException(
                $"Request to REDCap failed with status code: {response.StatusCode}, content: {response.Content}");
        }
    }

    public async Task PerformTestReport()
    {
        var steps = new Steps
        {
            TotalSteps = 0
        };

        var activityReport = new ActivityReport
        {
            ActiveHours = 0,
            ActivePercentage = 0,
            PhoneInUseHours = 0,
            PhoneInUsePercentage = 0,
            StationaryHours = 0,
            StationaryPercentage = 0,
            TotalEntries = 0
        };

        var msgs = new List<string> { "Install day - test connection to REDCap" };

        var user = await _localDatabase.GetUser();

        // The flag is set before the post is awaited, so a failed post or a second call made
        // during the first one does not post again. With no stored user the flag stays false and a
        // later call can retry.
        if (!testDone && user != null)
        {
            this.testDone = true;
            // A null AltId is sent as an empty string.
            await this.PostReport(user.Id, user.AltId ?? "", DateTime.Now, activityReport, steps, msgs);
        }
    }

    public void ResetTestFlag()
    {
        this.testDone = false;
    }
}
