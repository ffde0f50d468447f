using System.Text.Json.Serialization;
using EvsaNex.Core.Api;

namespace EvsaNex.Core.Community;

/// <summary>Public status of one community peer. Players are listed by name only.</summary>
public sealed record CommunityServerStatus(
    string Id,
    string Name,
    string Host,
    int QueryPort,
    bool Online,
    int Players,
    int MaxPlayers,
    string Map,
    string SearchId,
    int? SearchPort,
    string Version,
    DateTimeOffset? CheckedAt,
    double? AgeSeconds,
    IReadOnlyList<ApiPlayer> PlayerNames,
    IReadOnlyList<ApiMod> Mods,
    IReadOnlyList<ApiSample> History)
{
    /// <summary>The hosting id's digit code: the part before the first '/', trimmed. A code that is empty or
    /// holds anything but digits is none.</summary>
    public static string? DigitsOf(string? searchId)
    {
        // Null, empty or whitespace-only input has no code, so Split never runs on null.
        if (string.IsNullOrWhiteSpace(searchId)) return null;
        // Split always yields at least one element, so [0] is safe; "12345/abc" gives "12345", and
        // an id without '/' is taken whole.
        var code = searchId.Split('/')[0].Trim();
        // IsAsciiDigit rejects non-ASCII digits such as Arabic-Indic ones, so a returned code
        // always parses as a plain number.
        return code.Length > 0 && code.All(char.IsAsciiDigit) ? code : null;
    }
}
