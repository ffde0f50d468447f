namespace EvsaNex.Core.Community.Rankings;

using System.Text.Json.Serialization;

/// <summary>
/// The rules of the game's current rankings edition. The optional feature flags are left out of the
/// JSON when not set.
/// </summary>
public sealed record RankingsInfo(
    bool Enabled,
    DateTimeOffset? LaunchAt,
    int PromotionHours,
    int ChangeDelayHours,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] bool? Cards = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] bool? Highlights = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] bool? Seasons = null);
