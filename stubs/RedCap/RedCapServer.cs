// Stand-in of a REDCap server's API, for record imports only: a form POST with the project's token,
// content=record, action=import, format=json and data, a JSON array of records. A wrong token gets
// 403, a request that is no record import or whose data is no JSON array gets 400; else the records
// are kept, each printed as a JSON line, and the answer is the array of their record_id values
// (returnContent=ids) or their count.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace RedCap;

public sealed class RedCapServer
{
    private RedCapServer(WebApplication app, string token)
    {
        App = app;
        app.MapPost("{**path}", async (HttpRequest request) =>
        {
            if (!request.HasFormContentType)
                return Error(400, "The request is no form post");
            var form = await request.ReadFormAsync();
            if (form["token"] != token)
                return Error(403, "You do not have permissions to use the API");
            if (form["content"] != "record" || form["action"] != "import" || form["format"] != "json")
                return Error(400, "Only record imports in JSON are served");
            JsonArray? records;
            try
            {
                records = JsonNode.Parse(form["data"].ToString()) as JsonArray;
            }
            catch (JsonException)
            {
                records = null;
            }
            if (records is null)
                return Error(400, "The data is no JSON array of records");
            foreach (var record in records.OfType<JsonObject>())
            {
                Records.Enqueue(record);
                Console.WriteLine(record.ToJsonString());
            }
            return form["returnContent"] == "ids"
                ? Results.Json(records.Select(r => r?["record_id"]?.ToString()))
                : Results.Json(new { count = records.Count });
        });
    }

    public WebApplication App { get; }

    /// <summary>
    /// The records imported so far, in order.
    /// </summary>
    public ConcurrentQueue<JsonObject> Records { get; } = new();

    /// <summary>
    /// Takes --urls and --token.
    /// </summary>
    public static RedCapServer Create(string[] args)
    {
        var builder = WebApplication.CreateSlimBuilder(args);
        builder.Logging.ClearProviders();
        var app = builder.Build();
        return new RedCapServer(app, app.Configuration["token"] ?? throw new ArgumentException("--token is missing"));
    }

    private static IResult Error(int status, string message) => Results.Json(new { error = message }, statusCode: status);
}
