/*
 * Immutable record shapes for a status payload (a snapshot time, a poll interval and servers with
 * their players, mods and sampled history) plus one shared set of JSON serializer options.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace EvsaNex.Core.Api;

public sealed record ApiStatus(DateTimeOffset GeneratedAt, int PollSeconds, IReadOnlyList<ApiServer> Servers);

public sealed record ApiServer(
    string Id,
    string Name,
    string Host,
    int QueryPort,
    bool Online,
    int Players,
    int MaxPlayers,
    string Map,
    string SearchId,
    DateTimeOffset? CheckedAt,
    IReadOnlyList<ApiPlayer> PlayerNames,
    IReadOnlyList<ApiMod> Mods,
    IReadOnlyList<ApiSample> History);

public sealed record ApiPlayer(string Name, double Seconds);
public sealed record ApiMod(string Name, string WorkshopId, bool Optional);
public sealed record ApiSample(DateTimeOffset At, int? Players);

public static class ApiJson
{
    /// <summary>
    /// Web defaults use camelCase names and case-insensitive property matching, so these PascalCase
    /// record members map to camelCase JSON keys.
    /// </summary>
    public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);
}
