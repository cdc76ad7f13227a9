// Stand-in of Google.Cloud.Firestore and its server: a database whose documents are kept in memory
// while the phone's process runs.
using System.Collections.Concurrent;
using System.Text.Json;

namespace Google.Cloud.Firestore;

public sealed class FirestoreDbBuilder
{
    public string? ProjectId { get; set; }

    public string? JsonCredentials { get; set; }

    /// <summary>
    /// The credentials must be JSON, as for the real client.
    /// </summary>
    public FirestoreDb Build()
    {
        JsonDocument.Parse(JsonCredentials ?? throw new InvalidOperationException("No credentials")).Dispose();
        return new FirestoreDb(ProjectId ?? throw new InvalidOperationException("No project id"));
    }
}

public sealed class FirestoreDb(string projectId)
{
    internal static readonly ConcurrentDictionary<string, Dictionary<string, object>> Documents = new();

    public CollectionReference Collection(string path) => new($"{projectId}/{path}");
}

public sealed class CollectionReference(string path)
{
    public DocumentReference Document(string path1) => new($"{path}/{path1}");
}

public sealed class DocumentReference(string path)
{
    public Task SetAsync(Dictionary<string, object> documentData)
    {
        FirestoreDb.Documents[path] = new Dictionary<string, object>(documentData);
        return Task.CompletedTask;
    }

    public Task<DocumentSnapshot> GetSnapshotAsync() =>
        Task.FromResult(new DocumentSnapshot(FirestoreDb.Documents.TryGetValue(path, out var data) ? data : null));
}

public sealed class DocumentSnapshot(Dictionary<string, object>? data)
{
    public bool Exists => data != null;

    /// <summary>
    /// A missing document throws here. Firestore's ToDictionary returns null instead.
    /// </summary>
    public Dictionary<string, object> ToDictionary() => new(data ?? throw new InvalidOperationException("The document does not exist"));
}

public readonly record struct Timestamp(DateTime Value)
{
    /// <summary>
    /// This converts any DateTime kind to UTC. Firestore's Timestamp.FromDateTime rejects a
    /// DateTime whose kind is not UTC.
    /// </summary>
    public static Timestamp FromDateTime(DateTime dateTime) => new(dateTime.ToUniversalTime());
}
