using System.Text.Json;

namespace EvsaNex.Core.Telemetry;

/// <summary>
/// One line of event.ndjson. The data object is kept as read — a reader that
/// wants a field looks for it by name and requires its type.
/// </summary>
public sealed record TelemetryEvent(
    ulong Session, ulong Number, DateTimeOffset Wall, uint GameMinutes,
    double OdometerKm, string Type, JsonElement Data)
{
    public const string SessionStart = "session.start";
    public const string SessionEnd = "session.end";
    public const string Tick = "tick";
    public const string JobStarted = "job.started";
    public const string JobDelivered = "job.delivered";
    public const string JobCancelled = "job.cancelled";
    public const string Fined = "fined";
    public const string Tollgate = "tollgate";
    public const string Ferry = "ferry";
    public const string Train = "train";
    public const string Refuel = "refuel";
    public const string Truck = "truck";
    public const string Trailer = "trailer";
    public const string Controls = "controls";

    /// <summary>Without it, a restarted game writes "1" again and the seen-set drops the event.</summary>
    public string Id => $"{Session}-{Number}";

    /// <summary>
    /// A text field of the data; missing or not text means empty.
    /// </summary>
    public string Text(string name) => Data.TryGetProperty(name, out var value) &&
        value.ValueKind == JsonValueKind.String ? value.GetString() ?? string.Empty : string.Empty;

    public bool Has(string name) => Data.TryGetProperty(name, out _);

    public double Number64(string name) =>
        Data.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.Number &&
        value.TryGetDouble(out var number) && double.IsFinite(number) ? number : 0;

    /// <summary>
    /// Clamping to half the long range keeps the cast from overflowing, and leaves room to add or
    /// subtract two such values.
    /// </summary>
    public long Whole(string name) =>
        (long)Math.Clamp(Number64(name), long.MinValue / 2, long.MaxValue / 2);

    /// <summary>
    /// The only envelope we consent to: v = 1 plus the fixed header. Anything
    /// else — another schema, a missing field, a line cut off mid-write — reads
    /// as "no event", never as half an event.
    /// </summary>
    public static TelemetryEvent? Parse(string line)
    {
        if (string.IsNullOrWhiteSpace(line))
            return null;
        try
        {
            using var document = JsonDocument.Parse(line);
            // Cloned so the event's Data stays usable after the document is disposed.
            var root = document.RootElement.Clone();
            // A missing "v" returns null; a "v" that is not a number throws and is caught below,
            // also as null.
            if (root.ValueKind != JsonValueKind.Object ||
                !root.TryGetProperty("v", out var version) || version.GetInt32() != 1)
                return null;
            // Every header field is required: GetProperty throws on a missing one and the typed
            // getters throw on a wrong type, so a partial line yields null.
            return new TelemetryEvent(
                root.GetProperty("s").GetUInt64(),
                root.GetProperty("n").GetUInt64(),
                DateTimeOffset.FromUnixTimeSeconds(root.GetProperty("wall").GetInt64()),
                root.GetProperty("game").GetUInt32(),
                root.GetProperty("odo").GetDouble(),
                root.GetProperty("t").GetString() ?? string.Empty,
                root);
        }
        catch (Exception failure) when (failure is JsonException or
            KeyNotFoundException or InvalidOperationException or FormatException or
            ArgumentOutOfRangeException)
        {
            return null;
        }
    }
}
