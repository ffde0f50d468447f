/*
 * Immutable records carry season data: SeasonPodiums nests one SeasonInfo, its per-category
 * SeasonPodium boards and optional company podiums, while SeasonCompanyLists gathers the company
 * list keys in one place.
 */
namespace EvsaNex.Core.Community.Cards;

public sealed record SeasonsView(
    string TimeZone,
    SeasonInfo Current,
    IReadOnlyList<SeasonInfo> Past,
    int PodiumSize,
    double MinimumKm,
    bool NeedsGreenBook);

/// <summary>
/// FrozenAt is left out of JSON written by System.Text.Json when it is null, so only seasons that
/// have a value carry the field.
/// </summary>
public sealed record SeasonInfo(
    string Label,
    DateTimeOffset Start,
    DateTimeOffset End,
    DateTimeOffset CountsFrom,
    bool Final,
    [property: System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    DateTimeOffset? FrozenAt = null);

/// <summary>
/// Companies defaults to null, and that null value is then omitted from the written JSON.
/// </summary>
public sealed record SeasonPodiums(
    SeasonInfo Season,
    DateTimeOffset BuiltAt,
    int PodiumSize,
    double MinimumKm,
    bool NeedsGreenBook,
    IReadOnlyList<SeasonPodium> Boards,
    [property: System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    IReadOnlyList<SeasonCompanyPodium>? Companies = null);

public sealed record SeasonPodium(
    string Category,
    bool Verified,
    IReadOnlyList<HighlightEntry> Podium);

public static class SeasonCompanyLists
{
    public const string BestHabits = "best_habits";
    public const string TopEarners = "top_earners";
    public const string TopDistance = "top_distance";

    /// <summary>
    /// Built once when the type is initialized and shared by every caller, holding the three keys
    /// in declared order.
    /// </summary>
    public static IReadOnlyList<string> All { get; } = new[]
    {
        BestHabits,
        TopEarners,
        TopDistance
    };
}

public sealed record SeasonCompanyPodium(
    string List,
    IReadOnlyList<SeasonCompanyLine> Podium);
