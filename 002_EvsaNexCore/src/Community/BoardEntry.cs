using System.Text.Json.Serialization;

namespace EvsaNex.Core.Community;

/// <summary>One row of the globally aggregated scoreboard, read from the community host's leaderboard
/// export.</summary>
public sealed record BoardEntry(
    string PublicId,
    string Name,
    string CompanyTag,
    int Deliveries,
    double DistanceKm,
    long Revenue,
    int Offences,
    int PointsLost,
    int Points,
    double OffencesPer1000Km,
    long CommunityFines,
    long Bonus,
    double LongestKm,
    string LongestRoute,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Category = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] bool? Verified = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Permit = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Logbook = null);
